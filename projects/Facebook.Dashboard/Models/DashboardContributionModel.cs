/*
 * Fetches three figures about one post from Facebook (the like total, whether a like exists, and
 * the comment total) and exposes them as change-notifying properties. Each figure has its own
 * request client and timeout timer, wired together in the constructor. A public Get method starts
 * the timer and sends the request. The client's GetCompleted event then runs the matching handler,
 * which stops the timer, checks the cancel flag and the error, and parses the JSON reply into the
 * property. While a timer is running a repeat call is ignored, and timeouts, error replies and
 * parse failures are logged and reported through a one-button dialog.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Facebook;
using Facebook.Resource;
using Common.Library;

namespace Facebook.Models
{
    /// <summary>
    /// Deriving from Livet's NotificationObject supplies RaisePropertyChanged, which the three
    /// result properties use to notify their bindings.
    /// </summary>
    public class DashboardContributionModel : Livet.NotificationObject
    {
        /// <summary>
        /// Each request kind gets its own manager and client, so a client's GetCompleted event
        /// reaches only the handler for that kind of reply; with one shared client every subscribed
        /// handler would run for every reply.
        /// </summary>
        FacebookCommonModel likesSummaryManager; //いいね！サマリ取得処理管理変数
        FacebookCommonModel likesExistenceManager; //いいね！存在確認処理管理変数
        FacebookCommonModel commentsSummaryManager; //コメントサマリ取得処理管理変数

        /// <summary>
        /// Each timer pairs with the manager of the same kind. Besides signalling a timeout, its
        /// IsEnabled state marks a request as outstanding for the Get methods.
        /// </summary>
        TimeOutUtility likesSummaryTimeOutUtility;//いいね！サマリ通信タイムアウト用変数
        TimeOutUtility likesExistenceTimeOutUtility;//いいね！存在確認タイムアウト用変数
        TimeOutUtility commentsSummaryTimeOutUtility;//コメントサマリ通信タイムアウト用変数
        //ログ用変数
        private static readonly log4net.ILog logger
                              = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        ///  投稿へ付いたコメント数の取得
        /// </summary>
        public int CommentsTotalCount
        {
            get { return commentsTotalCount; }
            // The setter raises the notification on every assignment, even when the value is
            // unchanged, so each processed reply refreshes bound views.
            set
            {
                commentsTotalCount = value;
                RaisePropertyChanged(() => CommentsTotalCount);
            }
        }
        private int commentsTotalCount;

        /// <summary>
        ///  投稿へ付いたいいね！数の取得
        /// </summary>
        public int LikesTotalCount
        {
            get { return likesTotalCount; }
            // Written only by the likes-summary handler; it keeps its previous value when a reply
            // is cancelled, carries an error or is not a dictionary.
            set
            {
                likesTotalCount = value;
                RaisePropertyChanged(() => LikesTotalCount);
            }
        }
        private int likesTotalCount;

        /// <summary>
        ///  いいね！押下有無の取得
        /// </summary>
        public bool IsThereLike
        {
            get { return isThereLike; }
            // Set only by the existence handler: true when the reply's data array has at least one
            // entry, false otherwise.
            set
            {
                isThereLike = value;
                RaisePropertyChanged(() => IsThereLike);
            }
        }
        private bool isThereLike;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardContributionModel()
        {
            //サマリ取得処理の初期化
            likesSummaryManager = new FacebookCommonModel();
            // Subscribing once here means every reply from this client lands in the one handler;
            // the Get methods never subscribe themselves.
            likesSummaryManager.client.GetCompleted += client_GetLikesSummaryCompleted;
            likesSummaryTimeOutUtility = new TimeOutUtility();
            // The timeout event is hooked now so a stalled request is still reported even though
            // its completion handler never runs.
            likesSummaryTimeOutUtility.TimeOuted += likesSummary_TimeOuted;

            //存在確認処理の初期化
            likesExistenceManager = new FacebookCommonModel();
            likesExistenceManager.client.GetCompleted += client_GetLikesExistenceCompleted;
            likesExistenceTimeOutUtility = new TimeOutUtility();
            likesExistenceTimeOutUtility.TimeOuted += likesExistence_TimeOuted;

            //コメントサマリ取得処理の初期化
            commentsSummaryManager = new FacebookCommonModel();
            commentsSummaryManager.client.GetCompleted += client_GetCommentsSummaryCompleted;
            commentsSummaryTimeOutUtility = new TimeOutUtility();
            commentsSummaryTimeOutUtility.TimeOuted += commentsSummary_TimeOuted;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~DashboardContributionModel()
        {
            //サマリ取得処理の破棄
            likesSummaryManager.client.GetCompleted -= client_GetLikesSummaryCompleted;
            // Each removal undoes one subscription made in the constructor, pair for pair.
            likesSummaryTimeOutUtility.TimeOuted -= likesSummary_TimeOuted;

            //存在確認処理の破棄
            likesExistenceManager.client.GetCompleted -= client_GetLikesExistenceCompleted;
            likesExistenceTimeOutUtility.TimeOuted -= likesExistence_TimeOuted;

            //コメントサマリ取得処理の破棄
            commentsSummaryManager.client.GetCompleted -= client_GetCommentsSummaryCompleted;
            commentsSummaryTimeOutUtility.TimeOuted -= commentsSummary_TimeOuted;
        }

        /// <summary>
        /// いいね！サマリ情報取得タイムアウト発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void likesSummary_TimeOuted(object sender, EventArgs e)
        {
            // Only logs and shows a dialog; this handler itself neither stops the timer, changes
            // the cancel flag nor alters LikesTotalCount.
            logger.Error("[ダッシュボード]likesSummary_TimeOuted：コメントサマリ情報通信タイムアウト");

            MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_GET_LIKE_INFO_TIMEOUT,
             MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
             {
                 logger.Info("OP:OKボタン押下 likesSummary_TimeOuted:[DB_WARNING_GET_LIKE_INFO_TIMEOUT]");
             });
        }

        /// <summary>
        /// いいね！存在確認情報取得タイムアウト発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void likesExistence_TimeOuted(object sender, EventArgs e)
        {
            logger.Error("[ダッシュボード]likesExistence_TimeOuted：いいね！存在情報通信タイムアウト");

            // Uses the same warning resource as the like-summary timeout, so either like request
            // shows the user the same message on timeout.
            MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_GET_LIKE_INFO_TIMEOUT,
             MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
             {
                 logger.Info("OP:OKボタン押下 likesExistence_TimeOuted:[DB_WARNING_GET_LIKE_INFO_TIMEOUT]");
             });
        }

        /// <summary>
        /// コメントサマリ情報取得タイムアウト発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void commentsSummary_TimeOuted(object sender, EventArgs e)
        {
            logger.Error("[ダッシュボード]commentsSummary_TimeOuted：いいね！サマリ情報通信タイムアウト");

            // Unlike the two like timeouts, this one shows the comment-specific warning resource.
            MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_GET_COMMENT_INFO_TIMEOUT,
             MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
             {
                 logger.Info("OP:OKボタン押下 commentsSummary_TimeOuted:[DB_WARNING_GET_COMMENT_INFO_TIMEOUT]");
             });
        }

        /// <summary>
        /// コメントサマリを取得する
        /// </summary>
        /// <param name="contributionID">投稿ID</param>
        public void GetCommentsSummary(string contributionID)
        {
            // A running timer means a comments request is still outstanding, so the call returns
            // without sending. Example: two calls in a row send one request, and the second ID is
            // dropped even if it names another post.
            if (commentsSummaryTimeOutUtility.TimeOutTimer.IsEnabled == false)
            {
                //コメント通信のタイムアウト管理開始
                commentsSummaryTimeOutUtility.TimeOutTimer.Start();
                // Cleared before sending so a flag left set earlier cannot make the handler
                // discard this request's reply.
                commentsSummaryTimeOutUtility.IsCancelFlag = false;
            }
            else
            {
                return;
            }
            // Nothing is returned here; the reply arrives later through GetCompleted and is
            // handled by client_GetCommentsSummaryCompleted.
            commentsSummaryManager.GetCommentsSummary(contributionID);
        }

        /// <summary>
        /// いいね！数を取得する
        /// </summary>
        /// <param name="contributionID"></param>
        public void GetLikesSummary(string contributionID)
        {

            // Same guard as GetCommentsSummary: while the likes-summary timer runs, further calls
            // are dropped rather than queued.
            if (likesSummaryTimeOutUtility.TimeOutTimer.IsEnabled == false)
            {
                //いいね！サマリ通信のタイムアウト管理開始
                likesSummaryTimeOutUtility.TimeOutTimer.Start();
                likesSummaryTimeOutUtility.IsCancelFlag = false;
            }
            else
            {
                return;
            }
            // The result reaches LikesTotalCount only through client_GetLikesSummaryCompleted.
            likesSummaryManager.GetLikesSummary(contributionID);
        }

        /// <summary>
        /// いいね！存在有無を確認する
        /// </summary>
        /// <param name="contributionID">投稿ID</param>
        public void GetLikesExistence(string contributionID)
        {
            // A second existence check while one is outstanding returns here without sending
            // anything.
            if (likesExistenceTimeOutUtility.TimeOutTimer.IsEnabled == false)
            {
                //いいね！存在確認通信のタイムアウト管理開始
                likesExistenceTimeOutUtility.TimeOutTimer.Start();
                likesExistenceTimeOutUtility.IsCancelFlag = false;
            }
            else
            {
                return;
            }
            // The answer is written to IsThereLike later by client_GetLikesExistenceCompleted.
            likesExistenceManager.GetLikesExistence(contributionID);
        }


        #region  ユーザ２　いいね！サマリ取得

        /// <summary>
        /// いいね！サマリを取得したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetLikesSummaryCompleted(object sender, FacebookApiEventArgs e)
        {
            // The timer is stopped as the first step, before any early return or exception, so
            // GetLikesSummary accepts a new call whatever the outcome of this reply.
            try
            {
                //いいね！サマリ通信のタイムアウト管理破棄
                likesSummaryTimeOutUtility.TimeOutTimer.Stop();
                // A set cancel flag discards this reply without touching the count, and clearing
                // it lets the next reply be processed normally.
                if (likesSummaryTimeOutUtility.IsCancelFlag == true)
                {
                    likesSummaryTimeOutUtility.IsCancelFlag = false;
                    return;
                }

                // On a failed request the count is left unchanged and the retrieval-error dialog
                // is shown instead.
                if (e.Error != null)
                {
                    logger.Error("[ダッシュボード]client_GetLikesSummaryCompleted：投稿いいね！サマリ情報取得失敗 : " + e.Error.Message);

                    MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_GET_LIKE_INFO,
                    MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_GET_LIKE_INFO]");
                    });
                    return;
                }

                // A reply that is not a dictionary is skipped silently: no property changes and no
                // dialog.
                var jsonModel = e.GetResultData() as IDictionary<string, object>;
                // A dictionary that is not a JsonObject becomes null in the cast below, and the
                // parser's foreach then throws into the catch.
                if (jsonModel != null)
                {
                    //Facebook 応答データ
                    var result = jsonModel as JsonObject;
                    //Model に反映する
                    LikesTotalCount = GetTotalCountOfLikes(result);
                }
            }
            catch (Exception error)
            {
                // Any parse failure, such as a wrong cast or a total_count outside the int range,
                // ends here and shows the load-error dialog.
                logger.Error("[ダッシュボード]client_GetLikesSummaryCompleted：" + DashboardMessageResources.DB_ERROR_LOAD_LIKE + error.Message, error);

                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_LOAD_LIKE,
                 MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                 {
                     logger.Info("OP:OKボタン押下 [DB_ERROR_LOAD_LIKE]");
                 });
            }
        }

        #endregion

        #region いいね！存在確認取得
        /// <summary>
        /// いいね！存在確認を取得したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetLikesExistenceCompleted(object sender, FacebookApiEventArgs e)
        {
            // Follows the same sequence as the likes-summary handler: stop the timer, honour the
            // cancel flag, report errors, then parse.
            try
            {
                //いいね！存在確認通信のタイムアウト管理破棄
                likesExistenceTimeOutUtility.TimeOutTimer.Stop();
                if (likesExistenceTimeOutUtility.IsCancelFlag == true)
                {
                    likesExistenceTimeOutUtility.IsCancelFlag = false;
                    return;
                }

                if (e.Error != null)
                {
                    logger.Error("[ダッシュボード]client_GetLikesExistenceCompleted：投稿いいね！存在情報取得失敗 : " + e.Error.Message);

                    MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_GET_LIKE_INFO,
                    MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_GET_LIKE_INFO]");
                    });
                    return;
                }

                // Only a dictionary reply updates IsThereLike; otherwise the previous value stays.
                var jsonModel = e.GetResultData() as IDictionary<string, object>;
                if (jsonModel != null)
                {
                    //Facebook 応答データ
                    var result = jsonModel as JsonObject;
                    //Model に反映する
                    IsThereLike = GetLikeExistence(result);
                }
            }
            catch (Exception error)
            {
                // Shares the load-error message with the likes-summary handler, so parse failures
                // from either like request look alike to the user.
                logger.Error("[ダッシュボード]client_GetLikesExistenceCompleted：" + DashboardMessageResources.DB_ERROR_LOAD_LIKE + error.Message, error);

                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_LOAD_LIKE,
                 MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                 {
                     logger.Info("OP:OKボタン押下 [DB_ERROR_LOAD_LIKE]");
                 });
            }
        }
        #endregion

        #region コメントサマリ取得

        /// <summary>
        /// 投稿のコメントを取得したときのイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_GetCommentsSummaryCompleted(object sender, FacebookApiEventArgs e)
        {
            // Stopping the comments timer first re-enables GetCommentsSummary regardless of how
            // this reply is handled.
            try
            {
                //コメント通信のタイムアウト管理破棄
                commentsSummaryTimeOutUtility.TimeOutTimer.Stop();
                // A cancelled comments reply is discarded and the flag reset for the next request.
                if (commentsSummaryTimeOutUtility.IsCancelFlag == true)
                {
                    commentsSummaryTimeOutUtility.IsCancelFlag = false;
                    return;
                }

                if (e.Error != null)
                {
                    logger.Error("[ダッシュボード]：投稿コメント情報取得失敗 : " + e.Error.Message);

                    MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_GET_COMMENT_INFO,
                     MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                     {
                         logger.Info("OP:OKボタン押下 [DB_ERROR_GET_COMMENT_INFO]");
                     });
                    return;
                }

                // A non-dictionary reply leaves CommentsTotalCount unchanged without any message.
                var jsonModel = e.GetResultData() as IDictionary<string, object>;
                if (jsonModel != null)
                {
                    //Facebook 応答データ
                    var result = jsonModel as JsonObject;
                    //Model に反映する
                    CommentsTotalCount = GetTotalCountOfComments(result);
                }
            }
            catch (Exception error)
            {
                // Parse failures, including a non-numeric total_count, are logged with the
                // exception and shown as the comment load error.
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_COMMENT + error.Message, error);

                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_LOAD_COMMENT,
                 MDCommonDialog.DialogButtonType.DBT_Ok, (DialogButtonEnum result) =>
                 {
                     logger.Info("OP:OKボタン押下 [DB_ERROR_LOAD_COMMENT]");
                 });
            }
        }
        #endregion

        #region いいね！存在確認Json解析
        /// <summary>
        /// いいね！存在確認用Jsonを解析し、「アプリ-"I Like"」ボタンを押しているかを調べる。
        /// </summary>
        /// <param name="jsonModel">「アプリ-"I Like"」ボタン押下の有無を取得できるJSONModel</param>
        /// <returns>「アプリ-"I Like"」ボタン押下の有無</returns>
        private bool GetLikeExistence(JsonObject jsonModel)
        {
            // Scans the top-level keys for data and returns true once it holds at least one entry.
            // Example: {"data":[{...}]} gives true, while {"data":[]} or no data key gives false.
            // A data value that is not a JsonArray throws InvalidCastException to the caller's
            // catch.
            foreach (KeyValuePair<string, object> item in jsonModel)
            {
                switch (item.Key)
                {
                    case "data":
                        var likesData = (JsonArray)item.Value;
                        // 「いいね！」がついている。
                        if (likesData.Count > 0)
                        {
                            return true;
                        }
                        break;
                }
            }
            return false;
        }
        #endregion

        #region いいね！件数 Json解析

        /// <summary>
        /// いいね！件数 Json解析
        /// </summary>
        /// <param name="jsonModel">いいね！件数を取得できるJSONModel</param>
        /// <returns>いいね！件数</returns>
        private int GetTotalCountOfLikes(JsonObject jsonModel)
        {
            // Looks for summary.total_count and returns on the first match; ToString lets any
            // numeric type the JSON parser produced be accepted. Example:
            // {"summary":{"total_count":42}} returns 42.
            foreach (KeyValuePair<string, object> item in jsonModel)
            {
                switch (item.Key)
                {
                    case "summary":
                        // A summary value that is not a JsonObject makes this cast throw, which
                        // the calling handler reports as a load error.
                        var summaryModel = (JsonObject)item.Value;
                        foreach (KeyValuePair<string, object> summaryItem in summaryModel)
                        {
                            switch (summaryItem.Key)
                            {
                                // いいね！数
                                case "total_count":
                                    // int.Parse throws on a non-numeric or out-of-range value, for
                                    // example 3000000000, and the caller's catch turns that into a
                                    // dialog.
                                    return int.Parse(summaryItem.Value.ToString());
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // Reached when there is no summary key, or the summary has no total_count; the reply
            // then reads as zero likes rather than as an error.
            return 0;
        }
        #endregion

        #region コメント件数 Json解析

        /// <summary>
        /// コメント件数 Json解析
        /// </summary>
        /// <param name="jsonModel">コメント件数を取得できるJSONModel</param>
        /// <returns>コメント件数</returns>
        private int GetTotalCountOfComments(JsonObject jsonModel)
        {
            // Walks the reply the same way as GetTotalCountOfLikes. The data, paging and order
            // cases only skip their keys, so they give the same result the default branches would.
            foreach (KeyValuePair<string, object> item in jsonModel)
            {
                switch (item.Key)
                {
                    case "data":
                        break;
                    case "paging":
                        break;
                    case "summary":
                        var summaryModel = (JsonObject)item.Value;
                        foreach (KeyValuePair<string, object> summaryItem in summaryModel)
                        {
                            switch (summaryItem.Key)
                            {
                                case "order":
                                    break;
                                // コメント数
                                case "total_count":
                                    // The first total_count inside summary wins. Example:
                                    // {"summary":{"order":"chronological","total_count":7}}
                                    // returns 7.
                                    return int.Parse(summaryItem.Value.ToString());
                                default:
                                    break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            // A reply with no summary.total_count yields zero comments, which the handler assigns
            // like any other count.
            return 0;
        }
        #endregion
    }
}
