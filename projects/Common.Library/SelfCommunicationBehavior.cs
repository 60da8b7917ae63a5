/*
 * WPF behavior that lets a window receive file paths through an ApplicationCommunicator. Attaching
 * records the window's dispatcher as the UI dispatcher and hooks Loaded, where the communicator is
 * created with ReceiveAction as its message callback. ReceiveAction splits the message on '|'. It
 * either posts several existing files for import or hands one existing path to MemoPathString,
 * running both on the UI thread through the dispatcher. The communicator lives in a static field,
 * so each window load replaces the previous one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using _selmeTro.Common.Wpf.Utility;
using Livet;
using log4net;
using TELDANEX.Raku2.Communication;
using TELDANEX.Raku2.Communication.Entities;
using TELDANEX.Raku2.Communication.Events;
using System.Windows.Interactivity;
using _selmeTro.Common.Wpf.Manager;

namespace Common.Library
{
    public class SelfCommunicationBehavior : Behavior<Window>
    {
        #region DependencyProperty定義

        /// <summary>
        /// Bindable target for a received single path; it defaults to empty and is set on the UI
        /// thread so bindings can react.
        /// </summary>
        public static readonly DependencyProperty MemoPathStringProperty =
            DependencyProperty.Register("MemoPathString", typeof(string), typeof(SelfCommunicationBehavior), new PropertyMetadata(string.Empty));

        public string MemoPathString
        {
            get { return (string)GetValue(MemoPathStringProperty); }
            set { SetValue(MemoPathStringProperty, value); }
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// Static, so it is shared by every instance of this behavior; it also keeps the
        /// communicator and its callback referenced after Loaded returns.
        /// </summary>
        private static ApplicationCommunicator appCommunicator;

        #endregion
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly EventSweep esweep = new EventSweep();

        #region コンストラクタ
        public SelfCommunicationBehavior()
        {
            CommunicationProxyAttribute.Construction(this, esweep);
        }
        #endregion

        #region overrideメソッド

        protected override void OnAttached()
        {
            // Stored before the communicator exists, since ReceiveAction posts all UI work through
            // DispatcherHelper.UIDispatcher.
            DispatcherHelper.UIDispatcher = this.Dispatcher;
            base.OnAttached();

            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            this.AssociatedObject.Closed += AssociatedObject_Closed;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            this.AssociatedObject.Closed -= AssociatedObject_Closed;
        }
        #endregion

        #region private メソッド

        private void AssociatedObject_Closed(object sender, EventArgs e)
        {
            base.OnDetaching();
        }

        private void AssociatedObject_Loaded(
            object sender
          , RoutedEventArgs e)
        {
            // Both user and target are the Viewer client type with no target path, and
            // ReceiveAction checks for a Viewer sender before acting.
            var info = new ApplicationCommunicatorInfo
            {
                user = Rk2ComClientType.Viewer,
                target = Rk2ComClientType.Viewer,
                targetPath = null,
                ReceivedMessageAction = new ReceivedMessageEventHandler(ReceiveAction)
            };

            appCommunicator = new ApplicationCommunicator(info);
        }

        private Rk2ComResult ReceiveAction(ClientInfo sender, object result)
        {
            logger.Info("[SelfCommunicationBehavior]ReceiveAction Start");
            var ret = new Rk2ComResult();
                              
            // Messages from other client types skip all handling and return a result with neither
            // Value nor Error set by this method.
            if (sender.Type == Rk2ComClientType.Viewer)
            {
                // メモ受信
                try
                {
                    string[] delimiter = { "|" };
                    // RemoveEmptyEntries drops blanks, so "a.pdf||b.jpg" yields two paths and a
                    // message with no '|' yields one.
                    var memoPaths = new List<string>(result.ToString().Split(delimiter, StringSplitOptions.RemoveEmptyEntries));

                    // Two or more entries take the import path; a single entry is treated as one
                    // path to show.
                    if (memoPaths.Count > 1)
                    {
                        memoPaths.RemoveAll(o =>
                        {
                            logger.Info(string.Format("[SelfCommunicationBehavior]ReciveAction \"{0}\" not exist", o));
                            // Paths whose files are missing are dropped; if none remain, nothing
                            // is posted and Value is left unset.
                            return !File.Exists(o);
                        });

                        if (memoPaths.Count > 0)
                        {
                            logger.Info("[SelfCommunicationBehavior]ReciveAction Dispatcher.Invoke");
                            // Invoke is synchronous, so the IMPORT_FILES message is posted on the
                            // UI thread before Value is set and the result returned.
                            DispatcherHelper.UIDispatcher.Invoke((Action)(() =>
                            {
                                //jpg・pdf表示処理
                                CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.IMPORT_FILES, "filePathImport", memoPaths);
                            }));
                            ret.Value = true;
                        }
                    }
                    else if(System.IO.File.Exists(result.ToString()))
                    {
                        logger.Info("[SelfCommunicationBehavior]ReciveAction Dispatcher.Invoke");
                        // メモ再表示
                        string replayPath = string.Copy(result.ToString());
                        DispatcherHelper.UIDispatcher.Invoke((Action<string>)(folderPath =>
                        {
                            MemoPathString = folderPath;
                        }), replayPath);

                        ret.Value = true;
                    }
                    else
                    {
                        logger.Info(string.Format("[SelfCommunicationBehavior]ReciveAction \"{0}\" not exist", result));
                    }
                }
                catch (Exception e)
                {
                    logger.Error("[SelfCommunicationBehavior]メモ受信で失敗しました。", e);
                    // Failures are logged and returned in Error rather than thrown back to the
                    // communicator.
                    ret.Error = e;
                }
            }
            logger.Info("[SelfCommunicationBehavior]ReceiveAction End");
            return ret;
           
        }

        #endregion
    }
}
