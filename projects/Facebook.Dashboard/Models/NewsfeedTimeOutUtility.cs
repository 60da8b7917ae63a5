/*
 * Holds ten independent 30-second DispatcherTimers, one for each dashboard request kind, and pairs
 * each timer with a public cancel flag. Code that sends a request starts the matching public timer
 * and checks the matching flag when the reply arrives. When a timer ticks first, its handler sets
 * the flag to true, stops the timer, logs the timeout and opens a warning dialog whose OK button
 * raises the shared TimeOuted event. Nothing here starts a timer or resets a flag to false, so
 * both belong to whoever holds the instance. Because TimeOuted carries no data, a subscriber can
 * tell which request timed out only from the flags.
 */
using System;
using System.Windows.Threading;
using System.Reflection;
using log4net;
using Facebook.Resource;

namespace Facebook.Models
{
    /// <summary>
    /// 各通信処理のタイムアウト用クラス
    /// </summary>
    public class NewsfeedTimeOutUtility : Livet.NotificationObject
    {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>コールバック処理がタイムアウトした場合に動作するメソッドを格納するイベント定義</summary>
        public event EventHandler TimeOuted;

        /// <summary>タイムアウト秒数</summary> 
        private const int timeOutSecond = 30;
        /// <summary>ユーザデータ取得：アップデートステータスのタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getUserDataTimeOutTimer;
        /// <summary>フィード取得：投稿のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getContributionTimeOutTimer;
        /// <summary>ファイル取得：アルバムのタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getFileTimeOutTimer;
        /// <summary>過去フィード取得：次の投稿のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getPastContributionTimeOutTimer;
        /// <summary>過去ファイル取得：次のファイルのタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getPastFileTimeOutTimer;
        /// <summary>更新フィード取得：指定の投稿ID（ユーザID）と下り順序でのタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer getSpecifiedContributionTimeOutTimer;
        /// <summary>投稿送信のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer sendContributionTimeOutTimer;
        /// <summary>コメント送信のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer sendCommentTimeOutTimer;
        /// <summary>いいね送信のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer sendLikeTimeOutTimer;
        /// <summary>いいね削除のタイムアウトを管理するためのタイマー</summary>
        public DispatcherTimer deleteLikeTimeOutTimer;

        /// <summary>ユーザデータ取得の取消判定用</summary>
        public bool IsGetUserdataCancelFlag;
        /// <summary>フィード取得の取消判定用</summary>
        public bool IsGetContributionCancelFlag;
        /// <summary>ファイル取得の取消判定用</summary>
        public bool IsGetFileCancelFlag;
        /// <summary>過去フィード取得の取消判定用</summary>
        public bool IsPastContributionCancelFlag;
        /// <summary>過去ファイル取得の取消判定用</summary>
        public bool IsPastFileCancelFlag;
        /// <summary>更新フィード取得の取消判定用</summary>
        public bool IsSpecifiedContributionCancelFlag;
        /// <summary>投稿送信の取消判定用</summary>
        public bool IsSendContributionCancelFlag;
        /// <summary>コメント送信の取消判定用</summary>
        public bool IsSendCommentCancelFlag;
        /// <summary>いいね押下の取消判定用</summary>
        public bool IsSendLikeCancelFlag;
        /// <summary>いいね削除の取消判定用</summary>
        public bool IsDeleteLikeCancelFlag;

