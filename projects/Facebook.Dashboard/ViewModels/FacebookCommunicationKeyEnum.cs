namespace Facebook.ViewModels
{
    /// <summary>
    /// コミュニケーションキー列挙体（フェイスブック独自）
    /// </summary>
    public enum FacebookCommunicationKeyEnum
    {
        /// <summary>
        /// ダッシュボード関連付け解除要求(Desktop⇒Facebook)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_RELEASE_GROUP_REQUEST=0,

        /// <summary>
        /// ダッシュボードグループメンバー表示要求(Desktop⇒Facebook)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_SHOW_GROUP_MEMBER_REQUEST,

        /// <summary>
        /// ダッシュボード「いいね」アクション(Facebook⇒Desktop)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_LIKE_REQUEST,

        /// <summary>
        /// ダッシュボードコメントアクション(Facebook⇒Desktop)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_COMMENT_REQUEST,

        /// <summary>
        /// ダッシュボードタイムラインフィード表示要求(Facebook⇒Desktop)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_CHANGE_FEED_REQUEST,

        /// <summary>
        /// ダッシュボード削除ボタン隠し要求(Facebook⇒Desktop)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_SHOW_RELEASE_BUTTON_REQUEST,
        /// <summary>
        /// ダッシュボードニュース欄表示要求(Facebook⇒Desktop)
        /// 注意：本クラスで発行・受信は行わない
        /// </summary>
        DASHBOARD_SHOW_NEWS_FEED_REQUEST,

        /// <summary>
        /// トークン取得キャンセル
        /// </summary>
        DASHBOARD_LOAD_CANCELED,

        /// <summary>
        /// ダッシュボードグループ表示要求
        /// </summary>
        DASHBOARD_RETRUN_GROUP,

        /// <summary>
        /// ダッシュボードログインユーザー名設定
        /// </summary>
        DASHBOARD_SET_LOGIN_USER_NAME,

        /// <summary>
        /// ダッシュボードグループフィード表示要求
        /// </summary>
        DASHBOARD_SHOW_GROUP_FEED_REQUEST,

        /// <summary>
        /// ダッシュボード使い方ヘルプ非表示要求
        /// </summary>
        DASHBOARD_HELP_HIDDEN_REQUEST,
    }
}
