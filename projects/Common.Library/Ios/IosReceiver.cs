/*
 * Receives requests from iOS devices over Wi-Fi, sends back a response, and turns link callbacks
 * into this class's events. StartReceive checks the cloud mobile feature and its port, then opens
 * iosConnector in continuous mode. When a device connects, its request files are fetched into a
 * temp folder and Received is raised. The fetch callback then blocks on eventWaitHandle until
 * Complete sends the response and signals the handle. The put callback raises Completed or
 * ErrorOccured. A separate link, mobileLinkForSetting, is held by CanOpenAsSetting and released by
 * CloseOpenAsSetting.
 */
using System;
using System.Collections.Generic;
using Rk2MobileLib;
using Rk2MobileLib.Command;
using Dorbetra.Common.Library.Ios;
using Rk2MobileLib.EventArg;
using System.IO;
using System.Reflection;
using log4net;
using System.Threading;
using TELDANEX.Raku2.CloudMobileLib;

namespace Common.Library.Ios
{
    /// <summary>
    /// iOS通信モジュール 
    /// </summary>
    public class IosReceiver : IDisposable
    {
        /// <summary>
        /// OpenAsSettingのタイムアウト時間
        /// </summary>
        private static int TIMEOUT_TIME = 1000;

        /// <summary>
        /// logger
        /// </summary>
        private static readonly ILog logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 受信開始ステータス
        /// </summary>
        public enum ReceiveStatus 
        {
            /// <summary>
            /// 成功
            /// </summary>
            Ok,
            /// <summary>
            /// クラウドモバイルライブラリ初期化エラー
            /// </summary>
            Initialization,
            /// <summary>
            /// 排他処理エラー
            /// </summary>
            Exclusive,
            /// <summary>
            /// 初期化エラー (別名)
            /// </summary>
            Error = Initialization
        }

        /// <summary>
        /// iOS(Wi-Fi)通信用クラス
        /// </summary>
        private Rk2MobileLink iosConnector;
        /// <summary>
        /// iOS通信用クラス(排他ファイル用)
        /// </summary>
        private Rk2MobileLink mobileLinkForSetting;

        /// <summary>
        /// A new handle is created for each finished fetch and is signaled by Complete. Complete
        /// relies on a fetch having created it first.
        /// </summary>
        private System.Threading.EventWaitHandle eventWaitHandle;

        #region プロパティ

        /// <summary>
        /// 一時フォルダ情報
        /// </summary>
        private string RequestTempDir { get; set; }
        /// <summary>
        /// Set by Complete and passed to Completed together with RequestTempDir.
        /// </summary>
        private string ResponseTempDir { get; set; }

        /// <summary>
        /// 送信先情報
        /// </summary>
        private Rk2MobDeviceInfo DeviceInfo { get; set; }

        /// <summary>
        /// 受信メモ
        /// </summary>
        private RequestIosMemos Memos { get; set; }

        #endregion

        #region イベント定義

        /// <summary>
        /// Connectedイベントの公開
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Receivedイベントの公開
        /// </summary>
        public event EventHandler<IosEventArgs> Received;

        /// <summary>
        /// Completedイベントの公開
        /// </summary>
        public event EventHandler<IosEventArgs> Completed;

        /// <summary>
        /// ErrorOccuredイベントの公開
        /// </summary>
        public event EventHandler<IosEventArgs> ErrorOccured;

        /// <summary>
        /// Startedイベントの公開
        /// </summary>
        public event EventHandler Started;

        /// <summary>
        /// Stoppedイベントの公開
        /// </summary>
        public event EventHandler Stopped;

        #endregion

        #region コンストラクタ

        public IosReceiver()
        {
        }

        #endregion

        #region 公開メソッド