        /// <summary>セットアップスクリプト</summary> 
        public NewsfeedTimeOutUtility()
        {
            // A DispatcherTimer created this way runs on the constructing thread's dispatcher, so
            // its Tick handlers and the dialogs they open run on that thread.
            getUserDataTimeOutTimer = new DispatcherTimer();
            getUserDataTimeOutTimer.Tick += new EventHandler(getUserDataTimeOutTimer_Tick);
            // timeOutSecond * 1000 = 30 * 1000 = 30000 ms, so the timer ticks 30 seconds after
            // Start unless it is stopped first.
            getUserDataTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            // Each timer gets its own Tick handler so that the handler knows which flag to set and
            // which message to show. Every timer shares the same 30-second interval.
            getContributionTimeOutTimer = new DispatcherTimer();
            getContributionTimeOutTimer.Tick += new EventHandler(getContributionTimeOutTimer_Tick);
            getContributionTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            getFileTimeOutTimer = new DispatcherTimer();
            getFileTimeOutTimer.Tick += new EventHandler(getFileTimeOutTimer_Tick);
            getFileTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            getPastContributionTimeOutTimer = new DispatcherTimer();
            getPastContributionTimeOutTimer.Tick += new EventHandler(getPastContributionTimeOutTimer_Tick);
            getPastContributionTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            getPastFileTimeOutTimer = new DispatcherTimer();
            getPastFileTimeOutTimer.Tick += new EventHandler(getPastFileTimeOutTimer_Tick);
            getPastFileTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            // This is the timer for the updated-feed request. Its handler shares the feed timeout
            // message with the two feed timers above.
            getSpecifiedContributionTimeOutTimer = new DispatcherTimer();
            getSpecifiedContributionTimeOutTimer.Tick += new EventHandler(getSpecifiedContributionTimeOutTimer_Tick);
            getSpecifiedContributionTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            // The four send-side timers below follow the same pattern, each with its own warning
            // resource.
            sendContributionTimeOutTimer = new DispatcherTimer();
            sendContributionTimeOutTimer.Tick += new EventHandler(sendContributionTimeOutTimer_Tick);
            sendContributionTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            sendCommentTimeOutTimer = new DispatcherTimer();
            sendCommentTimeOutTimer.Tick += new EventHandler(sendCommentTimeOutTimer_Tick);
            sendCommentTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            sendLikeTimeOutTimer = new DispatcherTimer();
            sendLikeTimeOutTimer.Tick += new EventHandler(sendLikeTimeOutTimer_Tick);
            sendLikeTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

            deleteLikeTimeOutTimer = new DispatcherTimer();
            deleteLikeTimeOutTimer.Tick += new EventHandler(deleteLikeTimeOutTimer_Tick);
            deleteLikeTimeOutTimer.Interval = TimeSpan.FromMilliseconds(timeOutSecond * 1000);

        }

        /// <summary>ユーザデータ取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getUserDataTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // The flag is set before the dialog opens, so any later check of the user-data reply
            // already sees it as cancelled.
            this.IsGetUserdataCancelFlag = true;
            // A DispatcherTimer keeps ticking until it is stopped, so stopping it here limits each
            // Start to one timeout dialog.
            getUserDataTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:ユーザデータ取得通信タイムアウト");

