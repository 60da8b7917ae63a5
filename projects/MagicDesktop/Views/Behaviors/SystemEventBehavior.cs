/*
 * Guards Windows logoff and shutdown, and reacts to session switches, for the window this behavior
 * is attached to. The constructor passes the instance and esweep to
 * CommunicationProxyAttribute.Construction. OnAttached subscribes two handlers to the static
 * SystemEvents events, and OnDetaching removes them before calling LeaveEventListener. Session
 * ending is vetoed while the FILE_EDITING_LIST global value holds entries, or when projects are
 * displayed and the user declines. A session switch either shuts the application down or is
 * forwarded through CommunicationProxy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using System.Reflection;
using System.Windows;
using System.Windows.Interactivity;
using Microsoft.Win32;
using _selmeTro.Common.Wpf.Utility;
using selmeTro.Common.Library.Utility;
using _Application.Resource.Properties;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;

namespace Desktop.Views.Behaviors
{
    /// <summary>
    /// システムイベントのビヘイビア
    /// </summary>
    public class SystemEventBehavior : Behavior<Window>
    {
        /// <summary>
        /// ロギングユーティリティ
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// イベントの解除とライフサイクルをもたせる
        /// </summary>
        private EventSweep esweep = new EventSweep();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SystemEventBehavior()
        {
            CommunicationProxyAttribute.Construction(this, esweep);
        }
        /// <summary>
        /// ビヘイビアのアタッチ
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            SystemEvents.SessionEnding += new SessionEndingEventHandler(this.SessionEndingEventHandler);
            SystemEvents.SessionSwitch += new SessionSwitchEventHandler(this.SessionSwitchEventHandler);
        }

        /// <summary>
        /// ビヘイビアのデタッチ
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removal with a new delegate works because delegates compare equal on target and
            // method; without it the static SystemEvents events would keep this behavior and its
            // window reachable after detach.
            SystemEvents.SessionEnding -= new SessionEndingEventHandler(this.SessionEndingEventHandler);
            SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(this.SessionSwitchEventHandler);

            esweep.LeaveEventListener();
        }

        /// <summary>
        /// セッション終了イベント処理
        /// </summary>
        private void SessionEndingEventHandler(object sender, SessionEndingEventArgs e)
        {
            logger.Info(String.Format("[SystemEventBehavior]SessionEndingEventHandler Reason={0}", e.Reason));

            Dictionary<string, string> forEditingList = null;
            if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.FILE_EDITING_LIST))
            {
                // Read with as, so a value of another type leaves the list null and falls through
                // to the project-count branch.
                forEditingList = GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.FILE_EDITING_LIST) as Dictionary<string, string>;
            }

            // 編集中のファイルがある場合
            if (null != forEditingList && 0 < forEditingList.Count)
            {
                logger.Info("[SystemEventBehavior]SessionEndingEventHandler:Ediing file(s).");
                StringBuilder builder = new StringBuilder();
                // Each value goes on its own line, so for two entries the W00024 message receives
                // both values separated by line breaks.
                foreach (string value in forEditingList.Values.ToList())
                {
                    builder.AppendLine(value);
                }
                string message = String.Format(Resource.W00024, builder.ToString());
                MessageBox.Show(message, "Magic Desktop", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Editing in progress always vetoes the session end; the dialog offers only OK, so
                // the user cannot let it continue from here.
                e.Cancel = true;
            }
            // 編集中のファイルがない場合
            else
            {
                int displayedProjectCount = 0;
                if (GlobalVariableManager.Instance.ContainsKey(GlobalVariableKeyEnum.DISPLAYED_PROJECT_COUNT))
                {
                    displayedProjectCount = (int)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.DISPLAYED_PROJECT_COUNT);
                }
                // A zero or absent count lets the session end without asking; a count of 3, for
                // example, shows the Yes/No warning, which defaults to No.
                if (0 < displayedProjectCount)
                {
                    MessageBoxResult check = MessageBox.Show(Resource.W00023, "Magic Desktop", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
                    if (check == MessageBoxResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
        /// <summary>
        /// セッション切り替えイベント処理
        /// </summary>
        private void SessionSwitchEventHandler(object sender, SessionSwitchEventArgs e)
        {
            logger.Info(String.Format("[SystemEventBehavior]SessionSwitchEventHandler Reason={0}", e.Reason));

            // Windows8の場合、指定のイベントでアプリケーション終了
            if ((EnvironmentUtility.IsWindows8() == true) && (e.Reason == SessionSwitchReason.ConsoleDisconnect))
            {
                Application.Current.Shutdown();
            }
            else
            {
                // BeginInvoke queues the post on the dispatcher instead of running it inside the
                // SystemEvents callback, and passes the original event args along.
                Livet.DispatcherHelper.BeginInvoke(() =>
                {
                    CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.DXPLATOOLSKEIHENEEDED, e);
                });
            }
        }
    }
}
