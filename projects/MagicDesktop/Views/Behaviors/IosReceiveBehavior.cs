/*
 * Keeps an iOS receiver running for a window and turns each batch of memos it delivers into files
 * for the desktop to load. Attaching subscribes to the receiver's events and retries StartReceive
 * every 3000 ms until it reports Ok. A session lock or disconnect stops receiving, an unlock or
 * reconnect starts it again, and a "close" reset message restarts it. A received batch is checked
 * against the material limit, written into a temporary folder on the UI thread and answered with a
 * per-memo completion response; that folder is deleted once IosMemoLoaded has seen every written
 * file. Failures are mapped to resource-keyed dialogs, and one closable toast reports when
 * receiving is not possible.
 */
namespace Desktop.Views.Behaviors
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Interactivity;

    using _selmeTro.Common.Wpf.Manager;
    using _selmeTro.Common.Wpf.Utility;

    using Common.Library;
    using Common.Library.Enums;
    using Common.Library.Ios;

    using Livet;
    using log4net;
    using Microsoft.Win32;
    using Dorbetra.Common.Library;
    using Dorbetra.Common.Library.Ios;
    using _Application.Resource.Properties;

    /// <summary>
    /// iOS接続状態を制御する
    /// </summary>
    public class IosReceiveBehavior : Behavior<Window>
    {
        #region constant

        /// <summary>
        /// 通信間隔時間
        /// </summary>
        private static readonly int IOS_RECEIVER_INTERVAL = 3000;

        /// <summary>
        /// ログ
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion constant

        /// <summary>
        /// SendFilesDirectoryプロパティ
        /// </summary>
        public static readonly DependencyProperty SendFilesDirectoryProperty = DependencyProperty.Register(
            "SendFilesDirectory",
            typeof(string),
            typeof(IosReceiveBehavior),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// イベント破棄
        /// </summary>
        private EventSweep esweep = new EventSweep();

        /// <summary>
        /// 遅延実行タイマー
        /// </summary>
        private DelayTimer delayTimer = new DelayTimer();

        /// <summary>
        /// iOS受信
        /// </summary>
        private IosReceiver iosReceiver;

        /// <summary>
        /// 送信ファイルのみ
        /// </summary>
        private Dictionary<string, string> sourceFiles;

        /// <summary>
        /// 素材最大数
        /// </summary>
        private int materialMax;

        /// <summary>
        /// 送信元ディレクトリ
        /// </summary>
        private string tmpDir;

        /// <summary>
        /// true：正常に受信スタートした場合
        /// false：受信エラーまたは切断等で受信開始しなかった場合
        /// </summary>
        private bool isStartReceive = false;

        /// <summary>
        /// Ios受信イベント引数
        /// </summary>
        private IosEventArgs iosEventArgs;

        /// <summary>
        /// true：トーストポップアップを表示済の場合
        /// false：トーストポップアップを非表示の場合
        /// </summary>
        private bool isDisplayToast = false;

        /// <summary>
        /// true：Reset時に動作を中断する
        /// false：上記以外の場合
        /// </summary>
        private bool resetReceive = false;

        /// <summary>
        /// true：受信処理を開始済の場合
        /// false：上記以外の場合
        /// </summary>
        private bool isReceiving = false;

        /// <summary>
        /// Initializes a new instance of the IosReceiveBehavior class
        /// </summary>
        public IosReceiveBehavior()
        {
            // Hands this instance and the event sweeper to
            // CommunicationProxyAttribute.Construction. The three methods below tagged with
            // CommunicationProxy take the messages keyed IosReceiveReset, IosMemoLoaded and
            // SessionSwitch.
            CommunicationProxyAttribute.Construction(this, this.esweep);
            var config = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CONFIG_ENTITY) as EntityConfig;
            // The limit is read once here. IosReceived compares it against the current material
            // count plus the number of incoming memos.
            this.materialMax = config.MaterialMax;
            // Seeds the shared connect flag with false. IosStopped shows the cannot-receive toast
            // only while this global flag is false.
            GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.GLOBAL_IOS_CONNECT, false);
        }

        /// <summary>
        /// 送信ファイルの出力先Directory
        /// </summary>
        public string SendFilesDirectory
        {
            get { return (string)this.GetValue(SendFilesDirectoryProperty); }
            set { this.SetValue(SendFilesDirectoryProperty, value); }
        }

        #region 親Windowに対してのイベント紐付け

        /// <summary>
        /// 親Windowに紐づいた時に実行される処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // A new receiver is created on each attach; StartReceive then wires its events and
            // begins the start attempts.
            this.iosReceiver = new IosReceiver();
            this.StartReceive();
        }

        /// <summary>
        /// 親Windowから切り離されたときに実行される処理
        /// </summary>
        protected override void OnDetaching()
        {
            // Unsubscribes from the receiver and stops it before the sweeper releases its
            // listeners and the timer is disposed.
            base.OnDetaching();
            this.StopReceive();
            this.esweep.LeaveEventListener();
            this.delayTimer.Dispose();
        }

        /// <summary>
        /// Control.UnLoed Handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            this.esweep.LeaveEventListener();
            this.delayTimer.Dispose();
        }

        /// <summary>
        /// 通信・iOSReceiveReset
        /// </summary>
        /// <param name="sender">メッセージ送信元インスタンス</param>
        /// <param name="e">引数</param>
        [CommunicationProxy(CommunicationKeyEnum.IosReceiveReset)]
        public void IosReceiveReset(object sender, MessageReceiveEventArgs e)
        {
            // Only the "close" message triggers a reset. resetReceive is set after the restart, so
            // the next ToastPopup call is swallowed once instead of showing the cannot-receive
            // toast.
            if (e.Message == "close")
            {
                this.RestartReceive();
                this.resetReceive = true;
            }
        }

        #endregion

        #region iosReceiver

        /// <summary>
        /// 受信開始
        /// </summary>
        private void StartReceive()
        {
            logger.Info("[IosReceiveBehavior]StartReceive");
            // Guards against double subscription: a second StartReceive while already receiving,
            // for example from SessionSwitch, would otherwise attach every handler twice.
            if (this.isReceiving)
            {
                return;
            }

            this.isReceiving = true;
            this.iosReceiver.Connected += new EventHandler(this.IosConnected);
            this.iosReceiver.Received += new EventHandler<IosEventArgs>(this.IosReceived);
            this.iosReceiver.Completed += new EventHandler<IosEventArgs>(this.IosCompleted);
            this.iosReceiver.ErrorOccured += new EventHandler<IosEventArgs>(this.IosError);
            this.iosReceiver.Started += new EventHandler(this.IosStarted);
            this.iosReceiver.Stopped += new EventHandler(this.IosStopped);

            // Every 3000 ms, IntervalReceiveAction tries to start the receiver. isStartReceive
            // keeps the latest outcome (true only for Ok), and the lambda returns its negation to
            // TimerUtility.IntervalAction.
            TimerUtility.IntervalAction(IOS_RECEIVER_INTERVAL, () => {
                this.isStartReceive = this.IntervalReceiveAction();
                return !this.isStartReceive;
            });
        }

        /// <summary>
        /// 受信停止
        /// </summary>
        private void StopReceive()
        {
            logger.Info("[IosReceiveBehavior]StopReceive");
            // isStartReceive is left unchanged, so IosStarted and IosStopped still see the outcome
            // of the last start attempt.
            this.isReceiving = false;
            if (this.iosReceiver != null)
            {
                // Removing with a new delegate works because delegates to the same method on the
                // same instance compare equal.
                this.iosReceiver.Connected -= new EventHandler(this.IosConnected);
                this.iosReceiver.Received -= new EventHandler<IosEventArgs>(this.IosReceived);
                this.iosReceiver.Completed -= new EventHandler<IosEventArgs>(this.IosCompleted);
                this.iosReceiver.ErrorOccured -= new EventHandler<IosEventArgs>(this.IosError);
                this.iosReceiver.Started -= new EventHandler(this.IosStarted);
                this.iosReceiver.Stopped -= new EventHandler(this.IosStopped);
                this.iosReceiver.StopReceive();
            }
        }

        /// <summary>
        /// 受信リスタート
        /// </summary>
        private void RestartReceive()
        {
            logger.Info("[IosReceiveBehavior]RestartReceive");
            // Stopping first clears isReceiving, which lets StartReceive pass its guard and
            // subscribe again.
            this.StopReceive();
            this.StartReceive();
        }

        /// <summary>
        /// インターバル受信アクション
        /// </summary>
        /// <returns>
        /// true：処理を終了する
        /// false：処理を継続する
        /// </returns>
        private bool IntervalReceiveAction()
        {
            // Three outcomes: Ok ends the attempts and posts an "Ok" status text, Error is retried
            // silently, and any other status is retried and raises the cannot-receive toast.
            IosReceiver.ReceiveStatus startReceiveResult = this.iosReceiver.StartReceive();
            if (startReceiveResult == IosReceiver.ReceiveStatus.Ok)
            {
                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.IosStatusText, "Ok");
                return true;
            }
            else if (startReceiveResult == IosReceiver.ReceiveStatus.Error)
            {
                return false;
            }

            this.ToastPopup();
            return false;
        }

        /// <summary>
        /// 受信エラー
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">IOS受信イベント引数</param>
        private void IosError(object sender, IosEventArgs e)
        {
            this.SelectErrorMessage(e.OriginalException);
        }

        /// <summary>
        /// エラーメッセージを選択し、ダイアログを表示
        /// </summary>
        /// <param name="ex">例外</param>
        private void SelectErrorMessage(Exception ex)
        {
            logger.Error("iOS通信モジュールでエラーが発生: " + ex.StackTrace);
            // The checks run in order and the first matching type picks the message key; anything
            // unmatched falls through to IOS_ERROR_UNKNOWN at the end.
            if (ex is IosReceiverException)
            {
                this.ShowMessage("IOS_ERROR_COMMUNICATION", ex);
                return;
            }

            if (ex is IosDisConnectException)
            {
                this.ShowMessage("IOS_WARNING_DISCONNECT", ex);
                return;
            }

            if (ex is OutOfMemoryException)
            {
                this.ShowMessage("IOS_WARNING_INSUFFICIENT_DISK_MEMORY", ex);
                return;
            }

            // Access and IO failures put the path from LastDirectoryFile into the message. For
            // access failures, the IsDirectory flag chooses between the directory wording and the
            // file wording.
            if (ex is UnauthorizedAccessException)
            {
                if (LastDirectoryFile.Instance().IsDirectory)
                {
                    this.ShowMessage("IOS_WARNING_UNAUTHORIZED_DIRECTORY", LastDirectoryFile.Instance().LastPath(), ex);
                    return;
                }

                this.ShowMessage("IOS_WARNING_UNAUTHORIZED_FILE", LastDirectoryFile.Instance().LastPath(), ex);
                return;
            }

            if (ex is IOException || ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                this.ShowMessage("IOS_WARNING_IOEXCEPTION_OCCURED", LastDirectoryFile.Instance().LastPath(), ex);
                return;
            }

            if (ex is JpgMakerUnSupportFileException)
            {
                this.ShowMessage("IOS_WARNING_INPUT_UNSUPPORTED_FILE", ex);
                return;
            }

            if (ex is JpgMakerUnSupportPdfException)
            {
                this.ShowMessage("IOS_INFO_INPUT_UNSUPPORTED_PDF", ex);
                return;
            }

            if (ex is InvalidXmlException)
            {
                this.ShowMessage("IOS_INVALID_DATA", ex);
                return;
            }

            this.ShowMessage("IOS_ERROR_UNKNOWN", ex);
        }

        /// <summary>
        /// 受信開始
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">Ios受信イベント引数</param>
        private void IosStarted(object sender, EventArgs e)
        {
            logger.Info("[IosReceiveBehavior]IosStarted");

            // The toast is withdrawn only after a successful start. IosRemoveToast is posted only
            // when the global toast list actually contains IOS_INFO_CANNOT_RECEIVE, and
            // isDisplayToast is cleared so the toast can be shown again later.
            if (this.isStartReceive)
            {
                List<string> list = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOAST_POP_UP_LIST);
                string finded = list.Find((string key) => key == "IOS_INFO_CANNOT_RECEIVE");
                if (finded != null)
                {
                    this.isDisplayToast = false;
                    logger.Info("[IosReceiveBehavior]トーストポップアップは消去");
                    DispatcherHelper.BeginInvoke(() => CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.IosRemoveToast, "IOS_INFO_CANNOT_RECEIVE"));
                }
            }
        }

        /// <summary>
        /// 受信停止
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">Ios受信イベント引数</param>
        private void IosStopped(object sender, EventArgs e)
        {
            logger.Info("[IosReceiveBehavior]IosStopped");

            // The cast expects GLOBAL_IOS_CONNECT to hold a bool, which the constructor seeds with
            // false. While it is true, a stop raises no toast.
            var isIosConnect = (bool)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.GLOBAL_IOS_CONNECT);
            if (isIosConnect)
            {
                return;
            }

            // Only a stop after a successful start warns the user; a receiver that never started
            // is reported by IntervalReceiveAction instead.
            if (this.isStartReceive)
            {
                this.ToastPopup();
            }
        }

        /// <summary>
        /// トーストポップアップ処理を行う
        /// </summary>
        private void ToastPopup()
        {
            // resetReceive is a one-shot flag set by IosReceiveReset. The first toast request
            // after it is dropped and the flag cleared, so later requests show the toast again.
            if (this.resetReceive)
            {
                // リセット直後のIosStoppedは通知を行わないように考慮
                logger.Info("[IosReceiveBehavior]リセット直後のためトーストポップアップは非表示");
                this.resetReceive = false;
                return;
            }

            // isDisplayToast prevents a second post while this behavior has the toast up.
            if (this.isDisplayToast)
            {
                return;
            }

            // The global toast list is also checked, so no duplicate is posted when the key is
            // already listed, no matter who posted it.
            List<string> list = GlobalVariableManager.Instance.GetValue<List<string>>(GlobalVariableKeyEnum.TOAST_POP_UP_LIST);
            var finded = list.Find((string key) => key == "IOS_INFO_CANNOT_RECEIVE");
            if (finded == null)
            {
                this.isDisplayToast = true;
                // The toast stays until the user closes it (IsAutoRemove false, with a close
                // button). It is posted asynchronously through the UI dispatcher.
                var entity = new ToastPopupEntity
                {
                    ResourceKey = "IOS_INFO_CANNOT_RECEIVE",
                    IsAutoRemove = false,
                    IsCloseButton = true,
                };
                logger.Info("[IosReceiveBehavior]トーストポップアップを表示");
                DispatcherHelper.BeginInvoke(() => CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.IosViewToast, entity));
            }
        }

        /// <summary>
        /// 接続開始
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">IOSの通信で使おうとしているEventArgsが飛んでくる</param>
        private void IosConnected(object sender, EventArgs e)
        {
            logger.Info("[IosReceiveBehavior]IosConnected");
        }

        /// <summary>
        /// 受信完了
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">IOSの通信で使おうとしているEventArgsが飛んでくる</param>
        private void IosReceived(object sender, IosEventArgs e)
        {
            logger.Info("[IosReceiveBehavior]IosReceived");
            // Stored in a field because SendComplete reads the request memos from iosEventArgs
            // instead of taking them as a parameter.
            this.iosEventArgs = e;

            try
            {
                // 実体を作る前に後処理予約する
                this.tmpDir = IOHelper.CreateTempDir("ios", "tmp");

                RequestIosMemos requests = e.RequestMemos;
                // Example: with 95 materials open, 10 incoming memos and a limit of 100, the total
                // of 105 exceeds 100 and the batch is rejected; 90 plus 10 equals the limit and is
                // accepted.
                var items = GlobalVariableManager.Instance.GetValue<int>(GlobalVariableKeyEnum.MATERIAL_MEMOS_COUNT);
                logger.Info($"[IosReceiveBehavior]現在のすべての素材数 = {items}");
                logger.Info($"[IosReceiveBehavior]iOSから連携された素材数 = {requests.Memos.Count}");
                logger.Info($"[IosReceiveBehavior]素材最大数 = {this.materialMax}");

                if ((items + requests.Memos.Count) > this.materialMax)
                {
                    // 最大数を超えるようであればResultを設定しエラーを通知
                    this.SendFailed(e);
                    // The rejection is answered first, so iOS gets a completion with every memo
                    // marked INTERNAL_SERVER_ERROR. Then W00007 is shown with the limit as its
                    // format argument.
                    this.ShowMessage("W00007", this.materialMax.ToString(), new Exception("iOS素材最大数エラー"));
                    return;
                }

                // Records that the materials about to open come from iOS; IosMemoLoaded reads this
                // flag to decide whether to ignore a notice.
                GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MATERIAL_WINDOW_CREATOR, MaterialWindowCreatorEnum.CreateByIos);

                // Writes the memos as files into the temporary folder. When the folder ends up
                // empty, sourceFiles and SendFilesDirectory are left untouched.
                Action<string> fromFile = (path) => {
                    requests.ToFiles(path);

                    // ファイルが存在しない,不正データ,powerpoint非対応等でファイルがなくなってしまうリクエストがある
                    string[] files = Directory.GetFiles(path);
                    logger.Info($"[IosReceiveBehavior]iOSから連携されたファイル数 = {files.Length}");
                    if (files.Length == 0)
                    {
                        return;
                    }

                    this.SetDictionary(files);
                    // sourceFiles is filled before the folder is published through
                    // SendFilesDirectory.
                    this.SendFilesDirectory = path;
                };

                // Invoke runs the action synchronously on the UI thread, because
                // SendFilesDirectory is a dependency property owned by that thread. The completion
                // below is therefore sent only after the files exist.
                DispatcherHelper.UIDispatcher.Invoke(fromFile, this.tmpDir);
                this.SendComplete();
            }
            catch (Exception ex)
            {
                // Any failure before completion is shown to the user and then answered as a failed
                // batch, which also removes both temporary folders.
                this.SelectErrorMessage(ex);
                this.SendFailed(e);
            }
        }

        /// <summary>
        /// 全メモをエラーとして完了通知し、受信の一時フォルダを削除する
        /// </summary>
        private void SendFailed(IosEventArgs e)
        {
            // Every memo is overwritten with INTERNAL_SERVER_ERROR, whatever its earlier result.
            foreach (var m in e.RequestMemos.Memos)
            {
                m.Result = ResponseMemoContent.ResultTypes.INTERNAL_SERVER_ERROR;
            }

            this.SendComplete();
            // Both the receiver's request folder and this behavior's folder are removed at once,
            // since no file from this batch will be loaded.
            IOHelper.DeleteLocalDirectory(e.RequestTempDir);
            IOHelper.DeleteLocalDirectory(this.tmpDir);
        }

        /// <summary>
        /// 完了通知
        /// </summary>
        private void SendComplete()
        {
            logger.Info("[IosReceiveBehavior]iOSに完了通知を送信します");
            try
            {
                // Uses the event stored by IosReceived, so SendComplete must run after IosReceived
                // has set iosEventArgs.
                RequestIosMemos requestIosMemos = this.iosEventArgs.RequestMemos;
                var memoFactory = new MemoFactory();
                ResponseIosMemo response = memoFactory.CreateResponseIosMemo();
                response.DeviceId = requestIosMemos.DeviceId;

                // The response carries one entry per request memo, copying its Result and MemoId
                // in the same order.
                foreach (RequestIosMemo requestMemo in requestIosMemos.Memos)
                {
                    ResponseMemoContent responseMemo = new ResponseMemoContent();
                    responseMemo.Result = requestMemo.Result;
                    responseMemo.MemoId = requestMemo.MemoId;
                    response.Memos.Add(responseMemo);
                }
                // Completion is sent before any per-memo error is raised, so iOS gets its answer
                // even when a memo failed.
                this.iosReceiver.Complete(response);
                // Scans the memos in order and rethrows the LastException of the first memo that
                // has one. The throw leaves the loop, so at most one memo error is shown per
                // batch, through the catch below.
                foreach (RequestIosMemo requestMemo in requestIosMemos.Memos)
                {
                    // 単発のみのエラーチェック
                    Exception exceptionLog = null;
                    if (requestMemo.HasException)
                    {
                        exceptionLog = requestMemo.LastException;
                    }

                    // 回収したエラーを再通知
                    if (exceptionLog != null)
                    {
                        throw exceptionLog;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are shown but not rethrown, so IosReceived and SendFailed never see
                // them.
                this.SelectErrorMessage(ex);
            }
        }

        /// <summary>
        /// 完了通知後処理
        /// </summary>
        /// <param name="sender">イベント元object</param>
        /// <param name="e">Ios受信イベント引数</param>
        private void IosCompleted(object sender, IosEventArgs e)
        {
            logger.Info("[IosReceiveBehavior]IosCompleted");
            // Once iOS has been answered, the receiver's request and response folders are deleted.
            // The behavior's own folder waits for IosMemoLoaded.
            IOHelper.DeleteLocalDirectory(e.RequestTempDir);
            IOHelper.DeleteLocalDirectory(e.ResponseTempDir);
        }

        /// <summary>
        /// 送信ファイル情報を設定する
        /// </summary>
        /// <param name="files">送信ファイル</param>
        private void SetDictionary(string[] files)
        {
            // A fresh dictionary replaces any previous batch. Key and value are both the full
            // path, and only the keys are read.
            this.sourceFiles = new Dictionary<string, string>();
            foreach (string file in files)
            {
                this.sourceFiles.Add(file, file);
            }
        }

        /// <summary>
        /// 素材読み込み完了
        /// </summary>
        /// <param name="sender">メッセージ送信者</param>
        /// <param name="e">付加情報</param>
        [CommunicationProxy(CommunicationKeyEnum.IosMemoLoaded)]
        public void IosMemoLoaded(object sender, MessageReceiveEventArgs e)
        {
            string msg = e.Message;
            // The message is a file path; without a tracked batch there is nothing to match it
            // against.
            if (msg == null || this.sourceFiles == null)
            {
                return;
            }

            var materialCreator = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MATERIAL_WINDOW_CREATOR);
            // Skips the notice when the materials were not opened from iOS and nothing is pending.
            if ((MaterialWindowCreatorEnum)materialCreator != MaterialWindowCreatorEnum.CreateByIos && this.sourceFiles.Count == 0)
            {
                return;
            }

            // Unknown paths are ignored, and each tracked file is removed once. Example: with
            // three files tracked, the third notice empties the dictionary and schedules the
            // folder deletion.
            if (this.sourceFiles.ContainsKey(msg))
            {
                logger.Info($"[IosReceiveBehavior]送信ファイル = {e.Message} の処理完了");
                this.sourceFiles.Remove(msg);
            }

            // This also runs on every later notice while the dictionary stays empty and the
            // creator is still CreateByIos, scheduling the deletion again.
            if (this.sourceFiles.Count == 0)
            {
                logger.Info("[IosReceiveBehavior]送信ファイルすべてが処理完了しました");
                this.DeleteTmpDirs();
            }

            // 未処理な通知ファイルをログ表示する
            foreach (string unProcessFile in this.sourceFiles.Keys)
            {
                logger.Info($"[IosReceiveBehavior]未処理ファイル = {unProcessFile}");
            }
        }

        /// <summary>
        /// 一時ディレクトリを削除する
        /// </summary>
        private void DeleteTmpDirs()
        {
            // Waits 1000 ms before deleting, and reads tmpDir when the delay ends, not when it is
            // scheduled.
            TimerUtility.DelayAction(1000, () => {
                logger.Info($"[IosReceiveBehavior]一時ディレクトリを削除します={this.tmpDir}");
                IOHelper.DeleteLocalDirectory(this.tmpDir);
            });
        }

        /// <summary>
        /// エラーダイアログを表示する
        /// </summary>
        /// <param name="messageKey">メッセージキー</param>
        /// <param name="ex">Exception</param>
        private void ShowMessage(string messageKey, Exception ex)
        {
            // Only the exception message is logged. The dialog shows the resource text for
            // messageKey with a single Ok button.
            logger.Error(ex.Message);
            MDCommonDialog.ShowDialog(
                messageKey,
                MDCommonDialog.DialogButtonType.Ok,
                (result) => logger.Info("[IosReceiveBehavior]OP:OKボタン押下"),
                null);
        }

        /// <summary>
        /// エラーダイアログを表示する(文言追加)
        /// </summary>
        /// <param name="messageKey">メッセージキー</param>
        /// <param name="ex">Exception</param>
        /// <param name="optionalMessage">オプションメッセージ</param>
        private void ShowMessage(string messageKey, string optionalMessage, Exception ex)
        {
            Type resources = typeof(Resource);
            // messageKey must name a static string property of Resource. Its text is used as a
            // format string with optionalMessage as argument {0}, for example the material limit
            // or the last path.
            PropertyInfo info = resources.GetProperty(messageKey);
            string message = (string)info.GetValue(null, null);
            string addMessage = string.Format(message, optionalMessage);
            logger.Error(ex.Message);

            // Unlike the two-argument overload, this opens the dialog with the already formatted
            // text instead of a resource key.
            MDCommonDialog.OpenDialog(
                addMessage,
                MDCommonDialog.DialogButtonType.Ok,
                (result) => logger.Info("[IosReceiveBehavior]OP:OKボタン押下"));
        }

        /// <summary>
        /// セッション切り替え通知
        /// </summary>
        /// <param name="sender">メッセージ送信元インスタンス</param>
        /// <param name="e">引数</param>
        [CommunicationProxy(CommunicationKeyEnum.SessionSwitch)]
        public void SessionSwitch(object sender, MessageReceiveEventArgs e)
        {
            // Lock and disconnect stop receiving; unlock and connect start it again. Other
            // reasons, such as logon or logoff, are ignored.
            if (e.Parameter is SessionSwitchEventArgs)
            {
                SessionSwitchEventArgs param = (SessionSwitchEventArgs)e.Parameter;
                logger.Info($"[IosReceiveBehavior]SessionSwitch Reason={param.Reason}");

                // 切り替え元（無効）
                if (param.Reason == SessionSwitchReason.ConsoleDisconnect ||
                    param.Reason == SessionSwitchReason.RemoteDisconnect ||
                    param.Reason == SessionSwitchReason.SessionLock)
                {
                    this.StopReceive();
                    return;
                }

                // 切り替え先（有効）
                if (param.Reason == SessionSwitchReason.ConsoleConnect ||
                    param.Reason == SessionSwitchReason.RemoteConnect ||
                    param.Reason == SessionSwitchReason.SessionUnlock)
                {
                    // StartReceive subscribes again and restarts the 3000 ms start attempts,
                    // because StopReceive cleared isReceiving.
                    this.StartReceive();
                }
            }
        }

        #endregion
    }
}