        /// <summary>
        /// 受信開始
        /// </summary>
        /// <exception cref="Rk2MobException">iOS通信モジュール内で発生した例外</exception>
        /// <returns>ReceiveStatus</returns>
        public ReceiveStatus StartReceive()
        {
            #region クラウドモバイル機能の起動
            IntPtr windowInIThinkHandle = IntPtr.Zero;

            // クラウドモバイル機能の起動
            Rk2CloudMobile rk2CloudMobile = new Rk2CloudMobile(windowInIThinkHandle, Rk2CloudMobile.Rk2CloudMobileKind.DragVelocity, null, Rk2CloudMobile.Rk2CloudMobileSettingsKind.ScanEnvConfig);

            // クラウドモバイル機能の起動に成功したかチェック
            bool isSuccess = (rk2CloudMobile.SettingsKind != Rk2CloudMobile.Rk2CloudMobileSettingsKind.NotSupported);
            // If the cloud mobile object reports its settings kind as NotSupported, no link is
            // opened and Initialization is returned.
            if (isSuccess == false)
            {
                return ReceiveStatus.Initialization;
            }
            try
            {
                // 通信ポートの利用状況を確認
                Rk2MobileConfigInfo config = new Rk2MobileConfigInfo();
            
                // The port comes from the cloud mobile object. The catch below turns a port-in-use
                // error into Exclusive and rethrows any other error of that type.
                config.Port = rk2CloudMobile.Port;
                //
                //　　※　通信ポートは、クラウドモバイル機能にて指定します。
                //
            }
            catch (Rk2MobileException Rk2MobException)
            {
                // ポートが使用中であれば、Rk2MobExceptionが発生するので、
                // ErrorDetail値が同時起動時に発生すると規定する排他エラーの値と比較し、
                // 同じ時、ポートが使用中であると判定する。
                if (Rk2MobException.ErrorDetail == Rk2MobileError.PortUsed)
                {
                    // 排他処理エラー
                    if (iosConnector != null)
                    {
                        iosConnector.Dispose();
                    }
                    logger.Info("[IosReceiver]iOS通信モジュールで排他資源が獲得できませんでした。スキップします。");
                    return ReceiveStatus.Exclusive;
                }
                else
                {
                    // Rk2MobileException(ポートが使用中で発生した例外以外の場合)の場合は再スロー
                    throw Rk2MobException;
                }
            }
            #endregion

            // A connector left by an earlier start is disposed and replaced, so a second
            // StartReceive leaves only one live link.
            if (iosConnector != null)
            {
                iosConnector.Dispose();
                iosConnector = null;
            }
            iosConnector = new Rk2MobileLink(ECmdAcdMode.WiFi);
            // Handlers are attached before the link is opened, so callbacks raised once it is open
            // reach this class.
            iosConnector.evDeviceConnected += new EventHandler<Rk2EvaDeviceConnected>(iosConnector_evDeviceConnected);
            iosConnector.evGetComplete += new EventHandler<Rk2EvaCompleted>(iosConnector_evGetComplete);
            iosConnector.evPutComplete +=new EventHandler<Rk2EvaCompleted>(iosConnector_evPutComplete);
            iosConnector.evsAcceptStarted += new EventHandler(iosConnector_evsAcceptStarted);
            iosConnector.evsAcceptStopped += new EventHandler(iosConnector_evsAcceptStopped);
            iosConnector.evProgressChanged += new EventHandler<Rk2EvaProgressChanged>(iosConnector_evProgressChanged);
            try
            {
                // Continuous mode starts accepting device connections. A failure here is logged
                // and rethrown to the caller instead of returning a status.
                iosConnector.OpenAsContinuous();
                logger.Info("[IosReceiver]iOS通信モジュールの受信を開始しました");
            }
            catch (Rk2MobException e)
            {
                logger.Error(string.Format("[IosReceiver]StartReceive={0}", e.Message));
                throw e;
            }

            return ReceiveStatus.Ok;
        }

        /// <summary>
        /// 受信終了
        /// </summary>
        public void StopReceive()
        {
            if (iosConnector == null)
            {
                return;
            }

            // Removing new delegate instances works because delegate removal matches on target and
            // method.
            iosConnector.evDeviceConnected -= new EventHandler<Rk2EvaDeviceConnected>(iosConnector_evDeviceConnected);
            iosConnector.evGetComplete -= new EventHandler<Rk2EvaCompleted>(iosConnector_evGetComplete);
            iosConnector.evPutComplete -= new EventHandler<Rk2EvaCompleted>(iosConnector_evPutComplete);
            iosConnector.evsAcceptStarted -= new EventHandler(iosConnector_evsAcceptStarted);
            iosConnector.evsAcceptStopped -= new EventHandler(iosConnector_evsAcceptStopped);
            iosConnector.evProgressChanged -= new EventHandler<Rk2EvaProgressChanged>(iosConnector_evProgressChanged);
            iosConnector.Close();
            logger.Info("[IosReceiver]iOS通信モジュールの受信を停止しました");
            iosConnector.Dispose();
        }

