namespace TELDANEX.Raku2.Resources {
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
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TELDANEX.Raku2.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての資源検索の
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   文字列 COM_PRODUCT_NAME を検索します。
        /// </summary>
        public static string COM_PRODUCT_NAME {
            get {
                return ResourceManager.GetString("COM_PRODUCT_NAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_GET_INSTALLER を検索します。
        /// </summary>
        public static string ERROR_UPD_GET_INSTALLER {
            get {
                return ResourceManager.GetString("ERROR_UPD_GET_INSTALLER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_GET_XML を検索します。
        /// </summary>
        public static string ERROR_UPD_GET_XML {
            get {
                return ResourceManager.GetString("ERROR_UPD_GET_XML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_GET_XML_DISKFULL を検索します。
        /// </summary>
        public static string ERROR_UPD_GET_XML_DISKFULL {
            get {
                return ResourceManager.GetString("ERROR_UPD_GET_XML_DISKFULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_INSTALL を検索します。
        /// </summary>
        public static string ERROR_UPD_INSTALL {
            get {
                return ResourceManager.GetString("ERROR_UPD_INSTALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_READ_XML を検索します。
        /// </summary>
        public static string ERROR_UPD_READ_XML {
            get {
                return ResourceManager.GetString("ERROR_UPD_READ_XML", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_REGISTRY_KEY を検索します。
        /// </summary>
        public static string ERROR_UPD_REGISTRY_KEY {
            get {
                return ResourceManager.GetString("ERROR_UPD_REGISTRY_KEY", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_UNAUTHORIZED_ACCESS を検索します。
        /// </summary>
        public static string ERROR_UPD_UNAUTHORIZED_ACCESS {
            get {
                return ResourceManager.GetString("ERROR_UPD_UNAUTHORIZED_ACCESS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ERROR_UPD_UNEXPECTED を検索します。
        /// </summary>
        public static string ERROR_UPD_UNEXPECTED {
            get {
                return ResourceManager.GetString("ERROR_UPD_UNEXPECTED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 MagicDesktopUpdateXml を検索します。
        /// </summary>
        public static string MagicDesktopUpdateXml {
            get {
                return ResourceManager.GetString("MagicDesktopUpdateXml", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_DL_CANCEL_BUTTON を検索します。
        /// </summary>
        public static string UPD_DL_CANCEL_BUTTON {
            get {
                return ResourceManager.GetString("UPD_DL_CANCEL_BUTTON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_DL_DOWNLOADING を検索します。
        /// </summary>
        public static string UPD_DL_DOWNLOADING {
            get {
                return ResourceManager.GetString("UPD_DL_DOWNLOADING", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INFO を検索します。
        /// </summary>
        public static string UPD_INS_INFO {
            get {
                return ResourceManager.GetString("UPD_INS_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INFO_BUTTON を検索します。
        /// </summary>
        public static string UPD_INS_INFO_BUTTON {
            get {
                return ResourceManager.GetString("UPD_INS_INFO_BUTTON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INFORMATION_BUTTONNAME を検索します。
        /// </summary>
        public static string UPD_INS_INFORMATION_BUTTONNAME {
            get {
                return ResourceManager.GetString("UPD_INS_INFORMATION_BUTTONNAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INFORMATION_INFO を検索します。
        /// </summary>
        public static string UPD_INS_INFORMATION_INFO {
            get {
                return ResourceManager.GetString("UPD_INS_INFORMATION_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INSTALL_BUTTON を検索します。
        /// </summary>
        public static string UPD_INS_INSTALL_BUTTON {
            get {
                return ResourceManager.GetString("UPD_INS_INSTALL_BUTTON", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INSTALL_BUTTONNAME を検索します。
        /// </summary>
        public static string UPD_INS_INSTALL_BUTTONNAME {
            get {
                return ResourceManager.GetString("UPD_INS_INSTALL_BUTTONNAME", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_INS_INSTALL_INFO を検索します。
        /// </summary>
        public static string UPD_INS_INSTALL_INFO {
            get {
                return ResourceManager.GetString("UPD_INS_INSTALL_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_ACTIVE_CHECK を検索します。
        /// </summary>
        public static string UPD_MB_ACTIVE_CHECK {
            get {
                return ResourceManager.GetString("UPD_MB_ACTIVE_CHECK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_CURRENT_VERSION を検索します。
        /// </summary>
        public static string UPD_MB_CURRENT_VERSION {
            get {
                return ResourceManager.GetString("UPD_MB_CURRENT_VERSION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_DOWNLOAD_START を検索します。
        /// </summary>
        public static string UPD_MB_DOWNLOAD_START {
            get {
                return ResourceManager.GetString("UPD_MB_DOWNLOAD_START", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_DOWNLOAD_START_WINDOW_TITLE を検索します。
        /// </summary>
        public static string UPD_MB_DOWNLOAD_START_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("UPD_MB_DOWNLOAD_START_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_NO_UPDATE を検索します。
        /// </summary>
        public static string UPD_MB_NO_UPDATE {
            get {
                return ResourceManager.GetString("UPD_MB_NO_UPDATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_REINSTALL を検索します。
        /// </summary>
        public static string UPD_MB_REINSTALL {
            get {
                return ResourceManager.GetString("UPD_MB_REINSTALL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_MB_START を検索します。
        /// </summary>
        public static string UPD_MB_START {
            get {
                return ResourceManager.GetString("UPD_MB_START", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 UPD_WINDOW_TITLE を検索します。
        /// </summary>
        public static string UPD_WINDOW_TITLE {
            get {
                return ResourceManager.GetString("UPD_WINDOW_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 WARNING_UPDATE_OPEN_MULTIPLE_START を検索します。
        /// </summary>
        public static string WARNING_UPDATE_OPEN_MULTIPLE_START {
            get {
                return ResourceManager.GetString("WARNING_UPDATE_OPEN_MULTIPLE_START", resourceCulture);
            }
        }
    }
}
