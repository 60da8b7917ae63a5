/*
 * Wraps a FacebookClient with one method per Graph API call the dashboard makes: fetching the
 * user, feeds, groups, members, files, posts and like or comment summaries, and posting feeds,
 * photos, comments and likes. Each request method logs a debug line, loads the access token
 * through GetAccessToken from the static dashboardXml, and then starts an asynchronous GetAsync,
 * PostAsync or DeleteAsync. Results are not returned; they arrive through events on the public
 * client field, which callers subscribe to themselves. Two static helpers build the OAuth login
 * URL and extract the token from a redirect URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Media;

using _selmeTro.Common.Wpf.Manager;

using Common.Library;

using Facebook.Resource;
using Livet;
using log4net;
using MDConst = Facebook.Resource.DashboardMessageConstants;

namespace Facebook.Models
{
    public class FacebookCommonModel : NotificationObject
    {
        // Facebook通信制御クラス
        public FacebookClient client = new FacebookClient();

        // コンストラクタ
        public FacebookCommonModel()
        {
        }

        /// <summary>
        /// ログインURL作成メソッド
        /// </summary>
        /// <param name="appID">アプリケーションID</param>
        /// <param name="extendedPermissions">拡張認証項目</param>
        /// <returns>ログインURL</returns>
        public static Uri GetLoginUrl(string appID, string extendedPermissions)
        {
            try
            {
                // A null or empty id is rejected up front, but the catch below rewraps it, so
                // callers receive a plain Exception carrying only the message rather than an
                // ArgumentNullException.
                if (string.IsNullOrEmpty(appID))
                {
                    throw new ArgumentNullException("appId");
                }

                var oAuthClient = new FacebookOAuthClient { AppId = appID };

                var loginUriParameters = new Dictionary<string, object>();
                // Asks for the token to come back directly in the redirect (response_type=token)
                // on a popup-style page; scope passes the requested permissions through unchanged
                // as one string.
                loginUriParameters["response_type"] = "token";
                loginUriParameters["display"] = "popup";
                loginUriParameters["show_error"] = "true";
                loginUriParameters["scope"] = extendedPermissions;
                return oAuthClient.GetLoginUrl(loginUriParameters);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// ログイン結果確認メソッド
        /// </summary>
        /// <param name="url">遷移先URL</param>
        /// <returns>アクセストークン：ログイン成功、null：ログイン失敗</returns>
        public static string CheckLogin(Uri url)
        {
            FacebookOAuthResult result;
            // Returns the token only when the URL parses as an OAuth result and that result
            // reports success; a URL that is not an OAuth result and an error result both yield
            // null, so the return value alone cannot tell them apart.
            if (FacebookOAuthResult.TryParse(url, out result))
            {
                if (result.IsSuccess)
                {
                    return result.AccessToken;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        private void GetAccessToken()
        {
            // アクセストークンの読込

            try
            {
                // XMLファイルの読込
                XmlDashboardroot entityDashboard = new XmlDashboardroot();
                // Reads the shared static settings, so whatever was last loaded into dashboardXml
                // decides the token for every instance.
                entityDashboard = dashboardXml;

                // 読込データの反映
                if (entityDashboard != null)
                {
                    // The loop never stops early, so when several entries are named Facebook the
                    // last one's token wins; when none match, client keeps whatever token it
                    // already had.
                    foreach (EntityDashboard item in entityDashboard.List)
                    {
                        // An entry with a null SNSName throws here; the catch logs it, and the
                        // request goes on with the token set by any earlier matching entry.
                        if (item.SNSName.Equals("Facebook"))
                        {
                            client.AccessToken = item.AC_Token;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_ACCESS_TOKEN_LOAD_FAIL + ex.Message, ex);
            }
        }

        #region Facebook情報取得メソッド
        /// <summary>
        /// ユーザー情報取得メソッド
        /// </summary>
        public void GetUserInfo()
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_USER_DATA_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // ユーザーデータ取得
            client.GetAsync("me");
        }

        /// <summary>
        /// ユーザーフィード取得メソッド
        /// </summary>
        public void GetUserfeed()
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_NEW_USER_FEED_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // FBから自分のタイムラインのデータを取得
            client.GetAsync("me/home");
        }

        /// <summary>
        /// ユーザーフィード過去分取得メソッド
        /// </summary>
        public void GetPastUserfeed(DateTime lastFeedTime)
        {
            // Fetches older home-feed items by passing until as seconds since the Unix epoch,
            // computed by ConvertUnixTime from lastFeedTime.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_PAST_USER_FEED_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // FBから自分のタイムラインのデータを取得
            client.GetAsync("me/home" + "?until=" + ConvertUnixTime(lastFeedTime));
        }

        /// <summary>
        /// グループ情報取得メソッド
        /// </summary>
        public void GetGroupInfo()
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_GROUP_DATA_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // グループデータ取得
            client.GetAsync("me/groups");
        }

        /// <summary>
        /// グループメンバー取得メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        public void GetGroupMember(String groupId)
        {
            // The path is groupId followed by /members; DashboardGroupMemberModel receives the
            // answer through client.GetCompleted.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_GROUP_MEMBER_DATA_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();
                        
            // グループのメンバーを取得
            client.GetAsync(groupId + "/members");
        }

        /// <summary>
        /// グループフィード取得メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        public void GetGroupFeed(String groupId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_NEW_GROUP_FEED_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // 選択中のグループのフィードを取得
            client.GetAsync(groupId + "/feed");
        }

        /// <summary>
        /// グループフィード過去分取得メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        public void GetPastGroupFeed(String groupId, DateTime lastFeedTime)
        {
            // Same until parameter as GetPastUserfeed, applied to the group's feed path.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_PAST_GROUP_FEED_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // 選択中のグループのフィードを取得
            client.GetAsync(groupId + "/feed" + "?until=" + ConvertUnixTime(lastFeedTime));
        }

        /// <summary>
        /// グループファイル取得メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        public void GetGroupFile(String groupId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_GROUP_FILES_DATA_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // Requests the files with the service's default page size; GetPastGroupFile widens the
            // limit instead of paging.
            client.GetAsync(groupId + "/files");
        }

        /// <summary>
        /// グループ過去ファイル取得メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        /// <param name="currentViewedFilesCount">表示している投稿の個数</param>
        public void GetPastGroupFile(String groupId, int currentViewedFilesCount)
        {
            // Asks again from the start with a larger limit: with 50 files shown the query is
            // limit=75, so the response covers up to 75 files, 25 more than are currently
            // displayed.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_GROUP_PAST_FILES_DATA_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // 既に表示されている投稿数よりも25件合計で多く取得する
            client.GetAsync(groupId + "/files" + "?limit=" + (currentViewedFilesCount + 25).ToString());
        }

        /// <summary>
        /// 指定投稿取得メソッド
        /// </summary>
        /// <param name="contributionId">投稿ID</param>
        public void GetSpecifiedContribution(string contributionId)
        {
            // contributionId is used as the whole Graph path, so the request returns that object
            // itself.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SPECIFIED_POST_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // 指定IDの投稿を取得
            client.GetAsync(contributionId);
        }

        #endregion

        #region Facebook送信メソッド

        /// <summary>
        /// ユーザーフィード送信メソッド
        /// </summary>
        /// <param name="message">送信メッセージ</param>
        public void SendUserfeed(String message)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_USER_FEED_COMMAND);

            //アクセストークンの読込
            GetAccessToken();
            
            var parameters = new Dictionary<string, object>();
            parameters["message"] = message;

            // Posts only the message text to the user's own feed.
            client.PostAsync("me/feed", parameters);
        }

        /// <summary>
        /// ユーザーフィード送信メソッド(写真添付)
        /// </summary>
        /// <param name="message">送信メッセージ</param>
        public void SendUserfeed(String message, string picture)
        {
            // The upload is always labelled image/jpeg, whatever format the file actually has.
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_USER_FEED_PHOTO_COMMAND);

            // 写真情報の読込
            var photoUpload = new FacebookMediaObject
            {
                FileName = Path.GetFileName(picture),
                ContentType = "image/jpeg"

            };
            var url = new Uri(picture);
            photoUpload.SetValue(File.ReadAllBytes(url.LocalPath));


            //アクセストークンの読込
            GetAccessToken();

            var fb = new Dictionary<string, object>();

            // A null message becomes an empty string, so the message key is always sent alongside
            // source.
            if (message == null)
            {
                message = "";
            }

            fb["message"] = message;
            fb["source"] = photoUpload;

            // Photo posts go to me/photos with the file as the source field, not to me/feed.
            client.PostAsync("me/photos", fb);
        }

        /// <summary>
        /// グループフィード送信メソッド
        /// </summary>
        /// <param name="groupId">グループID</param>
        /// <param name="message">送信メッセージ</param>
        public void SendGroupfeed(String groupId, String message)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_GROUP_FEED_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // 指定グループにフィード投稿
            var parameters = new Dictionary<string, object>();
            parameters["message"] = message;
            // Same as the user feed post, but addressed to groupId/feed.
            client.PostAsync(groupId + "/feed", parameters);
        }

        /// <summary>
        /// グループフィード送信送信メソッド(写真添付)
        /// </summary>
        /// <param name="groupId">グループID</param>
        /// <param name="message">送信メッセージ</param>
        public void SendGroupfeed(string groupId, String message, string picture)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_GROUP_FEED_PHOTO_COMMAND);

            // 写真情報の読込
            var photoUpload = new FacebookMediaObject
            {
                FileName = Path.GetFileName(picture),
                ContentType = "image/jpeg"

            };
            // Same file handling as the user photo overload: the URI becomes a local path and the
            // whole file is read before the token is loaded.
            var url = new Uri(picture);
            photoUpload.SetValue(File.ReadAllBytes(url.LocalPath));

            //アクセストークンの読込
            GetAccessToken();

            var fb = new Dictionary<string, object>();

            if (message == null)
            {
                message = "";
            }

            fb["message"] = message;
            fb["source"] = photoUpload;

            // Posts to groupId/photos with the same message and source fields as the user photo
            // upload.
            client.PostAsync(groupId + "/photos", fb);
        }

        /// <summary>
        /// コメント送信メソッド
        /// </summary>
        /// <param name="contributionId">送信先投稿ID</param>
        /// <param name="message">送信コメント</param>
        public void SendComment(String contributionId, String message)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_COMMENT_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            var parameters = new Dictionary<string, object>();
            parameters["message"] = message;

            // Builds the path contributionId/comments and sends the text as message.
            client.PostAsync(contributionId + "/" + "comments", parameters);
        }

        /// <summary>
        /// 「いいね！」送信メソッド
        /// </summary>
        /// <param name="contributionId">送信先投稿ID</param>
        public void SendLike(String contributionId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_SEND_LIKE_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            var parameters = new Dictionary<string, object>();
            // A like is a POST to contributionId/likes with no body; DeleteLike removes it with a
            // DELETE on the same path.
            client.PostAsync(contributionId + "/" + "likes");
        }

        /// <summary>
        /// 「いいね！」取消メソッド
        /// </summary>
        /// <param name="contributionId">送信先投稿ID</param>
        public void DeleteLike(String contributionId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_CANCEL_LIKE_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            var parameters = new Dictionary<string, object>();
            client.DeleteAsync(contributionId + "/" + "likes");
        }

        /// <summary>
        /// 記事のコメント数取得メソッド
        /// </summary>
        /// <param name="pageId">送信先投稿ID</param>
        public void GetCommentsSummary(String pageId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_ARTICLE_COMMENTS_SUMMARY_GET_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            // summary=true asks the Graph API to include a summary block, which carries the count,
            // alongside the comments.
            client.GetAsync(pageId + "/" + "comments" + "?" + "summary=true");
        }

        /// <summary> 
        /// 記事のいいね！数取得メソッド
        /// </summary>
        /// <param name="pageId">送信先投稿ID</param>
        public void GetLikesSummary(String pageId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_ARTICLE_LIKES_SUMMARY_COMMAND);

            //アクセストークンの読込
            GetAccessToken();

            client.GetAsync(pageId + "/" + "likes" + "?" + "summary=true");
        }

        /// <summary> 
        /// 指定投稿に対するいいね！の存在確認メソッド
        /// </summary>
        /// <param name="pageId">送信先投稿ID</param>
        public void GetLikesExistence(String pageId)
        {
            logger.Debug("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_INF_LIKE_EXISTENCE_COMMAND);

            GetAccessToken();

            // Double quotes are removed before percent-encoding, so the value carries no quote
            // character of its own inside the %22 ... %22 literal; a null pageId becomes an empty
            // string, and an id like 123_456 passes through unchanged.
            var safePageId = Uri.EscapeDataString((pageId ?? string.Empty).Replace("\"", string.Empty));
            // A URL-encoded FQL query that selects user_id from like where post_id equals the
            // quoted id and user_id is me(), so a non-empty result means the current user has
            // liked the post.
            client.GetAsync("fql?q=SELECT+user_id+FROM+like+WHERE+post_id+%3D+%22" + safePageId + "%22+and+user_id+%3D+me()");
        }
        #endregion


        #region メンバー変数
        /// <summary>
        /// Static and shared by every instance: GetAccessToken reads the token from dashboardXml,
        /// which starts with an empty list, so no token is applied until settings are loaded into
        /// it.
        /// </summary>
        public static XmlDashboardroot dashboardXml = new XmlDashboardroot();
        public static XmlSNSGrouproot snsGroupXml = new XmlSNSGrouproot();
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region サブメソッド

        /// <summary>
        /// Midnight on 1 January 1970 with unspecified kind; the subtraction in ConvertUnixTime
        /// compares ticks only, so the time must already be UTC when it is subtracted.
        /// </summary>
        private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        private string ConvertUnixTime(DateTime time)
        {
            // Converting to UTC first makes the count start from the epoch in UTC: 1970-01-02
            // 00:00 UTC gives 86400, and the int cast drops any fractional second.
            time = time.ToUniversalTime();
            TimeSpan ts = time - UNIX_EPOCH;
            var seconds = ((int)ts.TotalSeconds).ToString();

            return seconds;
        }


        /// <summary>
        /// 内部で保持している色テーブルから、指定されたインデックスに該当する色情報を取得する
        /// </summary>
        /// <param name="index">取得する内部色テーブルのインデックス</param>
        /// <returns>色情報</returns>
        /// <exception cref="NullReferenceException">インスタンス参照が null へリセットされています</exception>
        /// <exception cref="IndexOutOfRangeException">指定されたindexが、内部配列の境界を超えています</exception>
        public static Color ConvertColorFromIndex(int index)
        {
            // --内部色テーブル取得
            EntityConfig entityConfig = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.ENTITY_CONFIG) as EntityConfig; // 1.初期化
            // A missing ENTITY_CONFIG entry and one of another type both end here, because the as
            // cast yields null.
            if (entityConfig == null)
            {
                throw new NullReferenceException();
            }

            // --色テーブルから取得
            if (entityConfig.GroupColors.Length > index) // 2.インデックス境界チェック
            {
                return entityConfig.GroupColors[index];  // 3.値設定
            }

            // --指定されたインデックスが、内部配列の境界を超えているため、全体の整合性を揃えるのを目的に、強制的に例外発生させる
            throw new IndexOutOfRangeException(); // 4.異常終了
        }
        #endregion
    }
}
