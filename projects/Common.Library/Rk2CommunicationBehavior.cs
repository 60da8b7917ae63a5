/*
 * Attached to a window, this behavior opens an ApplicationCommunicator when the window loads and,
 * for each Magic-client message naming an existing file, publishes that path through the MsgString
 * dependency property on the UI dispatcher. It then blocks the receiving thread on an auto-reset
 * wait handle. The handle is released from ImageLoaded, a message-bus handler wired in the
 * constructor together with SetImportFiles. ImageLoaded releases it once every path registered by
 * SetImportFiles has been reported back as loaded. While a file is being handled, an entry sits in
 * the global close-cancel task list. Start and end notices go out through a static SSMHelper on
 * load and on detach.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interactivity;
using Common.Library.Enums;
using Livet;
using Livet.Behaviors;
using Livet.Messaging;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using TELDANEX.Raku2.Communication.Events;
using TELDANEX.Raku2.Mobile;
using log4net;
using log4net.Repository.Hierarchy;
using Dorbetra.Common.Library;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

namespace Common.Library
{
    /// <summary>
    /// Hooks the associated window's Loaded and Closed events; the communication channel exists
    /// only between those two events.
    /// </summary>
    public class Rk2CommunicationBehavior : Behavior<Window>
    {
        /// <summary>
        /// Receives each incoming file path, set on the UI thread, so bindings on the window see
        /// it; defaults to an empty string.
        /// </summary>
        public string MsgString
        {
            get { return (string)GetValue(MsgStringProperty); }
            set { SetValue(MsgStringProperty, value); }
        }
        public static readonly DependencyProperty MsgStringProperty = DependencyProperty.Register("MsgString", typeof(string), typeof(Rk2CommunicationBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Static, so every instance shares one communicator; each Loaded replaces it with a new
        /// one.
        /// </summary>
        private static ApplicationCommunicator appCommunicator;
        /// <summary>
        /// Keys are file paths still awaiting a load notice; it stays null until SetImportFiles
        /// supplies at least one path.
        /// </summary>
        private Dictionary<string, string> sourceFiles;
        /// <summary>
        /// Guards SendEnd so the end notice goes out only after a matching SendStart.
        /// </summary>
        private bool IsLoaded = false;
        private static SSMHelper ssmHelpr = new SSMHelper("MagicDesktop", "MagicDesktop.exe");
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Recreated for every received file before the UI call, and signalled from ImageLoaded or
        /// the finally block of ReceiveAction.
        /// </summary>
        private EventWaitHandle eventWaitHandle;
        /// <summary>
        /// Passed to Construction, which registers the attributed handlers of this class with it.
        /// </summary>
        private readonly EventSweep esweep = new EventSweep();

        public Rk2CommunicationBehavior()
        {
            // Wires ImageLoaded and SetImportFiles to their CommunicationProxy keys.
            _selmeTro.Common.Wpf.Manager.CommunicationProxyAttribute.Construction(this, this.esweep);
        }

        protected override void OnAttached()
        {
            // UIスレッドに対して処理をするためにnewして呼ばなければならない函数
            // 関数内でUIスレッドを取得している。
            DispatcherHelper.UIDispatcher = this.Dispatcher;

            base.OnAttached();
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            this.AssociatedObject.Closed += AssociatedObject_Closed;

        }
        /// <summary>
        /// Also reached from Closed, so it can run twice; the first run clears IsLoaded and the
        /// second skips SendEnd, while removing handlers again has no effect.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (this.IsLoaded)
            {
                ssmHelpr.SendEnd();
                logger.Info("ScanSnapManagerに終了通知");
            }
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            this.AssociatedObject.Closed -= AssociatedObject_Closed;
            this.IsLoaded = false;
        }

        void AssociatedObject_Closed(object sender, EventArgs e)
        {
            this.OnDetaching();
        }

        /// <summary>
        /// Sends the start notice before creating the communicator, which identifies this side as
        /// MobileApp and routes received messages to ReceiveAction.
        /// </summary>
        void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.IsLoaded = true;
            ssmHelpr.SendStart();
            ApplicationCommunicatorInfo comInfo = new ApplicationCommunicatorInfo();
            comInfo.user = Rk2ComClientType.MobileApp;
            comInfo.target = Rk2ComClientType.Magic;
            comInfo.targetPath = null;
            comInfo.ReceivedMessageAction = ReceiveAction;

            appCommunicator = new ApplicationCommunicator(comInfo);
        }

        /// <summary>
        /// Messages from non-Magic clients get a default result untouched. For a Magic message
        /// whose text is an existing file, Value becomes true only after the window's processing
        /// signals completion; any exception is logged and returned in Error, not rethrown.
        /// </summary>
        private Rk2ComResult ReceiveAction(ClientInfo sender, object result)
        {
            logger.Info("[Rk2CommunicationBehavior]ReceiveAction Start");
            Rk2ComResult response = new Rk2ComResult();
            if (sender.Type == Rk2ComClientType.Magic)
            {
                // タスク・リストを取得
                var tasks = (List<string>)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.CLOSE_CANCEL_TASK_LIST);
                var taskItem = "[Rk2CommunicationBehavior]ReceiveAction";

                try
                {
                    // タスク・リストに項目を登録
                    tasks.Add(taskItem);
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CLOSE_CANCEL_TASK_LIST, tasks);
                    // The received object is used as a path through ToString; a missing file
                    // leaves Value at its default and nothing waits.
                    if(File.Exists(result.ToString()))
                    {
                        logger.Info("[Rk2CommunicationBehavior]ReciveAction Dispatcher.Invoke");
                        // string.Copy gives the UI callback its own string instance.
                        string receivedPath = string.Copy(result.ToString());

                        // Records this behavior as the creator, which ImageLoaded checks before
                        // accepting completion notices.
                        GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.MATERIAL_WINDOW_CREATOR, MaterialWindowCreatorEnum.Rk2CommunicationBehavior);

                        // 完了通知がInvoke中やその直後に届いても、今回の待機ハンドルに通知されるよう先に作成する
                        eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
                        // Invoke is synchronous, so MsgString is already set when the wait begins.
                        Livet.DispatcherHelper.UIDispatcher.Invoke(new Action<string>((filePath) =>
                        {
                            // ScanSnapManagerからファイルパスを受け取った旨を通知
                            this.MsgString = filePath;
                        }), receivedPath);
                        // MainViewのスタック資料作成処理が完了するまで待機する
                        logger.Info("[Rk2CommunicationBehavior]完了待機");
                        // Blocks this receiving thread until ImageLoaded sees the registered file
                        // set empty.
                        eventWaitHandle.WaitOne();
                        GC.Collect();
                        response.Value = true;
                    }
                }
                catch (Exception e)
                {
                    logger.Error("[Rk2CommunicationBehavior]ファイル受信で失敗しました。", e);
                    response.Error = e;
                    
                }
                finally
                {
                    // Runs on success and failure alike, so the task entry is always withdrawn
                    // again.
                    tasks.Remove(taskItem);
                    GlobalVariableManager.Instance.SetValue(GlobalVariableKeyEnum.CLOSE_CANCEL_TASK_LIST, tasks);
                    // 受信完了
                    if (this.eventWaitHandle != null)
                    {
                        this.eventWaitHandle.Set();
                    }
                }
            }

            logger.Info("[Rk2CommunicationBehavior]完了");
            logger.Info("[Rk2CommunicationBehavior]ReceiveAction End");
            return response;
        }

        /// <summary>
        /// Replaces any earlier set; Dictionary.Add throws ArgumentException if the same path
        /// appears twice.
        /// </summary>
        private void SetDictionary(string[] files)
        {
            this.sourceFiles = new Dictionary<string, string>();

            foreach (string file in files)
            {
                this.sourceFiles.Add(file, file);
            }
        }

        /// <summary>
        /// Takes top-level files only and drops names ending in ".ini" in any case, e.g. ["a.pdf",
        /// "b.INI"] yields ["a.pdf"].
        /// </summary>
        private string[] GetImportFiles(string folder)
        {
            string[] allFiles = Directory.GetFiles(folder);

            var files = new List<string>();

            foreach (string file in allFiles)
            {
                if (!file.ToLower().EndsWith(".ini"))
                {
                    files.Add(file);
                }
            }

            return files.ToArray();
        }

        [CommunicationProxyAttribute(CommunicationKeyEnum.RTF_DOCUMENT_LOADED_NOTIFICATION)]
        public void ImageLoaded(object sender, MessageReceiveEventArgs e)
        {
            var filePath = e.Message as string;
            if (filePath == null || this.sourceFiles == null) return;

            var created = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.MATERIAL_WINDOW_CREATOR);
            // Returns when no creator is stored, or when another creator is stored and nothing is
            // pending; with this behavior as creator it continues even when the set is empty.
            if (created == null || ((MaterialWindowCreatorEnum)created != MaterialWindowCreatorEnum.Rk2CommunicationBehavior && this.sourceFiles.Count == 0)) return;

            if (this.sourceFiles.ContainsKey(filePath))
            {
                logger.Info(string.Format("[Rk2CommunicationBehavior]送信ファイル = {0} の処理完了", e.Message));
                this.sourceFiles.Remove(filePath);
            }

            // Example: two paths registered; the first notice leaves one, the second leaves zero
            // and releases the waiting ReceiveAction.
            if(this.sourceFiles.Count == 0)
            {
                // MainViewのスタック資料作成処理が完了したことを通知
                logger.Info("[Rk2CommunicationBehavior]送信ファイルすべてが処理完了しました");
                this.eventWaitHandle.Set();
            }

            foreach(string key in this.sourceFiles.Keys)
            {
                logger.Info(string.Format("[Rk2CommunicationBehavior]未処理ファイル = {0}", key));
            }
        }

        [CommunicationProxyAttribute(CommunicationKeyEnum.RK2COMM_SET_IMPORT_FILES)]
        public void SetImportFiles(object sender, MessageReceiveEventArgs e)
        {
            // Anything other than a non-empty List<string> is ignored, leaving the previous
            // pending set in place.
            var files = e.Parameter as List<string>;
            if (files == null || files.Count == 0) return;

            this.SetDictionary(files.ToArray());
        }
    }
}