        #endregion

        #region 受信イベント

        /// <summary>
        /// 受信開始(ServerStart)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void iosConnector_evDeviceConnected(object sender, Rk2EvaDeviceConnected e)
        {
            // Runs when a device connects and starts the fetch of its request files.
            logger.Info("[IosReceiver]受信");
            try
            {
                // The device is remembered so that Complete sends the response to the same device.
                DeviceInfo = e.deviceInfo;
                Connected(sender, e);

                // Each connection gets a new request folder. Its path is later handed out in both
                // Received and Completed.
                RequestTempDir = IOHelper.CreateTempDir("ios", "request");

                // The fetch runs asynchronously, and its result arrives in
                // iosConnector_evGetComplete.
                iosConnector.GetFileAsync(e.deviceInfo, EDivisionCode.cmEachDevice, RequestTempDir);
            }
            catch (Exception exp)
            {
                // Any failure, including one thrown by a Connected handler, is reported through
                // ErrorOccured instead of escaping into the link's callback.
                logger.Error(string.Format("[IosReceiver]iosConnector_evDeviceConnected={0}", exp.Message));
                IosEventArgs args = new IosEventArgs();
                args.OriginalException = exp;
                ErrorOccured(sender, args);
            }
        }

        /// <summary>
        /// iOS通信モジュールによる受信イベント処理
        /// </summary>
        /// <param name="sender">要求元インスタンス</param>
        /// <param name="e">要求元パラメータ</param>
        void iosConnector_evGetComplete(object sender, Rk2EvaCompleted e)
        {
            logger.Info("[IosReceiver]ファイル受信");
            try
            {
                // An unsignaled auto-reset handle is made for this request before anything else,
                // so that Complete has a handle to release.
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                Rk2MobException mobException = e.err as Rk2MobException;
                if (mobException != null )
                {
                    // 接続が切れた時、iOS通信モジュールから送られてくるエラーコードが CmdFileError である事に注意する。
                    if (mobException.ErrorDetail == Rk2MobException.EnumError.CmdFileError 
                        || mobException.ErrorDetail == Rk2MobException.EnumError.CopyCancelled)
                    {
                        // A broken connection or a cancelled copy deletes the request folder and
                        // ends quietly, without raising Received or ErrorOccured.
                        logger.Info(string.Format("[IosReceiver]iOS通信モジュールからファイルを受信しましたがキャンセルします：{0}", e.err.Message));

                        // ここでキャンセル場合は処理終了
                        IOHelper.DeleteLocalDirectory(RequestTempDir);

                        return;
                    }
                    else
                    {
                        // Other link errors are wrapped and go to the catch below, which raises
                        // ErrorOccured.
                        throw new IosReceiverException(mobException.Message, mobException);
                    }
                }
                // The received archive is expected in the request folder under a fixed file name.
                Memos = new RequestIosMemos(Path.Combine(RequestTempDir, "rk_memoData.zip"));

                IosEventArgs args = new IosEventArgs();
                args.RequestMemos = Memos;
                args.RequestTempDir = RequestTempDir;
                // Subscribers get the memos and the request folder, and one of them must then call
                // Complete.
                Received(sender, args);
                // Blocks this callback thread until Complete signals. If Complete is never called,
                // the thread keeps waiting.
                eventWaitHandle.WaitOne();
            }
            catch (Exception exp)
            {
                logger.Error(string.Format("[IosReceiver]iosConnector_evGetComplete={0}", exp.Message));
                IosEventArgs args = new IosEventArgs();
                args.OriginalException = exp;
                ErrorOccured(sender, args);
            }
        }

