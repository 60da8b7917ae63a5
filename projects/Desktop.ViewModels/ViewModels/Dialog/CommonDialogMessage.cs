/*
 * A Livet request message that a view model raises to open the common dialog and get back the
 * pressed button as a DialogButtonEnum response. DefaultButton is a dependency property, so a view
 * can bind which button starts as default, and CreateInstanceCore lets Freezable cloning produce
 * this type.
 */
using Common.Library;
using Livet.Messaging;
using System.Windows;

namespace Desktop.ViewModels.Dialog
{
    public class CommonDialogMessage : ResponsiveInteractionMessage<DialogButtonEnum>
    {
        #region DefaultButtonプロパティ
        /// <summary>
        /// DefaultButton設定用プロパティ
        /// </summary>
        public static readonly DependencyProperty DefaultButtonProperty =
            DependencyProperty.Register("DefaultButton", typeof(DialogButtonEnum), typeof(CommonDialogMessage),
            new UIPropertyMetadata((PropertyChangedCallback)null));
        public DialogButtonEnum DefaultButton
        {
            get { return (DialogButtonEnum)GetValue(DefaultButtonProperty); }
            set { this.SetValue(DefaultButtonProperty, value); }
        }
        #endregion


        public CommonDialogMessage()
            : base()
        {
        }
        public CommonDialogMessage(string messageKey)
            : base(messageKey)
        {
        }
        
        protected override System.Windows.Freezable CreateInstanceCore()
        {
            // Only the message key is passed to the new instance here.
            return new CommonDialogMessage(MessageKey);
        }


    }
}
