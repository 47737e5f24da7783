/*
 * Stores the inherited section/key settings in the appSettings block of a .NET configuration file.
 * Each pair maps to one flat key of the form section.key. Load clears the in-memory settings and
 * refills them from the file. Save replaces every appSettings entry in the file with the current
 * in-memory contents. The file is the path given to the constructor, or, when none was given, the
 * entry assembly's location plus ".config".
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace Lib.App.Setting
{
    /// <summary>
    /// アプリケーションの構成ファイルを読み書きする。
    /// </summary>
    /// <remarks>
    /// UAC(ユーザーアカウント制御)が有効の場合は、
    /// *.config ファイルはProgramDataの下に保存される。
    /// MS Visual IDEで実行する場合は、
    /// bin/Debug/$(ProjectName)Setting.config ファイルとなる。<br/>
    /// UAC(ユーザーアカウント制御)が無効の場合は、
    /// showFoldersForLowTrustAssemblies をfalseに指定して、
    /// exe.configに値を書くことでexeと同じディレクリにホーム
    /// ディレイクリにiniファイルを作成するのを防ぐこと。<br/><br/>
    /// config ファイルの記述方法：<br/>
    /// SpellCheckEditor.SpellCheckEditorを記述する場合は、
    /// &lt;add key="SpellCheckEditor.SpellCheckEditor" value="baloon"/&gt;<br/>
    /// とする。
    /// "SpellCheckEditor." がセクション名。
    /// "SpellCheckEditor." 以降 "SpellCheckEditor" がキー名。
    /// その後の　"baloon" が値になる。
    /// </remarks>
    public class AppConfigSetting : AppSetting
    {
        private readonly string fileName;

        public string FileName
        {
            get
            {
                // Both null and an empty string select the default path, which is worked out again
                // on each read.
                if (string.IsNullOrEmpty(this.fileName))
                {
                    return this.GetDefaultFileName();
                }

                return this.fileName;
            }
        }

        public AppConfigSetting()
            : this(null)
        {
        }

        public AppConfigSetting(string fileName)
        {
            this.fileName = fileName;
        }

        public bool Load()
        {
            // Because the settings are cleared first, a failed load leaves only the values read
            // before the failure.
            SettingData.Clear();
            try
            {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = this.FileName;
                Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                foreach (string key in conf.AppSettings.Settings.AllKeys)
                {
                    // The split happens at the first dot only: "Editor.Spell.Mode" becomes section
                    // "Editor" with key "Spell.Mode". A key without a dot goes into the empty
                    // section.
                    if (key.IndexOf('.') >= 0)
                    {
                        string[] keys = key.Split(new char[] { '.' }, 2);
                        SetString(keys[0], keys[1], conf.AppSettings.Settings[key].Value);

                    }
                    else
                    {
                        SetString(string.Empty, key, conf.AppSettings.Settings[key].Value);
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while opening or reading the file is reported as false instead of
                // being thrown.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike Load, Save lets exceptions from opening or saving the file reach the caller.
        /// </summary>
        public void Save()
        {
            ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
            fileMap.ExeConfigFilename = this.FileName;
            Configuration conf = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
            // Existing entries are removed first, so keys deleted in memory also disappear from
            // the file.
            conf.AppSettings.Settings.Clear();
            foreach (string section in SettingData.Keys)
            {
                Dictionary<string, string> secData = SettingData[section];
                foreach (string key in secData.Keys)
                {
                    string fkey = key;
                    // Keys in the empty section are written without a prefix, and Load reads them
                    // back into the empty section.
                    if (!string.IsNullOrEmpty(section))
                    {
                        fkey = section + "." + fkey;
                    }
                    string value = secData[key];
                    conf.AppSettings.Settings.Add(fkey, value);
                }
            }
            conf.Save(ConfigurationSaveMode.Modified);
        }

        private string GetDefaultFileName()
        {
            Assembly asm = Assembly.GetEntryAssembly();
            if (asm == null)
            {
                // When there is no entry assembly, the assembly that holds this class is used
                // instead.
                asm = Assembly.GetExecutingAssembly();
            }
            // The full path keeps the file beside the exe, whatever the current working directory.
            return asm.Location + ".config";
        }
    }
}