        /// <summary>
        /// iOS通信モジュールによる送信処理
        /// </summary>
        /// <param name="response">送信するレスポンス</param>
        public void Complete(ResponseIosMemo response)
        {
            try
            {
                // Each response gets its own temp folder, which is recorded for the Completed
                // event.
                ResponseTempDir = IOHelper.CreateTempDir("ios", "response");
                // XMLシリアライズするファイルの作成
                string tempFile = System.IO.Path.Combine(ResponseTempDir, "rk_response.xml");
                // The file that is sent is the path returned by Serialize, not necessarily
                // tempFile.
                string serializePath = response.Serialize(tempFile);

                //PC側で作成した応答ファイルを、iPad送信先一時フォルダに送る
                SendFile sendFile = new SendFile();
                sendFile.filePath = serializePath;

                List<SendFile> List = new List<SendFile>();
                List.Add(sendFile);

                // The send is asynchronous, and its outcome arrives in iosConnector_evPutComplete.
                iosConnector.PutFileAsync(DeviceInfo, List);

                // Releases the fetch callback that is waiting in iosConnector_evGetComplete.
                eventWaitHandle.Set();
            }
            catch (Exception exp)
            {
                // 応答の作成・送信に失敗した場合
                iosConnector.PutFileAsync(DeviceInfo, null);
                // On failure an empty send is still issued to the device, and the waiting fetch
                // callback is released before the error is classified and reported.
                eventWaitHandle.Set();
                logger.Info(string.Format("[IosReceiver]Complete={0}", exp.Message));
                Rk2MobException mobexcep = exp as Rk2MobException;
                // Only a disconnect error becomes IosDisConnectException. Every other failure is
                // wrapped as IosReceiverException.
                if (mobexcep != null && mobexcep.ErrorDetail == Rk2MobException.EnumError.CmdDisConnected)
                {
                    //PC側でのエラーを理由としてResponseを送ったが、送れなかった場合、送信先が切断したと考えられるため
                    //切断のExceptionとしてハンドリングする。
                    IosEventArgs args = new IosEventArgs();
                    args.OriginalException = new IosDisConnectException(exp.Message, exp);
                    ErrorOccured(this, args);
                }
                else
                {
                    IosEventArgs args = new IosEventArgs();
                    args.OriginalException = new IosReceiverException(exp.Message, exp);
                    ErrorOccured(this, args);
                }
            }
            finally
            {
                // Signaling again in finally releases the fetch callback even if the catch block
                // itself throws.
                eventWaitHandle.Set();
            }
        }

        /// <summary>
        /// iOS通信モジュールによる送信イベント処理
        /// </summary>
        /// <param name="sender">要求元インスタンス</param>
        /// <param name="ex">要求元パラメータ</param>
        void iosConnector_evPutComplete(object sender, Rk2EvaCompleted ex)
        {
            // One args object serves whichever outcome follows.
            IosEventArgs args = new IosEventArgs();
            
            Rk2MobException mobException = ex.err as Rk2MobException;
            if (mobException != null && mobException.ErrorDetail == Rk2MobException.EnumError.CmdDisConnected)
            {
                //PC側でのエラーを理由としてResponseを送ったが、送れなかった場合、送信先が切断したと考えられるため
                //切断のExceptionとしてハンドリングする。
                args.OriginalException = new IosDisConnectException(mobException.Message, mobException);
                ErrorOccured(this, args);
                return;
            }
            else if (ex.err != null)
            {
                // Any other send error is wrapped as IosReceiverException.
                args.OriginalException = new IosReceiverException(ex.err.Message, ex.err);
                ErrorOccured(this, args);
                return;
            }
            else
            {
                // On success, both folders of this exchange are passed to the handlers.
                args.RequestTempDir = RequestTempDir;
                args.ResponseTempDir = ResponseTempDir;
                // Completed receives the link's sender, while the error branches above pass this.
                Completed(sender, args);
            }
        }

        /// <summary>
        /// iOS通信モジュールによるServerStart遷移（通信開始処理）イベント処理
        /// </summary>
        /// <param name="sender">要求元インスタンス</param>
        /// <param name="e">要求元パラメータ</param>
        void iosConnector_evsAcceptStarted(object sender, EventArgs e)
        {
            // Forwards the link's accept-start transition as Started.
            logger.Info("[IosReceiver]Started");
            Started(sender, e);
        }

        /// <summary>
        /// iOS通信モジュールによるServerStop遷移（通信終了処理）イベント処理
        /// </summary>
        /// <param name="sender">要求元インスタンス</param>
        /// <param name="e">要求元パラメータ</param>
        void iosConnector_evsAcceptStopped(object sender, EventArgs e)
        {
            // Forwards the link's accept-stop transition as Stopped.
            logger.Info("[IosReceiver]Stopped");
            Stopped(sender, e);
        }

