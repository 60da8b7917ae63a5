namespace ScanToDesktop.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder によって自動的に生成されました
    // クラスのメンバを変更または削除する必要がある場合は、.ResX ファイルを編集して
    // 再度 ResGen を実行するか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ScanToDesktopResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ScanToDesktopResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ScanToDesktop.Properties.ScanToDesktopResources", typeof(ScanToDesktopResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの
        ///   CurrentUICulture プロパティをオーバーライドします。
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
        
        public static string STD_CAPTION {
			get {return ResourceManager.GetString("STD_CAPTION", resourceCulture); }
        }
        
        public static string STD_CAPTION_ERROR {
			get {return ResourceManager.GetString("STD_CAPTION_ERROR", resourceCulture); }
        }
        
        public static string STD_CAPTION_INFORMATION {
			get {return ResourceManager.GetString("STD_CAPTION_INFORMATION", resourceCulture); }
        }
        
        public static string STD_CAPTION_WARNING {
			get {return ResourceManager.GetString("STD_CAPTION_WARNING", resourceCulture); }
        }
        
        public static string STD_ERROR_MD_COMMUNICATION {
			get {return ResourceManager.GetString("STD_ERROR_MD_COMMUNICATION", resourceCulture); }
        }
        
        public static string STD_ERROR_UNKNOWN {
			get {return ResourceManager.GetString("STD_ERROR_UNKNOWN", resourceCulture); }
        }
        
        public static string STD_WARNING_ACCESSED_UNAUTHORIZED_DIRECTORY {
			get {return ResourceManager.GetString("STD_WARNING_ACCESSED_UNAUTHORIZED_DIRECTORY", resourceCulture); }
        }
        
        public static string STD_WARNING_ACCESSED_UNAUTHORIZED_FILE {
			get {return ResourceManager.GetString("STD_WARNING_ACCESSED_UNAUTHORIZED_FILE", resourceCulture); }
        }
        
        public static string STD_WARNING_INPUT_UNSUPPORTED_PDF {
			get {return ResourceManager.GetString("STD_WARNING_INPUT_UNSUPPORTED_PDF", resourceCulture); }
        }
        
        public static string STD_WARNING_INSUFFICIENT_DISK_MEMORY {
			get {return ResourceManager.GetString("STD_WARNING_INSUFFICIENT_DISK_MEMORY", resourceCulture); }
        }
        
        public static string STD_WARNING_IOEXCEPTION_OCCURED {
			get {return ResourceManager.GetString("STD_WARNING_IOEXCEPTION_OCCURED", resourceCulture); }
        }
        
        public static string STD_WARNING_MD_LAUNCH {
			get {return ResourceManager.GetString("STD_WARNING_MD_LAUNCH", resourceCulture); }
        }
    }
}
