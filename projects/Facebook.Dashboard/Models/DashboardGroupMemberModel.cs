/*
 * Loads the member list of one Facebook group for display and guards the request with a 30-second
 * timeout. GetMemberData starts the timer and asks its own FacebookCommonModel for the group's
 * members. The answer arrives asynchronously in client_GetDataCompleted, which stops the timer and
 * publishes the list through Member with change notification. If the timer fires first,
 * timeOutTimer_Tick sets IsCancelFlag so the late response is dropped, and it shows a warning
 * dialog. The timer's Enabled state also serves as the in-flight marker that keeps a second
 * request from starting.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Forms;

using Common.Library;

using Facebook.Resource;
using Livet;
using log4net;
using MDConst = Facebook.Resource.DashboardMessageConstants;

namespace Facebook.Models
{
    /// <summary>
    /// グループメンバー情報モデルクラス
    /// </summary> 
    public class DashboardGroupMemberModel : NotificationObject
    {
        // Facebook通信制御クラス
        FacebookCommonModel facebookCommonModel;

        //ロガー
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        //メンバー情報
        private List<JsonObject> members;

        /// <summary>
        /// メンバー情報ゲッタセッタ
        /// </summary>
        public List<JsonObject> Member
        {
            get { return members; }
            set
            {
                // Compares references, so assigning a new list always raises PropertyChanged even
                // when its contents match the old one, while assigning the same list object again
                // does nothing.
                if (members == value)
                    return;

                members = value;
                RaisePropertyChanged(()=>Member);
            }
        }

        /// <summary>
        /// WinForms timer, so Tick is raised on the thread running the message loop, the same place
        /// the dialogs are opened from; its Enabled state is what GetMemberData checks to refuse
        /// overlapping requests.
        /// </summary>
        private Timer timeOutTimer;

        /// <summary>
        /// Set by the timeout handler and consumed by the completion handler: true means the next
        /// response belongs to a request already reported as timed out and must be discarded.
        /// </summary>
        private bool IsCancelFlag = false;

        /// <summary>
        /// Facebookグループメンバーモデルクラスコンストラクタ
        /// FacebookCommonModelのインスタンス化
        /// </summary> 
        public DashboardGroupMemberModel()
        {
            facebookCommonModel = new FacebookCommonModel();

            // Each instance owns its own FacebookCommonModel, so this handler sees only
            // completions of requests issued through this model.
            facebookCommonModel.client.GetCompleted += new EventHandler<FacebookApiEventArgs>(client_GetDataCompleted);

            //タイムアウトタイマの初期化
            timeOutTimer = new System.Windows.Forms.Timer();
            timeOutTimer.Tick += new System.EventHandler(this.timeOutTimer_Tick);

            // 30000 ms, so a request counts as timed out 30 seconds after GetMemberData starts it.
            timeOutTimer.Interval = 30000;

        }

        /// <summary>
        /// メンバー画像パス作成メソッド
        /// </summary>
        /// <param name="userId">表示ユーザーID</param>
        /// <returns>メンバー画像パス</returns>
        public string CreateUserIconPath(string userId)
        {
            return "http://graph.facebook.com/" + userId + "/picture";
        }
        
        /// <summary> 
        /// グループメンバー情報取得用メソッド（メンバー情報取得）
        /// </summary>
        public void GetMemberData(String groupId)
        {
            // タイムアウトタイマ、エラー制御フラグを初期化する
            if (!timeOutTimer.Enabled)
            {
                // Only a stopped timer lets a request start; the flag is cleared here so that an
                // earlier timeout does not swallow this request's answer.
                timeOutTimer.Start();
                IsCancelFlag = false;
            }
            else
            {
                // A request is already pending, so this call is dropped rather than queued, and
                // its groupId is never used.
                return;
            }

            // Facebookデータ取得メソッドを呼び出す
            facebookCommonModel.GetGroupMember(groupId);
        }

        /// <summary>
        /// メンバー情報取得タイムアウトイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timeOutTimer_Tick(object sender, EventArgs e)
        {
            // Marks the outstanding request as abandoned; the completion handler checks this
            // before touching the result.
            IsCancelFlag = true;

            // 重複取得を防ぐためにタイマを停止する
            timeOutTimer.Stop();

            logger.Error("[" + MDConst.DB_APP_DISPLAY_NAME + "]" + "：" + MDConst.DB_ERROR_GET_MEMBER_INFO_TIMEOUT);
            MDCommonDialog.OpenDialog(DashboardMessageResources.DB_WARNING_GET_MEMBER_INFO_TIMEOUT, MDCommonDialog.DialogButtonType.OK,
                             result =>
                             {
                                 logger.Info("OP:OKボタン押下 [" + MDConst.DB_WARNING_GET_MEMBER_INFO_TIMEOUT + "]");
                             }
            );
        }

               

        /// <summary>
        ///  グループメンバー情報取得イベントメソッド
        /// </summary>
        void client_GetDataCompleted(object sender, FacebookApiEventArgs e)
        {
            try
            {
                // 重複取得を防ぐためにタイマを停止する
                timeOutTimer.Stop();

                // タイムアウト処理が発生している場合、処理を行わない
                if (IsCancelFlag)
                {
                    // Reset so the next response is handled normally; only one late response is
                    // discarded per timeout.
                    IsCancelFlag = false;
                    return;
                }

                // エラーが発生した場合は、メッセージを表示する
                if (e.Error != null)
                {
                    // An API error is logged and reported to the user, and Member keeps its
                    // previous list.
                    logger.Error("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + MDConst.DB_ERROR_GET_GROUP_INFO + e.Error.Message);
                    MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_GET_MEMBER_INFO, MDCommonDialog.DialogButtonType.OK,
                            result =>
                            {
                                logger.Info("OP:OKボタン押下 [" + MDConst.DB_ERROR_GET_MEMBER_INFO + "]");
                            }
                    );
                    return;
                }

                // データを取得する
                var resultData = e.GetResultData() as IDictionary<string, object>;

                // 先頭データ取得
                var members = (JsonArray)resultData["data"];

                //変換したMemberをDataContextに格納
                List<JsonObject> infos = new List<JsonObject>();

                // The payload must be a dictionary whose "data" entry holds the members; a missing
                // key or an entry of another type throws and lands in the catch below, which shows
                // the load-error dialog instead.
                foreach (JsonObject info in (List<object>)members)
                {
                    infos.Add(info);
                }

                // A freshly built list always raises PropertyChanged, including when the group has
                // no members and the list is empty.
                Member = infos;
            }
            catch (Exception exep)
            {
                logger.Error("[" + MDConst.DB_APP_DISPLAY_NAME + "]：" + DashboardMessageResources.DB_ERROR_LOAD_MEMBER + exep.Message, exep);
                MDCommonDialog.OpenDialog(DashboardMessageResources.DB_ERROR_LOAD_MEMBER, MDCommonDialog.DialogButtonType.OK,
                        result =>
                        {
                            logger.Info("OP:OKボタン押下 [" + MDConst.DB_ERROR_LOAD_MEMBER + "]");
                        }
                );                
            }
        }
    }
}
