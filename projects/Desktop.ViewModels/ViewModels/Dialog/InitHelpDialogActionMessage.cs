/*
 * A Livet interaction message that asks the view to open the initial help dialog, carrying the
 * window state to use and the callback that receives the dialog's result. Both are dependency
 * properties so they can be bound on the message, and CreateInstanceCore supplies a fresh instance
 * of this type when WPF clones the Freezable.
 */
using System;
using Livet.Messaging;
using System.Windows;
using Microsoft.Windows.Controls;
using Common.Library;

namespace Desktop.ViewModels.Dialog
{
    public class InitHelpDialogActionMessage : InteractionMessage
    {
        public InitHelpDialogActionMessage()
            : base()
        {
        }

        public InitHelpDialogActionMessage(string messageKey)
            : base(messageKey)
        {
        }

        #region WindowStateプロパティ
        /// <summary>
        /// WindowState設定用プロパティ
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState", typeof(Microsoft.Windows.Controls.WindowState), typeof(InitHelpDialogActionMessage),
            new UIPropertyMetadata((PropertyChangedCallback)null));
        public Microsoft.Windows.Controls.WindowState WindowState
        {
            get { return (Microsoft.Windows.Controls.WindowState)GetValue(WindowStateProperty); }
            set { this.SetValue(WindowStateProperty, value); }
        }
        #endregion

        #region Actionプロパティ
        /// <summary>
        /// Action設定用プロパティ
        /// </summary>
        public static readonly DependencyProperty CallBackProperty =
            DependencyProperty.Register("CallBack", typeof(Action<DialogButtonEnum>), typeof(InitHelpDialogActionMessage),
            new UIPropertyMetadata((PropertyChangedCallback)null));
        public Action<DialogButtonEnum> CallBack
        {
            // Returns null when nothing was set, since the registered metadata gives no default
            // value for this reference type.
            get { return (Action<DialogButtonEnum>)GetValue(CallBackProperty); }
            set { this.SetValue(CallBackProperty, value); }
        }
        #endregion

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Only the message key is passed to the new instance here.
            return new InitHelpDialogActionMessage(MessageKey);
        }

    }
}
