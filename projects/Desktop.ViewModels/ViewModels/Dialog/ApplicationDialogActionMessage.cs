/*
 * Defines a Livet interaction message that carries four dialog settings: a default button, a
 * window state, a callback that takes the chosen DialogButtonEnum, and an ExistRawData flag. Each
 * setting is stored as a WPF dependency property, so the message is a Freezable.
 * CreateInstanceCore lets Freezable cloning produce this same type with the same MessageKey.
 */
using Common.Library;
using Livet.Behaviors.Messaging;
using Livet.Messaging;
using System;
using System.Windows;

namespace Desktop.ViewModels.Dialog
{
    public class ApplicationDialogActionMessage : InteractionMessage
    {
        #region DefaultButton 依存関係プロパティ

        /// <summary>
        /// No default value is given in the metadata, so an unset DefaultButton reads as
        /// default(DialogButtonEnum). The null PropertyChangedCallback means nothing runs when the
        /// value changes.
        /// </summary>
        public static readonly DependencyProperty DefaultButtonProperty = DependencyProperty.Register("DefaultButton", typeof(DialogButtonEnum),
            typeof(ApplicationDialogActionMessage), new UIPropertyMetadata((PropertyChangedCallback)null));

        public DialogButtonEnum DefaultButton
        {
            get { return (DialogButtonEnum)GetValue(DefaultButtonProperty); }
            set { SetValue(DefaultButtonProperty, value); }
        }

        #endregion

        #region WindowState 依存関係プロパティ

        /// <summary>
        /// An unset WindowState reads as the default value of
        /// Microsoft.Windows.Controls.WindowState.
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty = DependencyProperty.Register("WindowState", typeof(Microsoft.Windows.Controls.WindowState),
            typeof(ApplicationDialogActionMessage), new UIPropertyMetadata((PropertyChangedCallback)null));

        public Microsoft.Windows.Controls.WindowState WindowState
        {
            get { return (Microsoft.Windows.Controls.WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        #endregion

        #region CallBack 依存関係プロパティ

        /// <summary>
        /// The callback is a delegate held in a dependency property. Its default value is null, so
        /// code that reads it must check for null before invoking it.
        /// </summary>
        public static readonly DependencyProperty CallBackProperty = DependencyProperty.Register("CallBack", typeof(Action<DialogButtonEnum>),
            typeof(ApplicationDialogActionMessage), new UIPropertyMetadata((PropertyChangedCallback)null));

        public Action<DialogButtonEnum> CallBack
        {
            get { return (Action<DialogButtonEnum>)GetValue(CallBackProperty); }
            set { SetValue(CallBackProperty, value); }
        }

        #endregion

        #region ExistRawData 依存関係プロパティ

        /// <summary>
        /// An unset ExistRawData reads as false.
        /// </summary>
        public static readonly DependencyProperty ExistRawDataProperty = DependencyProperty.Register("ExistRawData", typeof(bool),
            typeof(ApplicationDialogActionMessage), new UIPropertyMetadata((PropertyChangedCallback)null));

        public bool ExistRawData
        {
            get { return (bool)GetValue(ExistRawDataProperty); }
            set { SetValue(ExistRawDataProperty, value); }
        }

        #endregion

        /// <summary>
        /// 継承クラスのため
        /// </summary>
        public ApplicationDialogActionMessage()
            : base()
        {

        }

        /// <summary>
        /// 継承クラスのため
        /// </summary>
        /// <param name="messageKey"></param>
        public ApplicationDialogActionMessage(string messageKey)
            : base(messageKey)
        {

        }

        /// <summary>
        /// 継承クラスのため
        /// </summary>
        /// <returns></returns>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable cloning creates the new instance here and then copies the dependency
            // property values across. Only MessageKey has to go through the constructor.
            return new ApplicationDialogActionMessage(MessageKey);
        }
    }
}
