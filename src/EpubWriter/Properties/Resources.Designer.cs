namespace EpubWriter.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("EpubWriter.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ErrorFileAlreadyExists {
            get {
                return ResourceManager.GetString("ErrorFileAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ErrorFileNotEpub {
            get {
                return ResourceManager.GetString("ErrorFileNotEpub", resourceCulture);
            }
        }
        
        internal static string ErrorFolderAlreadyExists {
            get {
                return ResourceManager.GetString("ErrorFolderAlreadyExists", resourceCulture);
            }
        }
        
        internal static string ErrorHtml {
            get {
                return ResourceManager.GetString("ErrorHtml", resourceCulture);
            }
        }
        
        internal static string ErrorMimeTypeNotFound {
            get {
                return ResourceManager.GetString("ErrorMimeTypeNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorNoContents {
            get {
                return ResourceManager.GetString("ErrorNoContents", resourceCulture);
            }
        }
        
        internal static string ErrorTitle {
            get {
                return ResourceManager.GetString("ErrorTitle", resourceCulture);
            }
        }
        
        internal static string IndexTitle {
            get {
                return ResourceManager.GetString("IndexTitle", resourceCulture);
            }
        }
        
        internal static string MessageComplete {
            get {
                return ResourceManager.GetString("MessageComplete", resourceCulture);
            }
        }
        
        internal static string ofdcontent_Filter {
            get {
                return ResourceManager.GetString("ofdcontent_Filter", resourceCulture);
            }
        }
        
        internal static string ofdtxt_Filter {
            get {
                return ResourceManager.GetString("ofdtxt_Filter", resourceCulture);
            }
        }
        
        internal static string QuestionCancel {
            get {
                return ResourceManager.GetString("QuestionCancel", resourceCulture);
            }
        }
        
        internal static string sfdepub_Filter {
            get {
                return ResourceManager.GetString("sfdepub_Filter", resourceCulture);
            }
        }
        
        internal static string StringHyphen {
            get {
                return ResourceManager.GetString("StringHyphen", resourceCulture);
            }
        }
        
        internal static string StringNothing {
            get {
                return ResourceManager.GetString("StringNothing", resourceCulture);
            }
        }
    }
}
