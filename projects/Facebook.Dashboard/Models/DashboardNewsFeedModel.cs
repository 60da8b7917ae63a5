/*
 * Keeps the state behind a news-feed panel and makes every Facebook request it needs: user data,
 * user or group feeds, group files, older pages of each, single posts, posting, comments and
 * likes. Each kind of request has its own FacebookCommonModel, whose client completion event the
 * constructor wires to one handler. Each kind also has a timer and cancel flag in
 * NewsfeedTimeOutUtility, and the timer doubles as a busy guard. Public methods start the timer
 * and fire the call. The handler stops the timer and publishes the reply through a notifying
 * property, or shows an error dialog. SNSGroupID chooses between user and group calls.
 */
using System;
using System.Collections.Generic;
using Livet;
using System.Windows.Forms;
using Facebook.Resource;
using Common.Library;
using Facebook;

namespace Facebook.Models
{
    /// <summary>
    /// ニュースフィードパネルモデル
    /// </summary>
    public class DashboardNewsFeedModel : NotificationObject
    {
        /// <summary>
        /// ダッシュボードシリアライザ
        /// </summary>
        public EntityDashboardSerializer serializer = new EntityDashboardSerializer();

        /// <summary>
        /// 「いいね！」、コメントした投稿ID
        /// </summary>
        public string LikedOrCommentedContributionID = string.Empty;

        // ユーザ名
        private string snsUserName;
        // ユーザID
        private string snsUserID;
        // グループID
        private string snsGroupID;

        /// <summary>
        /// 新着チェックタイマー
        /// </summary>
        public System.Windows.Forms.Timer newestCheckTimer;

        /// <summary>
        /// タイムアウトユーティリティ
        /// </summary>
        private NewsfeedTimeOutUtility timeOutUtility;

        /// <summary>
        /// 投稿送信成功イベント
        /// </summary>
        public event EventHandler SendContributionSuccessed;

        /// <summary>
        /// コメント送信成功イベント
        /// </summary>
        public event EventHandler SendCommentSuccessed;

        /// <summary>
        /// 接続失敗イベント
        /// </summary>
        /// <remarks>
        /// Facebookとの接続に失敗した時に発生するイベントです。
        /// </remarks>
        public event EventHandler ConnectionFailed;

        /// <summary>
        /// ユーザ名
        /// </summary>
        public string SNSUserName
        {
            // Plain read of the backing field; the setter below is the only place in this class
            // that raises the change notification for it.
            get
            {
                return snsUserName;
            }
            set
            {
                // Strings compare by value here, so assigning the same name again raises no
                // PropertyChanged and bindings are not refreshed.
                if (this.snsUserName == value)
                    return;
                this.snsUserName = value;
                // The lambda form lets Livet take the property name from the expression, so a
                // rename keeps the notification in step with the property.
                this.RaisePropertyChanged(() => SNSUserName);
            }
        }

        /// <summary>
        /// ユーザID
        /// </summary>
        public string SNSUserID
        {
            get
            {
                return snsUserID;
            }
            set
            {
                // Same value-equality guard as the user name: an unchanged ID leaves listeners
                // silent.
                if (this.snsUserID == value)
                    return;
                this.snsUserID = value;
                this.RaisePropertyChanged(() => SNSUserID);
            }
        }

        /// <summary>
        /// グループID
        /// </summary>
        public string SNSGroupID
        {
            get
            {
                return snsGroupID;
            }
            set
            {
                // Setting null here is meaningful rather than a reset to ignore: every fetch and
                // send method treats a null group ID as "use the user's own feed", and
                // FirstContact sets it back to null.
                if (this.snsGroupID == value)
                    return;
                this.snsGroupID = value;
                this.RaisePropertyChanged(() => SNSGroupID);
            }
        }

        /// <summary>
        /// ユーザ情報
        /// </summary>
        private JsonObject userInfo = new JsonObject();

        /// <summary>
        /// ユーザ情報を取得するマネージャー
        /// </summary>
        FacebookCommonModel userInfoManager;

        /// <summary>
        /// ユーザ情報
        /// </summary>
        public JsonObject UserInfo
        {
            get
            {
                return this.userInfo;
            }
            set
            {
                // Only a different reference counts as a change, so the handler must assign a new
                // object for listeners to hear about it.
                if (this.userInfo == value)
                    return;
                this.userInfo = value;
                this.RaisePropertyChanged(() => UserInfo);
            }
        }

        /// <summary>
        /// すべての投稿データ
        /// </summary>
        private List<JsonObject> contributions = new List<JsonObject>();

        /// <summary>
        /// 投稿データを取得するマネージャー
        /// </summary>
        FacebookCommonModel contributionManager;

        /// <summary>
        /// すべての投稿データ
        /// </summary>
        public List<JsonObject> Contributions
        {
            get
            {
                return this.contributions;
            }
            set
            {
                // List<T> does not overload ==, so this is a reference check; the completion
                // handlers always build a fresh list, which means every successful load raises the
                // notification even when the posts are identical.
                if (this.contributions == value)
                    return;
                this.contributions = value;
                this.RaisePropertyChanged(() => Contributions);

                //投稿取得完了時に発生
                Action action = CheckTimerResetDispatchAction;
                // Runs after the notification and is queued on the UI dispatcher rather than
                // called inline, so the Forms timer is restarted on the UI thread even when the
                // setter runs from an API callback.
                DispatcherHelper.BeginInvoke(action);
            }
        }

        /// <summary>
        /// すべてのファイルリスト
        /// </summary>
        private List<JsonObject> files = new List<JsonObject>();

        /// <summary>
        /// ファイルデータマネージャー
        /// </summary>
        FacebookCommonModel fileManager;