        /// <summary>
        /// iOS通信モジュールによる進捗更新イベント処理
        /// </summary>
        /// <param name="sender">要求元インスタンス</param>
        /// <param name="e">要求元パラメータ</param>
        void iosConnector_evProgressChanged(object sender, Rk2EvaProgressChanged e)
        {
        }

        #endregion

        #region SettingWindow

        /// <summary>
        /// SettingWindowが開けるか返す
        /// </summary>
        /// <returns>開けるか</returns>
        public bool CanOpenAsSetting()
        {
            // Each call makes a new link and keeps it in mobileLinkForSetting, so that
            // CloseOpenAsSetting can release it.
            mobileLinkForSetting = new Rk2MobileLink();

            try
            {
                // Waits up to TIMEOUT_TIME, which is 1000, for the exclusive settings resource.
                mobileLinkForSetting.OpenAsSetting(TIMEOUT_TIME);
            }
            catch (Rk2MobException exp)
            {
                logger.Info(string.Format("[IosReceiver]iOS通信モジュールの排他資源の取得に失敗しました = {0}", exp.Message));
                // On failure the link is closed and disposed here, so CloseOpenAsSetting should
                // follow only a true result.
                mobileLinkForSetting.Close();
                mobileLinkForSetting.Dispose();
                // Both a busy device and any other link error return false.
                if (exp.ErrorDetail == Rk2MobException.EnumError.BusyDeviceExists )
                {
                    // 受信状態中
                    return false;
                }

                return false;
            }

            logger.Info("[IosReceiver]iOS通信モジュールの排他資源を取得しました");
            return true;
        }

        /// <summary>
        /// OpenAsSetting()を終了する
        /// </summary>
        public void CloseOpenAsSetting()
        {
            // Releases the resource taken by a successful CanOpenAsSetting.
            mobileLinkForSetting.Close();
            mobileLinkForSetting.Dispose();
            logger.Info("[IosReceiver]iOS通信モジュールの排他資源を開放しました");
        }
        #endregion

        #region IDisposable メンバ

        /// <summary>
        /// 破棄処理
        /// </summary>
        public void Dispose()
        {
            // After the connector has been cleared, a further call returns at once.
            if (iosConnector == null)
            {
                return;
            }
            // Unlike StopReceive, this leaves the handlers attached, and the field is cleared
            // afterward.
            iosConnector.Close();
            iosConnector.Dispose();
            iosConnector = null;
        }

        #endregion

    }

    /// <summary>
    /// iOS通信モジュール イベント呼び出し時のパラメータ
    /// </summary>
    public class IosEventArgs : EventArgs
    {
        /// <summary>
        /// 要求メモ情報
        /// </summary>
        public RequestIosMemos RequestMemos { get; set; }

        /// <summary>
        /// 要求ファイル格納先
        /// </summary>
        public string RequestTempDir { get; set; }

        /// <summary>
        /// 応答ファイル格納先
        /// </summary>
        public string ResponseTempDir { get; set; }

        /// <summary>
        /// Set when the event reports a failure. The raising code then leaves the folder and memo
        /// fields unset.
        /// </summary>
        public Exception OriginalException { get; set; }
    }

    /// <summary>
    /// iOS通信モジュールのスロー例外
    /// </summary>
    public class IosReceiverException : Exception
    {
        /// <summary>
        /// メッセージと内部例外を指定したコンストラクタ
        /// </summary>
        /// <param name="msg">エラーメッセージ</param>
        /// <param name="ex">内部例外</param>
        public IosReceiverException(string msg, Exception ex) : base(msg, ex) { }
    }

    /// <summary>
    /// Passed as OriginalException when a send fails with a disconnect error, so handlers can tell
    /// a lost device from other failures.
    /// </summary>
    public class IosDisConnectException : Exception
    {
        /// <summary>
        /// メッセージと内部例外を指定したコンストラクタ
        /// </summary>
        /// <param name="msg">エラーメッセージ</param>
        /// <param name="ex">内部例外</param>
        public IosDisConnectException(string msg, Exception ex) : base(msg, ex) { }
    }
}
