namespace TELDANEX.Raku2.Resources {
    /// <summary>
    ///   リソースを検索するための、厳密に型指定されたリソース クラス。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class TopicIdResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal TopicIdResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((object.ReferenceEquals(resourceMan, null))) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TELDANEX.Raku2.Resources.TopicIdResources", typeof(TopicIdResources).Assembly);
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
        ///   文字列 ID_Binder を検索します。
        /// </summary>
        public static string ID_Binder {
            get {
                return ResourceManager.GetString("ID_Binder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet_PasswordEntry を検索します。
        /// </summary>
        public static string ID_Cabinet_PasswordEntry {
            get {
                return ResourceManager.GetString("ID_Cabinet_PasswordEntry", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet01 を検索します。
        /// </summary>
        public static string ID_Cabinet01 {
            get {
                return ResourceManager.GetString("ID_Cabinet01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet02 を検索します。
        /// </summary>
        public static string ID_Cabinet02 {
            get {
                return ResourceManager.GetString("ID_Cabinet02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet03 を検索します。
        /// </summary>
        public static string ID_Cabinet03 {
            get {
                return ResourceManager.GetString("ID_Cabinet03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet04 を検索します。
        /// </summary>
        public static string ID_Cabinet04 {
            get {
                return ResourceManager.GetString("ID_Cabinet04", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet05 を検索します。
        /// </summary>
        public static string ID_Cabinet05 {
            get {
                return ResourceManager.GetString("ID_Cabinet05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet06 を検索します。
        /// </summary>
        public static string ID_Cabinet06 {
            get {
                return ResourceManager.GetString("ID_Cabinet06", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet07 を検索します。
        /// </summary>
        public static string ID_Cabinet07 {
            get {
                return ResourceManager.GetString("ID_Cabinet07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet08_Image を検索します。
        /// </summary>
        public static string ID_Cabinet08_Image {
            get {
                return ResourceManager.GetString("ID_Cabinet08_Image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet08_Info を検索します。
        /// </summary>
        public static string ID_Cabinet08_Info {
            get {
                return ResourceManager.GetString("ID_Cabinet08_Info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet08_Property を検索します。
        /// </summary>
        public static string ID_Cabinet08_Property {
            get {
                return ResourceManager.GetString("ID_Cabinet08_Property", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet08_Setting を検索します。
        /// </summary>
        public static string ID_Cabinet08_Setting {
            get {
                return ResourceManager.GetString("ID_Cabinet08_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet10_Buckup を検索します。
        /// </summary>
        public static string ID_Cabinet10_Buckup {
            get {
                return ResourceManager.GetString("ID_Cabinet10_Buckup", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet10_Desk を検索します。
        /// </summary>
        public static string ID_Cabinet10_Desk {
            get {
                return ResourceManager.GetString("ID_Cabinet10_Desk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet10_ScanSnap を検索します。
        /// </summary>
        public static string ID_Cabinet10_ScanSnap {
            get {
                return ResourceManager.GetString("ID_Cabinet10_ScanSnap", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet10_Setting を検索します。
        /// </summary>
        public static string ID_Cabinet10_Setting {
            get {
                return ResourceManager.GetString("ID_Cabinet10_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet12 を検索します。
        /// </summary>
        public static string ID_Cabinet12 {
            get {
                return ResourceManager.GetString("ID_Cabinet12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet16 を検索します。
        /// </summary>
        public static string ID_Cabinet16 {
            get {
                return ResourceManager.GetString("ID_Cabinet16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet17 を検索します。
        /// </summary>
        public static string ID_Cabinet17 {
            get {
                return ResourceManager.GetString("ID_Cabinet17", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet17_PortSet を検索します。
        /// </summary>
        public static string ID_Cabinet17_PortSet {
            get {
                return ResourceManager.GetString("ID_Cabinet17_PortSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Cabinet20 を検索します。
        /// </summary>
        public static string ID_Cabinet20 {
            get {
                return ResourceManager.GetString("ID_Cabinet20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Evernote_Setting を検索します。
        /// </summary>
        public static string ID_Evernote_Setting {
            get {
                return ResourceManager.GetString("ID_Evernote_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Google_Setting を検索します。
        /// </summary>
        public static string ID_Google_Setting {
            get {
                return ResourceManager.GetString("ID_Google_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_iPad_Setting を検索します。
        /// </summary>
        public static string ID_iPad_Setting {
            get {
                return ResourceManager.GetString("ID_iPad_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_LocalHDD_Setting を検索します。
        /// </summary>
        public static string ID_LocalHDD_Setting {
            get {
                return ResourceManager.GetString("ID_LocalHDD_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Salesforce_Setting を検索します。
        /// </summary>
        public static string ID_Salesforce_Setting {
            get {
                return ResourceManager.GetString("ID_Salesforce_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_SugarSync_Setting を検索します。
        /// </summary>
        public static string ID_SugarSync_Setting {
            get {
                return ResourceManager.GetString("ID_SugarSync_Setting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Utility03 を検索します。
        /// </summary>
        public static string ID_Utility03 {
            get {
                return ResourceManager.GetString("ID_Utility03", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer_MailSending を検索します。
        /// </summary>
        public static string ID_Viewer_MailSending {
            get {
                return ResourceManager.GetString("ID_Viewer_MailSending", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer_PrinterSetting を検索します。
        /// </summary>
        public static string ID_Viewer_PrinterSetting {
            get {
                return ResourceManager.GetString("ID_Viewer_PrinterSetting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer05 を検索します。
        /// </summary>
        public static string ID_Viewer05 {
            get {
                return ResourceManager.GetString("ID_Viewer05", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer06 を検索します。
        /// </summary>
        public static string ID_Viewer06 {
            get {
                return ResourceManager.GetString("ID_Viewer06", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer07 を検索します。
        /// </summary>
        public static string ID_Viewer07 {
            get {
                return ResourceManager.GetString("ID_Viewer07", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer08 を検索します。
        /// </summary>
        public static string ID_Viewer08 {
            get {
                return ResourceManager.GetString("ID_Viewer08", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer09 を検索します。
        /// </summary>
        public static string ID_Viewer09 {
            get {
                return ResourceManager.GetString("ID_Viewer09", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer10_Select を検索します。
        /// </summary>
        public static string ID_Viewer10_Select {
            get {
                return ResourceManager.GetString("ID_Viewer10_Select", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer10_Set を検索します。
        /// </summary>
        public static string ID_Viewer10_Set {
            get {
                return ResourceManager.GetString("ID_Viewer10_Set", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer11 を検索します。
        /// </summary>
        public static string ID_Viewer11 {
            get {
                return ResourceManager.GetString("ID_Viewer11", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer12 を検索します。
        /// </summary>
        public static string ID_Viewer12 {
            get {
                return ResourceManager.GetString("ID_Viewer12", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer13 を検索します。
        /// </summary>
        public static string ID_Viewer13 {
            get {
                return ResourceManager.GetString("ID_Viewer13", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer15 を検索します。
        /// </summary>
        public static string ID_Viewer15 {
            get {
                return ResourceManager.GetString("ID_Viewer15", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer16 を検索します。
        /// </summary>
        public static string ID_Viewer16 {
            get {
                return ResourceManager.GetString("ID_Viewer16", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer20 を検索します。
        /// </summary>
        public static string ID_Viewer20 {
            get {
                return ResourceManager.GetString("ID_Viewer20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer21_Input を検索します。
        /// </summary>
        public static string ID_Viewer21_Input {
            get {
                return ResourceManager.GetString("ID_Viewer21_Input", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer21_Operat を検索します。
        /// </summary>
        public static string ID_Viewer21_Operat {
            get {
                return ResourceManager.GetString("ID_Viewer21_Operat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer21_Scanner を検索します。
        /// </summary>
        public static string ID_Viewer21_Scanner {
            get {
                return ResourceManager.GetString("ID_Viewer21_Scanner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer22 を検索します。
        /// </summary>
        public static string ID_Viewer22 {
            get {
                return ResourceManager.GetString("ID_Viewer22", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer23 を検索します。
        /// </summary>
        public static string ID_Viewer23 {
            get {
                return ResourceManager.GetString("ID_Viewer23", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer24 を検索します。
        /// </summary>
        public static string ID_Viewer24 {
            get {
                return ResourceManager.GetString("ID_Viewer24", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_Viewer25 を検索します。
        /// </summary>
        public static string ID_Viewer25 {
            get {
                return ResourceManager.GetString("ID_Viewer25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   文字列 ID_WorkDesk を検索します。
        /// </summary>
        public static string ID_WorkDesk {
            get {
                return ResourceManager.GetString("ID_WorkDesk", resourceCulture);
            }
        }
    }
}