            // TimeOuted is raised only from the OK callback, not at the tick itself, so
            // subscribers react after the user closes the dialog. The null check skips the event
            // when nobody has subscribed.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_USER_INFO_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    // This is the same static logger as above, written with its qualified name.
                    // The entry records the OK press and which message was shown.
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_USER_INFO_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        // The sender is this utility, not the timer, and EventArgs.Empty says
                        // nothing about which request failed.
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
            
            );
        }

        /// <summary>フィード取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getContributionTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This marks the feed reply as cancelled. Stopping the timer on the next line means a
            // second 30 seconds will not open another dialog.
            this.IsGetContributionCancelFlag = true;
            getContributionTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:フィード取得通信タイムアウト");

            // DB_WARNING_GET_FEED_TIMEOUT is also used by the past-feed and updated-feed handlers,
            // so the user sees the same text for all three.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_FEED_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok, 
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_FEED_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );

            
        }

        /// <summary>ファイル取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getFileTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This flag is for the file (album) request. Its handler has the same shape as the two
            // handlers above.
            this.IsGetFileCancelFlag = true;
            getFileTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:ファイル取得通信タイムアウト");

            // DB_WARNING_GET_FILE_TIMEOUT is shared with the past-file timeout below.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_FILE_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_FILE_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>過去フィード取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getPastContributionTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // The past-feed flag is separate from IsGetContributionCancelFlag, so a past-feed
            // timeout leaves a normal feed request in flight unaffected.
            this.IsPastContributionCancelFlag = true;
            getPastContributionTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:過去フィード通信タイムアウト");

            // The user sees the same message as for a feed-fetch timeout, and only the log line
            // above tells the two apart.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_FEED_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok, 
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_FEED_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
            
        }

        /// <summary>過去ファイル取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getPastFileTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // The past-file flag is independent of IsGetFileCancelFlag. Each pair of timer and
            // flag covers exactly one request kind.
            this.IsPastFileCancelFlag = true;
            getPastFileTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:過去ファイル取得通信タイムアウト");

            // This reuses the file-fetch warning, so only the log distinguishes a past-file
            // timeout.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_FILE_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok, 
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_FILE_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>更新フィード取得のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void getSpecifiedContributionTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This flag is for the updated-feed request. It is the third handler that ends in the
            // feed timeout message.
            this.IsSpecifiedContributionCancelFlag = true;
            getSpecifiedContributionTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:更新フィード通信タイムアウト");

            // This is the same resource as for feed and past-feed timeouts. TimeOuted is again
            // raised only after OK.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_FEED_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok, 
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_GET_FEED_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>投稿送信のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void sendContributionTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This is the first of the send-side handlers, and it marks the post request as
            // cancelled.
            this.IsSendContributionCancelFlag = true;
            sendContributionTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:投稿送信通信タイムアウト");

            // Each send-side handler has its own resource. This one is
            // DB_WARNING_SEND_CONTRIBUTION_TIMEOUT.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_SEND_CONTRIBUTION_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_SEND_CONTRIBUTION_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>コメント送信のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void sendCommentTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // Sets the comment-send cancel flag and then stops that timer, in the same order as
            // every other handler.
            this.IsSendCommentCancelFlag = true;
            sendCommentTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:コメント送信通信タイムアウト");

            // The comment-send timeout shows DB_WARNING_SEND_COMMENT_TIMEOUT.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_SEND_COMMENT_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_SEND_COMMENT_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>いいね押下のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void sendLikeTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This flag is for the like request. It is separate from IsDeleteLikeCancelFlag, so a
            // like and an unlike time out independently.
            this.IsSendLikeCancelFlag = true;
            sendLikeTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:いいね送信通信タイムアウト");

            // The like-send timeout shows DB_WARNING_SEND_LIKE_TIMEOUT and then raises the shared
            // TimeOuted after OK.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_SEND_LIKE_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_SEND_LIKE_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }

        /// <summary>いいね削除のタイムアウトを処理するメソッド</summary> 
        /// <param name="sender">イベントのソース</param> 
        /// <param name="e">イベント データを格納している EventArgs</param> 
        private void deleteLikeTimeOutTimer_Tick(object sender, EventArgs e)
        {
            // This handles a timeout of the like-removal request and follows the same flag, stop,
            // log and dialog sequence.
            this.IsDeleteLikeCancelFlag = true;
            deleteLikeTimeOutTimer.Stop();
            logger.Error("[ダッシュボード]:いいね取消通信タイムアウト");

            // The like-removal timeout shows DB_WARNING_DELETE_LIKE_TIMEOUT, and its OK press
            // raises TimeOuted like the other nine.
            Common.Library.MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_DELETE_LIKE_TIMEOUT,
                Common.Library.MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    Models.NewsfeedTimeOutUtility.logger.Info("OP:OKボタン押下 [DB_WARNING_DELETE_LIKE_TIMEOUT]");
                    if (TimeOuted != null)
                    {
                        TimeOuted(this, EventArgs.Empty);
                    }
                }
                );
        }



    }
}
