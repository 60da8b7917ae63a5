/*
 * Holds the string constants used for dashboard logging: the application display name, short
 * English labels for each fetch, send and like operation, one English timeout sentence, and
 * message IDs. Each ID's value is spelled the same as its constant name. All members are
 * compile-time constants, so code that uses them gets the values built in and must be rebuilt when
 * a value changes.
 */
namespace Facebook.Resource
{
    /// <summary>
    /// ダッシュボードのログ出力用の定数です。
    /// DB_ERROR_* / DB_WARNING_* は DashboardMessageResources のメッセージIDです。
    /// </summary>
    public static class DashboardMessageConstants
    {
        /// <summary>ログ出力時のアプリケーション表示名</summary>
        public const string DB_APP_DISPLAY_NAME = "Facebook";

        /// <summary>
        /// Ends with a colon and a space, so any detail appended directly after it reads as "label:
        /// detail".
        /// </summary>
        public const string DB_INF_ACCESS_TOKEN_LOAD_FAIL = "Failed to load the access token: ";
        /// <summary>
        /// From here through DB_INF_LIKE_EXISTENCE_COMMAND, each value is a short label naming one
        /// operation, not a full sentence.
        /// </summary>
        public const string DB_INF_USER_DATA_GET_COMMAND = "Get user data";
        public const string DB_INF_NEW_USER_FEED_GET_COMMAND = "Get new user feed";
        public const string DB_INF_PAST_USER_FEED_GET_COMMAND = "Get past user feed";
        public const string DB_INF_GROUP_DATA_GET_COMMAND = "Get group data";
        public const string DB_INF_GROUP_MEMBER_DATA_GET_COMMAND = "Get group member data";
        public const string DB_INF_NEW_GROUP_FEED_GET_COMMAND = "Get new group feed";
        public const string DB_INF_PAST_GROUP_FEED_GET_COMMAND = "Get past group feed";
        public const string DB_INF_GROUP_FILES_DATA_GET_COMMAND = "Get group files";
        public const string DB_INF_GROUP_PAST_FILES_DATA_GET_COMMAND = "Get past group files";
        public const string DB_INF_SPECIFIED_POST_GET_COMMAND = "Get specified post";
        public const string DB_INF_SEND_USER_FEED_COMMAND = "Send user feed";
        public const string DB_INF_SEND_USER_FEED_PHOTO_COMMAND = "Send user feed photo";
        public const string DB_INF_SEND_GROUP_FEED_COMMAND = "Send group feed";
        public const string DB_INF_SEND_GROUP_FEED_PHOTO_COMMAND = "Send group feed photo";
        public const string DB_INF_SEND_COMMENT_COMMAND = "Send comment";
        public const string DB_INF_SEND_LIKE_COMMAND = "Send like";
        public const string DB_INF_CANCEL_LIKE_COMMAND = "Cancel like";
        public const string DB_INF_ARTICLE_COMMENTS_SUMMARY_GET_COMMAND = "Get article comments summary";
        public const string DB_INF_ARTICLE_LIKES_SUMMARY_COMMAND = "Get article likes summary";
        public const string DB_INF_LIKE_EXISTENCE_COMMAND = "Get like existence";

        /// <summary>
        /// Holds the readable sentence itself, not an ID; the timeout ID is
        /// DB_WARNING_GET_MEMBER_INFO_TIMEOUT below.
        /// </summary>
        public const string DB_ERROR_GET_MEMBER_INFO_TIMEOUT = "Getting the group member information timed out.";

        /// <summary>
        /// These values are the IDs themselves, so changing one breaks its match with the message
        /// it stands for.
        /// </summary>
        public const string DB_ERROR_GET_MEMBER_INFO = "DB_ERROR_GET_MEMBER_INFO";
        public const string DB_ERROR_GET_GROUP_INFO = "DB_ERROR_GET_GROUP_INFO";
        public const string DB_ERROR_LOAD_MEMBER = "DB_ERROR_LOAD_MEMBER";
        public const string DB_WARNING_GET_MEMBER_INFO_TIMEOUT = "DB_WARNING_GET_MEMBER_INFO_TIMEOUT";
    }
}
