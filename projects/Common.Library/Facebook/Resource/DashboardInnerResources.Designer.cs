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
    public class DashboardInnerResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DashboardInnerResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されるキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Facebook.Resource.DashboardInnerResources", typeof(DashboardInnerResources).Assembly);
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
        ///   アカウント に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_ACCOUNT {
            get {
                return ResourceManager.GetString("DB_LITERAL_ACCOUNT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   閉じる に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_CLOSE {
            get {
                return ResourceManager.GetString("DB_LITERAL_CLOSE", resourceCulture);
            }
        }

        /// <summary>
        ///   コメント に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_COMMENT {
            get {
                return ResourceManager.GetString("DB_LITERAL_COMMENT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメントする に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_COMMENT_DISP {
            get {
                return ResourceManager.GetString("DB_LITERAL_COMMENT_DISP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ドロップ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_DROP {
            get {
                return ResourceManager.GetString("DB_LITERAL_DROP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Group に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_GROUP {
            get {
                return ResourceManager.GetString("DB_LITERAL_GROUP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメントを投稿できるのは、「友だち」までです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_HELP_CAPTION_01 {
            get {
                return ResourceManager.GetString("DB_LITERAL_HELP_CAPTION_01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   [参照]できるのは、「みんな」までです に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_HELP_CAPTION_02 {
            get {
                return ResourceManager.GetString("DB_LITERAL_HELP_CAPTION_02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コントリビューションが範囲外です。ご確認ください。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_HELP_CHECK {
            get {
                return ResourceManager.GetString("DB_LITERAL_HELP_CHECK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメントには、投稿者と同じ範囲を指定してください。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_HELP_EXPLAIN_01 {
            get {
                return ResourceManager.GetString("DB_LITERAL_HELP_EXPLAIN_01", resourceCulture);
            }
        }
        
        /// <summary>
        ///   表示した人「みんな」には、概ね公開で問題ありません。 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_HELP_EXPLAIN_02 {
            get {
                return ResourceManager.GetString("DB_LITERAL_HELP_EXPLAIN_02", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！ に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_LIKE {
            get {
                return ResourceManager.GetString("DB_LITERAL_LIKE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ログイン中 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_LOG_IN {
            get {
                return ResourceManager.GetString("DB_LITERAL_LOG_IN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ログイン中のアカウントID: に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_LOGIN_USER {
            get {
                return ResourceManager.GetString("DB_LITERAL_LOGIN_USER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   新しく に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_NEW {
            get {
                return ResourceManager.GetString("DB_LITERAL_NEW", resourceCulture);
            }
        }
        
        /// <summary>
        ///   新着 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_NEW_ARRIVALS {
            get {
                return ResourceManager.GetString("DB_LITERAL_NEW_ARRIVALS", resourceCulture);
            }
        }

        /// <summary>
        ///   （最新コントリビューション） に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_NEWEST_CONTRIBUTION {
            get {
                return ResourceManager.GetString("DB_LITERAL_NEWEST_CONTRIBUTION", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ニュースフィード に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_NEWS_FEED {
            get {
                return ResourceManager.GetString("DB_LITERAL_NEWS_FEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   20を超える に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_OVER20 {
            get {
                return ResourceManager.GetString("DB_LITERAL_OVER20", resourceCulture);
            }
        }
        
        /// <summary>
        ///   （過去コントリビューション） に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_PAST_CONTRIBUTION {
            get {
                return ResourceManager.GetString("DB_LITERAL_PAST_CONTRIBUTION", resourceCulture);
            }
        }

        /// <summary>
        ///   共有 に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_SHARE {
            get {
                return ResourceManager.GetString("DB_LITERAL_SHARE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   いいね！を取り消す に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_UNLIKE {
            get {
                return ResourceManager.GetString("DB_LITERAL_UNLIKE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   ユーザー に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_USER_FEED {
            get {
                return ResourceManager.GetString("DB_LITERAL_USER_FEED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   コメントをすべて見る に類似しているローカライズされた文字列を検索します。
        /// </summary>
        public static string DB_LITERAL_VIEW_ALL_COMMENTS {
            get {
                return ResourceManager.GetString("DB_LITERAL_VIEW_ALL_COMMENTS", resourceCulture);
            }
        }
    }
}
