using System;
using System.IO;

namespace Lib.App
{
    /// <summary>
    /// プログラム情報を提供します。
    /// </summary>
    /// <remarks>
    /// <para>
    /// アセンブリ情報は、<code>AssemblyInfo.cs</code>で記載
    /// </para>
    ///	<example>
    ///	  <code>
    ///		[assembly: AssemblyTitle("iPhone アプリケーション")]
    ///	AssemblyInfo
    ///	  </code>
    ///	</example>
    /// </remarks>
    public class AppInfo
    {
        /// <summary>
        /// Each field is assigned only in the constructor. An attribute string stays null when the
        /// assembly does not carry that attribute.
        /// </summary>
        readonly string path;
        readonly string dir;
        readonly string title;
        readonly string product;
        readonly string company;
        readonly string copyright;
        readonly string fileVersion;
        readonly System.Version version;

        /// <summary>
        /// 実行時の実行ファイルの場所を取得します。
        /// </summary>
        /// <value>実行時の実行ファイルの場所</value>
        public string Path
        {
            get { return this.path; }
        }
        /// <summary>
        /// 実行ファイルを格納しているディレクトリを取得します。
        /// </summary>
        /// <value>実行ファイルを格納しているディレクトリ</value>
        public string Dir
        {
            get { return this.dir; }
        }

        /// <summary>
        /// アセンブリ属性 「AssemblyTitle」を取得します。
        /// </summary>
        /// <value>アセンブリ属性 「AssemblyTitle」</value>
        public string Title
        {
            get { return this.title; }
        }

        /// <summary>
        /// アセンブリ属性 「AssemblyProduct」を取得します。
        /// </summary>
        /// <value>アセンブリ属性 「AssemblyProduct」</value>
        public string Product
        {
            get { return this.product; }
        }

        /// <summary>
        /// アセンブリ属性 「AssemblyCompany」を取得します。
        /// </summary>
        /// <value>アセンブリ属性 「AssemblyCompany」</value>
        public string Company
        {
            get { return this.company; }
        }

        /// <summary>
        /// アセンブリ属性 「AssemblyCopyright」を取得します。
        /// </summary>
        /// <value>アセンブリ属性 「AssemblyCopyright」</value>
        public string Copyright
        {
            get { return this.copyright; }
        }

        /// <summary>
        /// アセンブリ属性 「AssemblyFileVersion」を取得します。
        /// </summary>
        /// <value>アセンブリ属性 「AssemblyFileVersion」</value>
        public string FileVersion
        {
            get { return this.fileVersion; }
        }

        /// <summary>
        /// メジャーバージョン、マイナーバージョン、ビルド番号、Revisionを保持するインスタンスを取得します。
        /// </summary>
        /// <value>
        /// メジャーバージョン、マイナーバージョン、ビルド番号、Revisionを保持するインスタンス
        /// </value>
        public System.Version AssemblyVersion
        {
            // Each call returns a new copy made by Clone, not the stored object.
            get { return (System.Version)this.version.Clone(); }
        }

        /// <summary>
        /// syncObject guards the creation of appInfo, which stays null until Instance is first
        /// read.
        /// </summary>
        private static readonly object syncObject = new object();
        private static AppInfo appInfo = null;

        /// <summary>
        /// Returns <see cref="AppInfo"/> class instance.
        /// </summary>
        public static AppInfo Instance
        {
            get { return GetInstance(); }
        }

        /// <summary>
        /// Private, so GetInstance is the only way an instance is created.
        /// </summary>
        private AppInfo()
        {
            // All values come from the assembly that started the process, not from the assembly
            // that holds this class.
            var asm = System.Reflection.Assembly.GetEntryAssembly();

            // Uri.LocalPath undoes percent-escapes, so a path containing spaces keeps them.
            this.path = (new Uri(asm.CodeBase)).LocalPath;
            // dir is the folder part of path; for example, a path ending in \App\tool.exe gives
            // the folder ending in \App.
            this.dir = System.IO.Path.GetDirectoryName(this.path);

            // GetCustomAttributes returns an empty array when the attribute is absent, so each
            // length check leaves its field null in that case; when attributes are present, only
            // the first one is used.
            var attrTitle = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false);
            if (attrTitle.Length > 0)
            {
                this.title = ((System.Reflection.AssemblyTitleAttribute)attrTitle[0]).Title;
            }
            var attrProduct = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), false);
            if (attrProduct.Length > 0)
            {
                this.product = ((System.Reflection.AssemblyProductAttribute)attrProduct[0]).Product;
            }

            var attrCompany = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
            if (attrCompany.Length > 0)
            {
                this.company = ((System.Reflection.AssemblyCompanyAttribute)attrCompany[0]).Company;
            }
            var attrCopyright = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
            if (attrCopyright.Length > 0)
            {
                this.copyright = ((System.Reflection.AssemblyCopyrightAttribute)attrCopyright[0]).Copyright;
            }
            var attrFileVersion = asm.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
            if (attrFileVersion.Length > 0)
            {
                this.fileVersion = ((System.Reflection.AssemblyFileVersionAttribute)attrFileVersion[0]).Version;
            }
            // Version comes from the assembly name, so it can differ from the file-version string
            // read above.
            this.version = asm.GetName().Version;
        }

        /// <summary>
        /// instance method.
        /// </summary>
        /// <returns>appInfo</returns>
        private static AppInfo GetInstance()
        {
            // The outer check skips the lock once the instance exists. The inner check stops a
            // thread that waited on the lock from creating a second instance.
            if (AppInfo.appInfo == null)
            {
                lock (syncObject)
                {
                    if (AppInfo.appInfo == null)
                    {
                        AppInfo.appInfo = new AppInfo();
                    }
                }
            }
            return AppInfo.appInfo;
        }
    }
}