        /// <summary>
        /// すべてのファイルリスト
        /// </summary>
        public List<JsonObject> Files
        {
            get
            {
                return this.files;
            }
            set
            {
                // Reference check as for Contributions; an empty new list from the
                // BadMethodCallException path still counts as a change and clears the view.
                if (this.files == value)
                    return;
                this.files = value;
                this.RaisePropertyChanged(() => Files);
            }
        }

        /// <summary>
        /// 最新の投稿データ
        /// </summary>
        private List<JsonObject> newestContributions = new List<JsonObject>();

        /// <summary>
        /// 最新の投稿を取得するマネージャー
        /// </summary>
        FacebookCommonModel newestContributionManager;

        /// <summary>
        /// 最新の投稿データ
        /// </summary>
        public List<JsonObject> NewestContributions
        {
            get
            {
                return this.newestContributions;
            }
            set
            {
                // Filled only by the polling path; unlike Contributions, setting this does not
                // restart the polling timer.
                if (this.newestContributions == value)
                    return;
                this.newestContributions = value;
                this.RaisePropertyChanged(() => NewestContributions);
            }
        }

        /// <summary>
        /// 過去の投稿データ
        /// </summary>
        private List<JsonObject> pastContributions = new List<JsonObject>();

        /// <summary>
        /// 過去の投稿を取得するマネージャー
        /// </summary>
        FacebookCommonModel pastContributionManager;

        /// <summary>
        /// 過去の投稿データ
        /// </summary>
        public List<JsonObject> PastContributions
        {
            get
            {
                return this.pastContributions;
            }
            set
            {
                // Receives one older page at a time; it replaces the previous page rather than
                // appending, so merging with the visible list is up to whoever listens.
                if (this.pastContributions == value)
                    return;
                this.pastContributions = value;
                this.RaisePropertyChanged(() => PastContributions);
            }
        }

        /// <summary>
        /// すべての過去のファイルリスト
        /// </summary>
        private List<JsonObject> pastFiles = new List<JsonObject>();

        /// <summary>
        /// 過去のファイルデータマネージャー
        /// </summary>
        FacebookCommonModel pastFileManager;

        /// <summary>
        /// すべての過去のファイルリスト
        /// </summary>
        public List<JsonObject> PastFiles
        {
            get
            {
                return this.pastFiles;
            }
            set
            {
                // Same replace-not-append rule as PastContributions, with the empty-list case
                // coming from the BadMethodCallException path.
                if (this.pastFiles == value)
                    return;
                this.pastFiles = value;
                this.RaisePropertyChanged(() => PastFiles);
            }
        }

        /// <summary>
        /// 指定IDの投稿情報
        /// </summary>
        JsonObject specifiedContributions = new JsonObject();

        /// <summary>
        /// 指定IDの投稿情報を取得するマネージャー
        /// </summary>
        FacebookCommonModel specifiedContributionManager;

        /// <summary>
        /// 指定IDの投稿情報
        /// </summary>
        public JsonObject SpecifiedContributions
        {
            get
            {
                return this.specifiedContributions;
            }
            set
            {
                // Written after a comment or like refresh; the handler can assign null here when
                // the reply is not a JsonObject.
                if (this.specifiedContributions == value)
                    return;
                this.specifiedContributions = value;
                this.RaisePropertyChanged(() => SpecifiedContributions);
            }
        }

        /// <summary>
        /// 投稿送信マネージャー
        /// </summary>
        FacebookCommonModel sendContributionManager;

        /// <summary>
        /// コメント送信マネージャー
        /// </summary>
        FacebookCommonModel sendCommentManager;

        /// <summary>
        /// 「いいね！」送信および取消マネージャー
        /// </summary>
        FacebookCommonModel sendAndDeleteLikeManager;

        /// <summary>
        /// ログを出力するための変数
        /// </summary>
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardNewsFeedModel()
        {
            // Configures the shared serializer before anything else uses it; IsSerializeError
            // later reads the state of this same instance.
            serializer.ErrorMessageKey = "E00032";

            // A Windows Forms timer raises Tick on the thread that owns its message loop, which is
            // why the restart in CheckTimerResetDispatchAction is routed through the dispatcher.
            newestCheckTimer = new System.Windows.Forms.Timer();
            newestCheckTimer.Tick += new System.EventHandler(Timer_tick);
            // 60000 ms is one minute between checks for newer posts. The timer is not started
            // here; the first start comes from CheckTimerResetDispatchAction once Contributions is
            // first assigned, or from outside since the field is public.
            newestCheckTimer.Interval = 60000; // ミリ秒単位

            // One utility instance owns every per-operation timeout timer and cancel flag used by
            // the methods and handlers below.
            this.timeOutUtility = new NewsfeedTimeOutUtility();
            // When any pseudo-timeout fires, the panel is told through ConnectionFailed without a
            // dialog.
            this.timeOutUtility.TimeOuted += new EventHandler(timeOutUtility_TimeOuted);

            // Each request kind gets its own manager and client so a completion event can only be
            // the reply to that kind of request, and the handlers need no request tagging.
            this.userInfoManager = new FacebookCommonModel();
            this.userInfoManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetUserDataCompleted);

            // The handler wired here is the one that feeds Contributions, whose setter restarts
            // the polling timer.
            this.contributionManager = new FacebookCommonModel();
            this.contributionManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetContributionDataCompleted);

