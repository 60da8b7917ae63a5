/*
 * A Livet message action, attached to a FrameworkElement, that opens or closes the ChildWindow set
 * in its Target property when a DashboardHelpDialogActionMessage arrives. On Open, the message's
 * CallBack is handed to the dialog's view model before the window is shown. Any other message type
 * is ignored.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using Facebook.ViewModels;
using Livet.Messaging;
using Livet.Behaviors.Messaging;

namespace Facebook.Views.Dialog
{
    /// <summary>
    /// ChildWindowを操作するメッセージアクションです
    /// </summary>
    class ChildWindowInteractionMessageAction : InteractionMessageAction<FrameworkElement>
    {
        /// <summary>
        /// Target accepts any object, but only a ChildWindow is acted on.
        /// </summary>
        public object Target
        {
            get { return base.GetValue(TargetProperty); }
            set { base.SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Registered with a default of null, so no window is controlled until Target is set.
        /// </summary>
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(object), typeof(ChildWindowInteractionMessageAction), new UIPropertyMetadata(null, OnTargetChanged));

        /// <summary>
        /// Only DashboardHelpDialogActionMessage is dispatched; every other InteractionMessage
        /// falls through without effect.
        /// </summary>
        protected override void InvokeAction(InteractionMessage message)
        {
            if (message is DashboardHelpDialogActionMessage)
            {
                InvokeAction_DashboardHelpHelpDialog(message as DashboardHelpDialogActionMessage);
            }
        }

        static void OnTargetChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var Target = (ChildWindowInteractionMessageAction)sender;
        }

        /// <summary>
        /// ダッシュボード ヘルプ ダイアログのウィンドウ制御処理を行います。
        /// </summary>
        /// <param name="actionMessage">ダッシュボード ヘルプ ダイアログの表示・非表示などの状態遷移を指示します。</param>
        private void InvokeAction_DashboardHelpHelpDialog(DashboardHelpDialogActionMessage actionMessage)
        {
            if (actionMessage != null)
            {
                Window owner = Window.GetWindow(this.AssociatedObject);
                // The as cast yields null when Target is unset or not a ChildWindow; the message
                // is then dropped.
                ChildWindow window = this.Target as ChildWindow;
                if (window != null)
                {
                    // Only Open and Closed are handled; any other WindowState value leaves the
                    // window as it is.
                    if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Open)
                    {
                        // 表示 ＋ CallBackメソッドのバインド作成
                        ((DashboardHelpDialogViewModel)window.DataContext).CallBack = actionMessage.CallBack;
                        // The CallBack is assigned before Show, so it is in place once the dialog
                        // is visible. The DataContext must be a DashboardHelpDialogViewModel, or
                        // the cast throws.
                        window.Show();
                    }
                    else if (actionMessage.WindowState == Microsoft.Windows.Controls.WindowState.Closed)
                    {
                        //閉じる
                        window.Close();
                    }
                }
            }
        }


    }

}
