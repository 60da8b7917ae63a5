namespace Facebook.Resource {
    /// <summary>
    ///   レポートを表示するためのローカライズされた文字列型などを検索するための、強く型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスと ResGen または Visual Studio のようなツールを使用して、
    // 自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class DashboardMessageResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DashboardMessageResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Facebook.Resource.DashboardMessageResources", typeof(DashboardMessageResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   現在のスレッドの CurrentUICulture プロパティをすべてのリソースの検索に使用する
        ///   強く型指定されたリソース クラスをオーバーライドします。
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
        ///   いいね！を削除できなかった、とAPIを実行したオブジェクト以外のクラスが警告を行ったときのデフォルトメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_DELETE_LIKE {
            get {
                return ResourceManager.GetString("DB_ERROR_DELETE_LIKE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   添付するファイルの情報が欠落しているため通信が実行出来なかったことをAPIを実行したオブジェクト以外のクラスが警告を行なった時のデフォルトメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_FAIL_ATTACH {
            get {
                return ResourceManager.GetString("DB_ERROR_FAIL_ATTACH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、コメント情報取得要求にて、HTTP通信は正常に終了して、
        ///JSONをオブジェクトにデシリアライズする処理に異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_COMMENT_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_COMMENT_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、ファイル情報取得要求にて、HTTP通信は正常に終了して、
        ///JSONをオブジェクトにデシリアライズする処理に異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_FILE_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_FILE_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、グループ一覧情報取得要求にて、HTTP通信は正常に終了して、
        ///JSONをオブジェクトにデシリアライズする処理に異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_GROUP_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_GROUP_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、いいね！情報取得要求にて、応答データのJSONオブジェクトをビジネスオブジェクトへ
        ///デシリアライズするときに異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_LIKE_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_LIKE_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、会員情報取得要求にて、HTTP通信は正常に終了して、
        ///JSONをオブジェクトにデシリアライズする処理に異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_MEMBER_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_MEMBER_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   FacebookAPI、ニュースフィード情報取得要求にて、HTTP通信は正常に終了して、
        ///JSONをオブジェクトにデシリアライズする処理に異常が発生したときのメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_GET_NEWSFEED_INFO {
            get {
                return ResourceManager.GetString("DB_ERROR_GET_NEWSFEED_INFO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルの読み込みに失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_IO_READ {
            get {
                return ResourceManager.GetString("DB_ERROR_IO_READ", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ファイルの読み込みに失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_IO_WRITE {
            get {
                return ResourceManager.GetString("DB_ERROR_IO_WRITE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメント情報の取得に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_LOAD_COMMENT {
            get {
                return ResourceManager.GetString("DB_ERROR_LOAD_COMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   グループ一覧の取得に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_LOAD_GROUP {
            get {
                return ResourceManager.GetString("DB_ERROR_LOAD_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！情報の取得に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_LOAD_LIKE {
            get {
                return ResourceManager.GetString("DB_ERROR_LOAD_LIKE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   会員情報の取得に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_LOAD_MEMBER {
            get {
                return ResourceManager.GetString("DB_ERROR_LOAD_MEMBER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ニュースフィード情報の取得に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_LOAD_NEWS_FEED {
            get {
                return ResourceManager.GetString("DB_ERROR_LOAD_NEWS_FEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コンストラクターでFacebookCommunicationProviderクラスの
        ///インスタンスを生成に失敗時に警告を行うメッセージです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_OAUTH {
            get {
                return ResourceManager.GetString("DB_ERROR_OAUTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメントに失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_SEND_COMMENT {
            get {
                return ResourceManager.GetString("DB_ERROR_SEND_COMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   投稿に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_SEND_CONTRIBUTION {
            get {
                return ResourceManager.GetString("DB_ERROR_SEND_CONTRIBUTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！に失敗しました に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_SEND_LIKE {
            get {
                return ResourceManager.GetString("DB_ERROR_SEND_LIKE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   未知のエラーです。管理者に連絡してください に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_ERROR_UNKNOWN {
            get {
                return ResourceManager.GetString("DB_ERROR_UNKNOWN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   削除できません に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_CANNOT_DROP {
            get {
                return ResourceManager.GetString("DB_WARNING_CANNOT_DROP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！報告でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_DELETE_LIKE_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_DELETE_LIKE_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメント情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_COMMENT_INFO_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_COMMENT_INFO_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ニュースフィード情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_FEED_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_FEED_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ｆファイル情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_FILE_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_FILE_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   グループ一覧情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_GROUP_INFO_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_GROUP_INFO_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_LIKE_INFO_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_LIKE_INFO_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   会員情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_MEMBER_INFO_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_MEMBER_INFO_TIMEOUT", resourceCulture);
            }
        }

        /// <summary>
        ///   会員情報の取得要求でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_GET_USER_INFO_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_GET_USER_INFO_TIMEOUT", resourceCulture);
            }
        }

        /// <summary>
        ///   1000件を越えて取得できません に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_OVER_1000 {
            get {
                return ResourceManager.GetString("DB_WARNING_OVER_1000", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメント報告でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_SEND_COMMENT_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_SEND_COMMENT_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   投稿報告でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_SEND_CONTRIBUTION_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_SEND_CONTRIBUTION_TIMEOUT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！報告でタイムアウトです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_WARNING_SEND_LIKE_TIMEOUT {
            get {
                return ResourceManager.GetString("DB_WARNING_SEND_LIKE_TIMEOUT", resourceCulture);
            }
        }
    }
}