            this.fileManager = new FacebookCommonModel();
            this.fileManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetFileDataCompleted);

            // Separate from contributionManager so a background poll and a user-driven load can be
            // in flight together without their replies crossing.
            this.newestContributionManager = new FacebookCommonModel();
            this.newestContributionManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetNewestContributionDataCompleted);

            this.pastContributionManager = new FacebookCommonModel();
            this.pastContributionManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetPastContributionDataCompleted);

            this.pastFileManager = new FacebookCommonModel();
            this.pastFileManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetPastFileDataCompleted);

            this.specifiedContributionManager = new FacebookCommonModel();
            this.specifiedContributionManager.client.GetCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_GetSpecifiedContributionDataCompleted);

            // Posting uses PostCompleted rather than GetCompleted; the three send managers below
            // follow the same pattern.
            this.sendContributionManager = new FacebookCommonModel();
            this.sendContributionManager.client.PostCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_PostContributionCompleted);

            this.sendCommentManager = new FacebookCommonModel();
            this.sendCommentManager.client.PostCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_PostCommentCompleted);

            // One manager serves both liking and unliking; its Post and Delete completions go to
            // different handlers.
            this.sendAndDeleteLikeManager = new FacebookCommonModel();
            this.sendAndDeleteLikeManager.client.PostCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_PostLikeCompleted);
            // Unlike is sent as an HTTP DELETE on the same client, so it completes through
            // DeleteCompleted instead.
            this.sendAndDeleteLikeManager.client.DeleteCompleted +=
                new EventHandler<FacebookApiEventArgs>(client_DeleteLikeCompleted);
        }

        /// <summary>
        /// Reached for any operation whose pseudo-timeout expires; no dialog is shown on this path,
        /// unlike the error paths in the completion handlers.
        /// </summary>
        private void timeOutUtility_TimeOuted(object sender, EventArgs e)
        {
            // モデルの通知イベント発行
            this.ConnectionFailed(this, EventArgs.Empty);
        }

        /// <summary>
        /// 新着タイマーリセットメソッドへの的当て
        /// </summary>
        private void CheckTimerResetDispatchAction()
        {
            // Stopping before starting makes the next tick come a full minute after the latest
            // load rather than after the earlier schedule.
            this.newestCheckTimer.Stop();
            this.newestCheckTimer.Start();
            logger.Debug("[ダッシュボード]：新着チェックタイマーリセット");
        }

        /// <summary>
        /// ユーザ情報取得ビューモデルへの橋渡し
        /// </summary>
        /// <remarks>ユーザ情報が２重で取得されないよう、このメソッドを挟んでいます。</remarks>
        private void GetUserData()
        {
            // A running user-data timer means a request is still outstanding, so a second call
            // returns without sending anything.
            if (this.timeOutUtility.getUserDataTimeOutTimer.IsEnabled)
            {
                return;
            }
            // The timer is started before the asynchronous call so a reply that arrives at once
            // still finds a running timer to stop.
            this.timeOutUtility.getUserDataTimeOutTimer.Start();
            // Cleared for this request so a stale cancel mark from an earlier timeout does not
            // make the handler drop the new reply.
            this.timeOutUtility.IsGetUserdataCancelFlag = false;
            this.userInfoManager.GetUserInfo();
        }

        /// <summary>
        /// 最初の投稿取得命令
        /// </summary>
        public void FirstContact()
        {
            // Shares the contribution timer with GetContributionData, so the two never run
            // together; a call while either is busy is ignored.
            if (this.timeOutUtility.getContributionTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getContributionTimeOutTimer.Start();
            this.timeOutUtility.IsGetContributionCancelFlag = false;

            // Forces the user feed: with the group ID cleared, later refreshes, polls and sends
            // all target the user's own feed until a group is set again.
            this.SNSGroupID = null;

            // User data is requested alongside the feed; GetUserData has its own guard, so
            // overlapping calls are harmless.
            GetUserData();
            this.contributionManager.GetUserfeed();
        }

        /// <summary>
        /// 投稿取得命令
        /// </summary>
        public void GetContributionData()
        {
            // Returns silently when a contribution load is already running;
            // client_PostContributionCompleted relies on this call, so a refresh after posting can
            // be skipped this way.
            if (this.timeOutUtility.getContributionTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getContributionTimeOutTimer.Start();
            this.timeOutUtility.IsGetContributionCancelFlag = false;

            // ユーザフィードの取得
            if (this.SNSGroupID == null)
            {
                // User data is only fetched while no user name is known, avoiding a repeat request
                // on every refresh.
                if (this.SNSUserName == null)
                {
                    GetUserData();
                }
                this.contributionManager.GetUserfeed();
                // Return keeps the group-feed request below from also being sent for a user-feed
                // refresh.
                return;
            }
            // グループフィードの取得
            if (this.SNSUserName == null)
            {
                GetUserData();
            }
            // The group feed is chosen whenever a group ID is set, and the reply arrives through
            // the same handler as the user feed.
            this.contributionManager.GetGroupFeed(this.SNSGroupID);
        }

        /// <summary>
        /// ファイル取得命令
        /// </summary>
        public void GetFilesData()
        {
            // Files exist only for groups in this model, but the busy guard is checked before the
            // group check so an overlapping call still returns early.
            if (this.timeOutUtility.getFileTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getFileTimeOutTimer.Start();
            this.timeOutUtility.IsGetFileCancelFlag = false;

            // グループファイルの取得
            if (this.SNSGroupID != null)
            {
                // Reply handling, including the empty-list case for BadMethodCallException, is in
                // client_GetFileDataCompleted.
                this.fileManager.GetGroupFile(this.SNSGroupID);
            }
            else
            {
                // グループIDが入っておらず、呼び出してしまった場合はタイマーを停止する
                this.timeOutUtility.getFileTimeOutTimer.Stop();
            }
        }

        /// <summary>
        /// 最も古い投稿の時刻を指定し、過去の投稿を取得
        /// </summary>
        /// <param name="oldestContributionTime">保持している最含切の投稿の時刻</param>
        public void GetPastContributionData(DateTime oldestContributionTime)
        {
            // Uses its own timer, so loading an older page can overlap a normal refresh but not
            // another older-page load.
            if (this.timeOutUtility.getPastContributionTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getPastContributionTimeOutTimer.Start();
            this.timeOutUtility.IsPastContributionCancelFlag = false;

            // ユーザフィードの取得
            if (this.SNSGroupID == null)
            {
                // Unlike GetContributionData, user data is requested whatever SNSUserName holds;
                // GetUserData's own guard still prevents duplicates.
                GetUserData();
                // The time of the oldest post held so far marks where the older page begins.
                this.pastContributionManager.GetPastUserfeed(oldestContributionTime);
                return;
            }
            // グループフィードの取得
            this.pastContributionManager.GetPastGroupFeed(this.SNSGroupID, oldestContributionTime);
        }

        /// <summary>
        /// 表示している過去のファイルの数を指定し、過去のファイルリストを取得
        /// </summary>
        /// <param name="currentViewedFilesCount">表示している過去のファイルの数</param>
        public void GetPastFilesData(int currentViewedFilesCount)
        {
            // Busy guard for paging older files, separate from the normal file load.
            if (this.timeOutUtility.getPastFileTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getPastFileTimeOutTimer.Start();
            this.timeOutUtility.IsPastFileCancelFlag = false;

            // グループファイルの取得
            if (this.SNSGroupID != null)
            {
                // The count of files already shown tells the manager how far into the list the
                // next page starts.
                this.pastFileManager.GetPastGroupFile(this.SNSGroupID, currentViewedFilesCount);
            }
            else
            {
                // グループIDが入っておらず、呼び出してしまった場合はタイマーを停止する
                this.timeOutUtility.getPastFileTimeOutTimer.Stop();
            }
        }

        /// <summary>
        /// idを指定して投稿を取得する
        /// </summary>
        /// <param name="contributionId">投稿ID</param>
        public void GetSpecifiedContributionData(string contributionId)
        {
            // If a specified-post fetch is already running this returns silently, which also
            // applies when it is called from the comment and like handlers.
            if (this.timeOutUtility.getSpecifiedContributionTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.getSpecifiedContributionTimeOutTimer.Start();
            this.timeOutUtility.IsSpecifiedContributionCancelFlag = false;

            // The reply replaces SpecifiedContributions through
            // client_GetSpecifiedContributionDataCompleted.
            this.specifiedContributionManager.GetSpecifiedContribution(contributionId);
        }

        /// <summary>
        /// 投稿を送信する
        /// </summary>
        /// <param name="message">message</param>
        public void SendContribution(string message, string picture)
        {
            // A second send during an outstanding one is dropped without feedback to the caller.
            if (this.timeOutUtility.sendContributionTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.sendContributionTimeOutTimer.Start();
            this.timeOutUtility.IsSendContributionCancelFlag = false;

            // ユーザフィードへの送信
            if (this.SNSGroupID == null)
            {
                // A null picture selects the overloads without a picture argument, so callers pass
                // null rather than an empty string to post text only.
                if (picture == null)
                {
                    this.sendContributionManager.SendUserfeed(message);
                }
                else
                {
                    this.sendContributionManager.SendUserfeed(message, picture);
                }
            }
            else
            {
                // グループフィードへの送信
                if (picture == null)
                {
                    // With a group set, the post goes to that group's feed, matching the feed that
                    // GetContributionData will reload after success.
                    this.sendContributionManager.SendGroupfeed(this.SNSGroupID, message);
                }
                else
                {
                    this.sendContributionManager.SendGroupfeed(this.SNSGroupID, message, picture);
                }
            }
        }
        
        /// <summary>
        /// 投稿にコメントを送信する
        /// </summary>
        /// <param name="contributtionID">投稿ID</param>
        /// <param name="message">コメント</param>
        public void SendComment(string contributtionID, string message)
        {
            // Only one comment can be in flight at a time.
            if (this.timeOutUtility.sendCommentTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.sendCommentTimeOutTimer.Start();
            this.timeOutUtility.IsSendCommentCancelFlag = false;

            // 更新時に発生するイベントに送るIDを格納
            this.LikedOrCommentedContributionID = contributtionID;

            // The post ID stored above is read back by client_PostCommentCompleted to reload that
            // post.
            this.sendCommentManager.SendComment(contributtionID, message);
        }

        /// <summary>
        /// 投稿に「いいね！」を送信する
        /// </summary>
        /// <param name="contributtionID">投稿ID</param>
        public void SendLike(string contributtionID)
        {
            // Liking and unliking have separate timers, so one of each can be in flight at once
            // even though they share one manager and one stored ID.
            if (this.timeOutUtility.sendLikeTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.sendLikeTimeOutTimer.Start();
            this.timeOutUtility.IsSendLikeCancelFlag = false;

            // 更新時に発生するイベントに送るIDを格納
            this.LikedOrCommentedContributionID = contributtionID;

            // Completion comes back through client_PostLikeCompleted.
            this.sendAndDeleteLikeManager.SendLike(contributtionID);
        }

        /// <summary>
        /// 投稿に対する「いいね！」を取り消す
        /// </summary>
        /// <param name="contributtionID">投稿ID</param>
        public void DeleteLike(string contributtionID)
        {
            if (this.timeOutUtility.deleteLikeTimeOutTimer.IsEnabled)
            {
                return;
            }
            this.timeOutUtility.deleteLikeTimeOutTimer.Start();
            this.timeOutUtility.IsDeleteLikeCancelFlag = false;

            // 更新時に発生するイベントに送るIDを格納
            this.LikedOrCommentedContributionID = contributtionID;

            // Completion comes back through client_DeleteLikeCompleted, which reloads the post
            // using the ID stored above.
            this.sendAndDeleteLikeManager.DeleteLike(contributtionID);
        }

        /// <summary>
        /// ユーザIDからユーザアイコンを取得するURLを作成する
        /// </summary>
        /// <param name="userId">投稿者ID</param>
        /// <returns>アイコンURI</returns>
        public string CreateUserIconPath(string userId)
        {
            // Plain concatenation with no encoding: user ID 42 yields the Graph picture path
            // ending in /42/picture, and a null ID leaves that segment empty.
            string path = "http://graph.facebook.com/" + userId + "/picture";
            return path;
        }

        /// <summary>
        /// ユーザフィード投稿IDからユーザフィード投稿ページへのパスを作る
        /// </summary>
        /// <param name="contributionId">投稿ID</param>
        /// <returns>パス</returns>
        public string CreateUserFeedPostPath(string contributionId)
        {
            try
            {
                // Post IDs take the form owner_post. For 123_456 the split gives "123" and "456"
                // and the result is the site root followed by 123/posts/456/.
                string[] splitId = contributionId.Split('_');
                return "https://www.facebook.com/" + splitId[0] + "/posts/" + splitId[1] + "/";
            }
            catch
            {
                // An ID with no underscore leaves splitId with one element, so splitId[1] throws
                // and the site root is returned instead; a null ID lands here the same way.
                return "https://www.facebook.com/";
            }
        }

        /// <summary>
        /// グループフィード投稿IDからグループフィード投稿ページへのパスを作る
        /// </summary>
        /// <param name="contributionId">投稿ID</param>
        /// <returns>パス</returns>
        public string CreateGroupFeedPostPath(string contributionId)
        {
            try
            {
                string[] splitId = contributionId.Split('_');
                // Same split as the user-feed path: group_post such as 10_20 becomes
                // groups/10/permalink/20/ under the site root.
                return "https://www.facebook.com/groups/" + splitId[0] + "/permalink/" + splitId[1] + "/";
            }
            catch
            {
                // Reached for an ID without an underscore or a null ID, giving the site root.
                return "https://www.facebook.com/";
            }
        }

        /// <summary>
        /// グループのファイルIDからグループのファイルページへのパスを作る
        /// </summary>
        /// <param name="contributionId">投稿ID</param>
        /// <returns>パス</returns>
        public string CreateGroupFilePath(string contributionId)
        {
            try
            {
                // Takes the group from SNSGroupID rather than from the ID, so the result is only
                // meaningful while a group is selected; string concatenation turns a null part
                // into an empty segment.
                return "https://www.facebook.com/groups/" + this.SNSGroupID + "/" + contributionId + "/";
            }
            catch
            {
                return "https://www.facebook.com/";
            }
        }

        /// <summary>
        /// FacebookのAPIから返ってきた投稿時刻を、.NETのDateTime型に変換する
        /// </summary>
        /// <param name="createdTime">投稿時刻</param>
        /// <returns>.NETのDateTime型</returns>
        public DateTime ConvertFromFacebookTime(string createdTime)
        {
            try
            {
                // Expects the form date T time with an offset, for example
                // yyyy-MM-ddTHH:mm:ss+0000: splitting on 'T' separates the date part from the time
                // part.
                string[] dateAndTime = createdTime.Split('T');

                // The date part splits on '-' into year, month and day strings, parsed below in
                // that order.
                string[] date = dateAndTime[0].Split('-');

                // Splitting on '+' drops the offset; the offset value itself is never used, and
                // the time is treated as UTC below.
                string[] time = dateAndTime[1].Split('+');
                // Hours, minutes and seconds come from the colon split. A time part that does not
                // split into three numeric pieces makes int.Parse or the indexing throw, which the
                // catch handles.
                string[] time2 = time[0].Split(':');
                // The DateTime is built with Kind Unspecified, which ConvertTimeFromUtc accepts
                // and treats as UTC.
                DateTime koushinTime = new DateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2]), int.Parse(time2[0]), int.Parse(time2[1]), int.Parse(time2[2]));

                TimeZoneInfo localTime = TimeZoneInfo.Local;
                // With a local zone of UTC+9, a time of 03:00 in the string becomes 12:00 on the
                // same day.
                return TimeZoneInfo.ConvertTimeFromUtc(koushinTime, localTime);
            }
            catch (Exception error)
            {
                logger.Error(string.Format("[ダッシュボード]：投稿時刻解析エラー：{0}", error.Message));
                // Any split or parse failure logs and returns DateTime.MinValue, so callers get a
                // value rather than an exception.
                return new DateTime();
            }
        }

        /// <summary>
        /// Every error dialog shown by the handlers ends the same way: once the user presses the
        /// button, ConnectionFailed is raised if anyone has subscribed.
        /// </summary>
        private void OpenErrorDialog(string errorMessage, string messageKey)
        {
            // The callback runs only after the user dismisses the dialog, so ConnectionFailed is
            // delayed until then rather than raised with the error.
            MDCommonDialog.OpenDialog(errorMessage, MDCommonDialog.DialogButtonType.Yes, (result) =>
            {
                logger.Info(string.Format("OP:OKボタン押下 [{0}]", messageKey));
                if (null != this.ConnectionFailed)
                {
                    this.ConnectionFailed(this, EventArgs.Empty);
                }
            });
        }

        /// <summary>
        /// Forwards to the serializer configured in the constructor.
        /// </summary>
        public bool IsSerializeError()
        {
            return serializer.IsSerializeError();
        }

        /// <summary>
        /// タイマー更新イベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_tick(object sender, EventArgs e)
        {
            // ユーザフィードの取得
            if (this.SNSGroupID == null)
            {
                // The tick has no busy guard or pseudo-timeout, so a slow poll reply can overlap
                // the next tick; its errors are only logged by
                // client_GetNewestContributionDataCompleted.
                this.newestContributionManager.GetUserfeed();
            }
            else
            {
                // グループフィードの取得
                this.newestContributionManager.GetGroupFeed(this.SNSGroupID);
            }
        }

        #region Facebook APIのコールバックイベント

        /// <summary>
        /// フィードデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetContributionDataCompleted(object sender, FacebookApiEventArgs e)
        {
            // Everything below sits in the try so a malformed reply, such as one without a "data"
            // array, ends in the generic load-error dialog rather than an unhandled exception.
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getContributionTimeOutTimer.Stop();

                // When the flag is set, the reply belongs to a request already given up on; the
                // flag is cleared for the next request and the data is dropped.
                if (this.timeOutUtility.IsGetContributionCancelFlag)
                {
                    this.timeOutUtility.IsGetContributionCancelFlag = false;
                    return;
                }

                // API or transport errors show the feed-info dialog; no data is changed and the
                // polling timer is not restarted.
                if (e.Error != null)
                {
                    logger.Error(string.Format("[ダッシュボード]：フィード取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_NEWSFEED_INFO, "DB_ERROR_GET_NEWSFEED_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    // A reply that is not a dictionary is ignored without notice. The "data" entry
                    // must be present and hold an array of objects, or the lookup or cast throws
                    // into the catch below.
                    if (result != null)
                    {
                        // ダッシュボード関連のデータはデシリアライズエラーでpagingが返されないと認識しています。(2012/03/06の段階)
                        JsonArray resultList = (JsonArray)result["data"];
                        List<JsonObject> newsfeedList = new List<JsonObject>();
                        // The JSON array is copied into a new list so that the Contributions
                        // setter sees a new reference and raises its notification.
                        foreach (JsonObject item in resultList)
                        {
                            newsfeedList.Add(item);
                        }

                        // 変更された通知を飛ばす。
                        this.Contributions = newsfeedList;
                    }
                }
            }
            catch (Exception error)
            {
                // This catch covers parse problems and any exception thrown by Contributions
                // listeners, since the setter runs inside the try.
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// ファイルデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetFileDataCompleted(object sender, FacebookApiEventArgs e)
        {
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getFileTimeOutTimer.Stop();

                // Same cancel handling as the feed load: a reply to a request already given up on
                // is discarded.
                if (this.timeOutUtility.IsGetFileCancelFlag)
                {
                    this.timeOutUtility.IsGetFileCancelFlag = false;
                    return;
                }

                // ファイルが１つもないとき、FacebookのAPI上であまりない形式とのことなのでここに分岐しています。
                // グループ関係で使用できないAPIを呼ぶとこのようなエラーとなるようです。
                if (e.Error != null)
                {
                    var api_ex = e.Error as FacebookApiException;
                    // This API error type is treated as "no files": it is logged as a warning and
                    // the file list is cleared without a dialog. Any other error goes on to the
                    // dialog.
                    if (api_ex != null && api_ex.ErrorType == "BadMethodCallException")
                    {
                        logger.Warn(string.Format("[ダッシュボード]：ファイル情報取得失敗：{0}", e.Error.Message));
                        this.Files = new List<JsonObject>();
                        return;
                    }

                    logger.Error(string.Format("[ダッシュボード]：ファイル取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_FILE_INFO, "DB_ERROR_GET_FILE_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    if (result != null)
                    {
                        // ダッシュボード関連のデータはデシリアライズエラーでpagingが返されないと認識しています。(2012/03/06の段階)
                        JsonArray resultList = (JsonArray)result["data"];
                        List<JsonObject> fileList = new List<JsonObject>();
                        // Copying into a fresh list makes the Files setter raise its notification.
                        foreach (JsonObject item in resultList)
                        {
                            fileList.Add(item);
                        }

                        // 変更された通知を飛ばす。
                        this.Files = fileList;
                        logger.Info("[ダッシュボード]：ファイル更新完了");
                    }
                }
            }
            catch (Exception error)
            {
                // The message key used here is the news-feed load error, shared with the other
                // handlers, not a file-specific one.
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// 新着フィードデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetNewestContributionDataCompleted(object sender, FacebookApiEventArgs e)
        {
            // エラーの場合は処理を終了
            if (e.Error != null)
            {
                // Background polling has no timeout timer or cancel flag; failures are logged
                // only, so a brief outage does not interrupt the user.
                logger.Error(string.Format("[ダッシュボード]：新着フィード取得失敗：{0}", e.Error.Message));
            }
            else
            {
                // The try is only around the success path, because the error branch above does
                // nothing that can throw.
                try
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    // Same "data" array requirement as the main feed load; problems fall to the
                    // catch below, which logs without a dialog.
                    if (result != null)
                    {
                        // ダッシュボード関連のデータはデシリアライズエラーでpagingが返されないと認識しています。(2012/03/06の段階)
                        JsonArray resultList = (JsonArray)result["data"];
                        List<JsonObject> newsfeedList = new List<JsonObject>();
                        foreach (JsonObject item in resultList)
                        {
                            newsfeedList.Add(item);
                        }

                        // 変更された通知を飛ばす。
                        this.NewestContributions = newsfeedList;
                        logger.Debug("[ダッシュボード]：新着フィード取得完了");

                    }
                }
                catch (Exception error)
                {
                    // 新着チェックは無視されても問題ないメソッドなので、エラーメッセージは表示しない。
                    logger.Error(string.Format("[ダッシュボード]：新着のチェック中に予期せぬエラーが発生しました：{0}", error.Message), error);
                }
            }
        }

        /// <summary>
        /// 過去のフィードデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetPastContributionDataCompleted(object sender, FacebookApiEventArgs e)
        {
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getPastContributionTimeOutTimer.Stop();

                // A reply for an older page whose request was cancelled is discarded, and the flag
                // is reset for the next page.
                if (this.timeOutUtility.IsPastContributionCancelFlag)
                {
                    this.timeOutUtility.IsPastContributionCancelFlag = false;
                    return;
                }

                // On error the older page is left as it was and the feed-info dialog is shown.
                if (e.Error != null)
                {
                    logger.Error(string.Format("[ダッシュボード]：過去フィード取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_NEWSFEED_INFO, "DB_ERROR_GET_NEWSFEED_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    if (result != null)
                    {
                        // ダッシュボード関連のデータはデシリアライズエラーでpagingが返されないと認識しています。(2012/03/06の段階)
                        JsonArray resultList = (JsonArray)result["data"];
                        // Each successful page becomes a new list, replacing the previous page in
                        // PastContributions.
                        List<JsonObject> newsfeedList = new List<JsonObject>();
                        foreach (JsonObject item in resultList)
                        {
                            newsfeedList.Add(item);
                        }

                        // 変更された通知を飛ばす。
                        this.PastContributions = newsfeedList;
                        logger.Info("[ダッシュボード]：過去フィード更新完了");
                    }
                }
            }
            catch (Exception error)
            {
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// 過去のファイルリストデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetPastFileDataCompleted(object sender, FacebookApiEventArgs e)
        {
            // Mirrors client_GetFileDataCompleted for the paged file list, with its own timer and
            // cancel flag.
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getPastFileTimeOutTimer.Stop();

                if (this.timeOutUtility.IsPastFileCancelFlag)
                {
                    this.timeOutUtility.IsPastFileCancelFlag = false;
                    return;
                }

                // ファイルが１つもないとき、FacebookのAPI上であまりない形式とのことなのでここに分岐しています。
                // グループ関係で使用できないAPIを呼ぶとこのようなエラーとなるようです。
                if (e.Error != null)
                {
                    var api_ex = e.Error as FacebookApiException;
                    // The same error type means no further files here: PastFiles becomes an empty
                    // list and no dialog is shown.
                    if (api_ex != null && api_ex.ErrorType == "BadMethodCallException")
                    {
                        logger.Warn(string.Format("[ダッシュボード]：過去ファイル情報取得失敗：{0}", e.Error.Message));
                        this.PastFiles = new List<JsonObject>();
                        return;
                    }

                    logger.Error(string.Format("[ダッシュボード]：過去ファイル取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_FILE_INFO, "DB_ERROR_GET_FILE_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    if (result != null)
                    {
                        // ダッシュボード関連のデータはデシリアライズエラーでpagingが返されないと認識しています。(2012/03/06の段階)
                        JsonArray resultList = (JsonArray)result["data"];
                        // A fresh list per page, so listeners are notified even when the page has
                        // the same items as before.
                        List<JsonObject> fileList = new List<JsonObject>();
                        foreach (JsonObject item in resultList)
                        {
                            fileList.Add(item);
                        }

                        // 変更された通知を飛ばす。
                        this.PastFiles = fileList;
                        logger.Info("[ダッシュボード]：過去ファイル更新完了");
                    }
                }
            }
            catch (Exception error)
            {
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// 指定投稿取得データ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetSpecifiedContributionDataCompleted(object sender, FacebookApiEventArgs e)
        {
            // Handles the single-post reload started by the comment and like handlers.
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getSpecifiedContributionTimeOutTimer.Stop();

                // A cancelled request's reply is ignored, so the post view keeps its earlier
                // contents.
                if (this.timeOutUtility.IsSpecifiedContributionCancelFlag)
                {
                    this.timeOutUtility.IsSpecifiedContributionCancelFlag = false;
                    return;
                }

                if (e.Error != null)
                {
                    logger.Error(string.Format("[ダッシュボード]：更新フィード取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_NEWSFEED_INFO, "DB_ERROR_GET_NEWSFEED_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    // The whole reply is the post. If it is a dictionary but not a JsonObject, the
                    // as cast gives null and SpecifiedContributions is set to null.
                    if (result != null)
                    {
                        // FacebookのAPIからの戻り値から必要なデータを取り出して、クラスのインスタンスに代入していく
                        JsonObject specifiedContribution = result as JsonObject;

                        // 変更された通知を飛ばす。
                        this.SpecifiedContributions = specifiedContribution;
                        logger.Info("[ダッシュボード]：更新フィード更新完了");
                    }
                }
            }
            catch (Exception error)
            {
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// ユーザデータ取得完了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetUserDataCompleted(object sender, FacebookApiEventArgs e)
        {
            // Completion for GetUserData; the flag and timer are the user-data pair, separate from
            // the feed pair.
            try
            {
                // 擬似タイムアウト処理を解除
                this.timeOutUtility.getUserDataTimeOutTimer.Stop();

                // A reply that arrives after the user-data request was marked cancelled is
                // dropped, and the mark is cleared.
                if (this.timeOutUtility.IsGetUserdataCancelFlag)
                {
                    this.timeOutUtility.IsGetUserdataCancelFlag = false;
                    return;
                }

                if (e.Error != null)
                {
                    logger.Error(string.Format("[ダッシュボード]：ユーザデータ取得失敗 : {0}", e.Error.Message));
                    this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_GET_NEWSFEED_INFO, "DB_ERROR_GET_NEWSFEED_INFO");
                }
                else
                {
                    // FacebookのAPIから帰ってきたエラーからのコールバックではない場合、データ変更を実施
                    var result = e.GetResultData() as IDictionary<string, object>;
                    // Stored as-is when it is a JsonObject; otherwise UserInfo becomes null
                    // through the as cast, which still raises a change notification when the old
                    // value was not null.
                    if (result != null)
                    {
                        // FacebookのAPIからの戻り値から必要なデータを取り出して、クラスのインスタンスに代入していく
                        JsonObject userData = result as JsonObject;

                        // 変更された通知を飛ばす。
                        this.UserInfo = userData;
                        logger.Info("[ダッシュボード]：ユーザデータ更新完了");
                    }
                }
            }
            catch (Exception error)
            {
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED + error.Message, error);
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_LOAD_NEWS_FEED, "DB_ERROR_LOAD_NEWS_FEED");
            }
        }

        /// <summary>
        /// 投稿送信終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_PostContributionCompleted(object sender, FacebookApiEventArgs e)
        {
            // 擬似タイムアウト処理を解除
            this.timeOutUtility.sendContributionTimeOutTimer.Stop();

            // This handler has no try block, so an exception from the refresh or from a
            // SendContributionSuccessed subscriber leaves this method.
            if (this.timeOutUtility.IsSendContributionCancelFlag)
            {
                this.timeOutUtility.IsSendContributionCancelFlag = false;
                return;
            }

            // On failure nothing is refreshed and SendContributionSuccessed is not raised, so the
            // panel learns of the failure only through the dialog and then ConnectionFailed.
            if (e.Error != null)
            {
                logger.Error(string.Format("[ダッシュボード]：投稿送信エラー : {0}", e.Error.Message));
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_SEND_CONTRIBUTION, "DB_ERROR_SEND_CONTRIBUTION");
            }
            else
            {
                // On success the feed reload is requested first. It is skipped silently if a
                // contribution load is already running, yet the success event below is raised
                // either way.
                logger.Info("[ダッシュボード]：投稿送信正常終了");

                // フィード情報の取得
                this.GetContributionData();

                // 投稿送信成功イベントを発生
                this.SendContributionSuccessed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// コメント送信終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_PostCommentCompleted(object sender, FacebookApiEventArgs e)
        {
            // 擬似タイムアウト処理を解除
            this.timeOutUtility.sendCommentTimeOutTimer.Stop();

            // The same cancel check as the other handlers: a cancelled comment produces neither a
            // reload nor the success event.
            if (this.timeOutUtility.IsSendCommentCancelFlag)
            {
                this.timeOutUtility.IsSendCommentCancelFlag = false;
                return;
            }

            // On error the stored post ID is left in place; the next comment or like overwrites
            // it.
            if (e.Error != null)
            {
                logger.Error(string.Format("[ダッシュボード]：コメント送信エラー : {0}", e.Error.Message));
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_SEND_COMMENT, "DB_ERROR_SEND_COMMENT");
            }
            else
            {
                // The ID is copied before it is cleared so it can be passed as the event sender
                // below, since the field is set to null afterwards.
                logger.Info("[ダッシュボード]：コメント送信正常終了");

                // 投稿送信成功イベントに更新された情報があるフィードのIDを一時的に待避
                var id = this.LikedOrCommentedContributionID;

                // 送信された投稿を取得するイベントを発行
                this.GetSpecifiedContributionData(this.LikedOrCommentedContributionID);

                // 1つ前のイベントハンドラで使用したIDを削除
                this.LikedOrCommentedContributionID = null;

                // 更新されたフィードを取得するイベントが発行されてから、コメント送信成功イベントを発行
                this.SendCommentSuccessed(id, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 「いいね！」送信終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_PostLikeCompleted(object sender, FacebookApiEventArgs e)
        {
            // 擬似タイムアウト処理を解除
            this.timeOutUtility.sendLikeTimeOutTimer.Stop();

            // Cancelled like replies are dropped, and the stored ID is left as it was.
            if (this.timeOutUtility.IsSendLikeCancelFlag)
            {
                this.timeOutUtility.IsSendLikeCancelFlag = false;
                return;
            }

            // A failed like shows the like-specific dialog and does not reload the post.
            if (e.Error != null)
            {
                logger.Error(string.Format("[ダッシュボード]：いいね送信エラー : {0}", e.Error.Message));
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_SEND_LIKE, "DB_ERROR_SEND_LIKE");
            }
            else
            {
                // On success the post is reloaded so its like count and state are refreshed; if a
                // specified-post fetch is already running, this reload is skipped.
                logger.Info("[ダッシュボード]：「いいね！」送信正常終了");

                // 送信された投稿を取得するイベントを発行
                this.GetSpecifiedContributionData(this.LikedOrCommentedContributionID);

                // 1つ前のイベントハンドラで使用したIDを削除
                this.LikedOrCommentedContributionID = null;
            }
        }

        /// <summary>
        /// 「いいね！」解除終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_DeleteLikeCompleted(object sender, FacebookApiEventArgs e)
        {
            // 擬似タイムアウト処理を解除
            this.timeOutUtility.deleteLikeTimeOutTimer.Stop();

            // Same cancel handling as for liking, using the delete-like flag.
            if (this.timeOutUtility.IsDeleteLikeCancelFlag)
            {
                this.timeOutUtility.IsDeleteLikeCancelFlag = false;
                return;
            }

            // A failed unlike shows its own dialog and leaves the stored ID in place.
            if (e.Error != null)
            {
                logger.Error(string.Format("[ダッシュボード]：いいね取消失敗 : {0}", e.Error.Message));
                this.OpenErrorDialog(DashboardMessageResources.DB_ERROR_DELETE_LIKE, "DB_ERROR_DELETE_LIKE");
            }
            else
            {
                // Mirrors the like handler: reload the post by its stored ID, then clear the ID;
                // no success event is raised for likes or unlikes.
                logger.Info("[ダッシュボード]：「いいね！」取消正常終了");

                // 送信された投稿を取得するイベントを発行
                this.GetSpecifiedContributionData(this.LikedOrCommentedContributionID);

                // 1つ前のイベントハンドラで使用したIDを削除
                this.LikedOrCommentedContributionID = null;
            }
        }

        #endregion
    }
}
