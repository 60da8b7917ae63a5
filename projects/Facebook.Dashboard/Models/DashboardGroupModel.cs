/*
 * Fetches the user's Facebook group list through FacebookCommonModel and exposes it as the
 * bindable Groups property, with each request guarded by a 30-second WinForms timer. GetGroupData
 * starts the timer and sends the request, and the reply arrives in client_GetDataCompleted, which
 * stops the timer. If the timer ticks first, timeOutTimer_Tick marks the request cancelled so that
 * the late reply is dropped. IsCancelFlag and the timer's Enabled state are the state these three
 * methods share. Each failure path (timeout, API error or parse exception) ends in a dialog whose
 * OK button raises ConnectionFailed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using log4net;
using Facebook.Resource;
using Common.Library;

namespace Facebook.Models
{
    public class DashboardGroupModel: Livet.NotificationObject
    {
        /// <summary>ロガー</summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>XMLファイルの名称</summary>
        public const string SnsGroupFileName = "SNSGroup.XML";
        /// <summary>Serializerクラスのインスタンス</summary>
        public EntitySNSGroupSerializer snsSerializer = new EntitySNSGroupSerializer();
        /// <summary>FacebookAPIのインスタンス</summary>
        private FacebookCommonModel facebookCommonModel;
        /// <summary>グループ情報リスト</summary>
        private List<JsonObject> groups;
        /// <summary>グループ情報リスト変更通知プロパティ</summary>
        public List<JsonObject> Groups { get { return this.groups; } set { if (this.groups == value) return; this.groups = value; this.RaisePropertyChanged(() => this.Groups); } }
        /// <summary>通信タイムアウト計時用タイマー</summary>
        private System.Windows.Forms.Timer timeOutTimer;
        /// <summary>コールバック処理がタイムアウトした場合に動作するメソッドを格納するイベント定義</summary>
        public event EventHandler ConnectionFailed;
        /// <summary>取消判定フラグ</summary>
        private bool IsCancelFlag;
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardGroupModel()
        {
            //コンストラクタの初期化(タイマー)
            this.snsSerializer.ErrorMessageKey = "E00033";

            facebookCommonModel = new FacebookCommonModel();
            // Subscribed once for the model's lifetime, so each GetCompleted raised by this client
            // runs client_GetDataCompleted.
            facebookCommonModel.client.GetCompleted += new EventHandler<FacebookApiEventArgs>(client_GetDataCompleted);
            timeOutTimer = new System.Windows.Forms.Timer();
            timeOutTimer.Tick += new EventHandler(timeOutTimer_Tick);
            // 30000 ms, so a reply that takes longer than 30 seconds is handled as a timeout.
            timeOutTimer.Interval = 30000;
            
        }
        
        /// <summary>
        /// グループ情報取得
        /// </summary>
        public void GetGroupData()
        {
            // 通信タイムアウト計時用処理が始まっていない場合、開始して通信タイムアウト処理のcancelflagを初期化する
            if (!this.timeOutTimer.Enabled) { timeOutTimer.Start(); this.IsCancelFlag = false; }
            else { return; }
            //UI->Serverのクライアント処理をキック
            facebookCommonModel.GetGroupInfo();
        }

        /// <summary>
        /// Serializeエラーチェック
        /// </summary>
        public bool IsSerializeError()
        {
            // Delegates to the public snsSerializer, whose ErrorMessageKey the constructor set to
            // E00033.
            return snsSerializer.IsSerializeError();
        }

        /// <summary>通信タイムアウト計時用タイマー処理メソッド</summary>
        private void timeOutTimer_Tick(object sender, EventArgs e)
        {
            // Facebook側にリクエストをかけたが通信がタイムアウトした場合、取消フラグを立てて、タイマーを止めてエラーメッセージを表示する
            this.IsCancelFlag = true;
            // Animationを必ず動かすため、コールバック秒を短くし、そのコールバックをこのクラスで購買する
            ConnectionFailed(this, EventArgs.Empty);
            // Stopping the timer here makes the timeout fire once per request. The flag set above
            // makes any reply that still arrives get discarded in client_GetDataCompleted.
            timeOutTimer.Stop();

            logger.Error("[ダッシュボード]：グループ情報通信タイムアウト");

            // The OK callback raises ConnectionFailed a second time, so subscribers see it once at
            // the timeout and again after the user closes the dialog.
            MDCommonDialog.OpenDialog(
                DashboardMessageResources.DB_WARNING_GET_GROUP_INFO_TIMEOUT,
                MDCommonDialog.DialogButtonType.Ok,
                (result) =>
                {
                    logger.Info("OP:OKボタン押下 [DB_WARNING_GET_GROUP_INFO_TIMEOUT]");
                    if (ConnectionFailed != null) { ConnectionFailed(this, EventArgs.Empty); }
                }
                );

        }

        /// <summary>グループ情報取得に関するコールバック処理</summary>
        private void client_GetDataCompleted(object sender, FacebookApiEventArgs e)
        {
            try
            {
                // The timer is stopped first, on every path, so a reply that arrived in time can
                // no longer trigger the timeout dialog. A set IsCancelFlag means this reply is
                // late. Clearing the flag lets the next reply be handled normally, and
                // GetGroupData also clears it whenever it starts a new request.
                timeOutTimer.Stop();

                // 通信タイムアウト処理実行済みであれば、コールバック処理を行わない
                if (this.IsCancelFlag) { this.IsCancelFlag = false; return; }

                if (e.Error == null)
                {
                    //取得したグループ情報をパース
                    var returnData = e.GetResultData() as IDictionary<string, object>;
                    // The result must be a dictionary whose "data" entry is a JsonArray of
                    // JsonObjects. A null result, a missing key or a failed cast throws into the
                    // catch below, which shows DB_ERROR_LOAD_GROUP instead of
                    // DB_ERROR_GET_GROUP_INFO.
                    var groupInfo = (JsonArray)returnData["data"];
                    // A fresh list is built on each reply, so the Groups setter, which skips an
                    // identical reference, always raises the change notification.
                    var list = new List<JsonObject>();

                    // The loop relies on the array being castable to List<object>. For example,
                    // data holding two objects yields a two-item list, and an empty array yields
                    // an empty list that still replaces Groups.
                    foreach (var i in (List<object>)groupInfo)
                    {
                        list.Add((JsonObject)i);
                    }
                    //キャッシュでBind
                    Groups = list;
                }
                else
                {
                    // The API's error text goes only to the log, and the user sees the fixed
                    // DB_ERROR_GET_GROUP_INFO message.
                    logger.Error("[ダッシュボード]：グループ取得失敗 : " + e.Error.Message);

                    MDCommonDialog.OpenDialog(
                        DashboardMessageResources.DB_ERROR_GET_GROUP_INFO,
                        MDCommonDialog.DialogButtonType.Ok,
                        (result) =>
                        {
                            logger.Info("OP:OKボタン押下 [DB_ERROR_GET_GROUP_INFO]");
                            if (ConnectionFailed != null) { ConnectionFailed(this, EventArgs.Empty); }
                        }
                        );
                }
            }
            catch (Exception ex)
            {
                // Catches anything thrown inside the try, including cast and key failures during
                // parsing, and logs the full exception with its message.
                logger.Error("[ダッシュボード]：" + DashboardMessageResources.DB_ERROR_LOAD_GROUP + ex.Message, ex);

                MDCommonDialog.OpenDialog(
                    DashboardMessageResources.DB_ERROR_LOAD_GROUP,
                    MDCommonDialog.DialogButtonType.Ok,
                    (result) =>
                    {
                        logger.Info("OP:OKボタン押下 [DB_ERROR_LOAD_GROUP]");
                        if (ConnectionFailed != null) { ConnectionFailed(this, EventArgs.Empty); }
                    }
                    );
            }
        }
    }
}
