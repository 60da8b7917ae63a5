/*
 * Carries a dialog's window state and a result callback from a view model to the view as a Livet
 * interaction message. Both values are dependency properties, so they can be bound in XAML.
 * WindowState defaults to Closed and CallBack defaults to null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.Library;
using Livet.Messaging;


namespace Facebook.ViewModels
{
    /// <summary>
    /// ダイアログメッセージ(WPFToolKit)拡張クラス
    /// </summary>
    public class DashboardHelpDialogActionMessage : InteractionMessage
    {
        #region 宣言部
        /// <summary>
        /// WindowStateを取得または設定する
        /// </summary>
        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register("WindowState",
            typeof(Microsoft.Windows.Controls.WindowState),
            typeof(DashboardHelpDialogActionMessage),
            new UIPropertyMetadata(Microsoft.Windows.Controls.WindowState.Closed));
        /// <summary>
        /// コールバックを取得または設定する
        /// </summary>
        public static readonly DependencyProperty CallBackProperty =
            DependencyProperty.Register("CallBack",
            typeof(Action<DialogButtonEnum>),
            typeof(DashboardHelpDialogActionMessage),
            new UIPropertyMetadata(null));
        #endregion
        #region DPプロパティ
        

        /// <summary>
        /// WindowStateを取得または設定する
        /// </summary>
        public Microsoft.Windows.Controls.WindowState WindowState
        {
            // The stored value is unboxed here. Because the registered default is Closed, a
            // message whose WindowState was never set reads as a closed window.
            get { return (Microsoft.Windows.Controls.WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }
        /// <summary>
        /// コールバックを取得または設定する
        /// </summary>
        public Action<DialogButtonEnum> CallBack
        {
            // This returns null unless a callback was set, so code that invokes it has to check
            // first.
            get { return (Action<DialogButtonEnum>)GetValue(CallBackProperty); }
            set { SetValue(CallBackProperty, value); }
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardHelpDialogActionMessage() { }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DashboardHelpDialogActionMessage(string messageKey) : base(messageKey) { }
        #endregion

        #region メソッドオーバーライド
        /// <summary>
        /// オブジェクトを作成する
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            // Freezable cloning calls this to get a new instance of this exact type, which keeps
            // the WindowState and CallBack properties available on the copy. Only MessageKey is
            // passed through the constructor.
            return new DashboardHelpDialogActionMessage(this.MessageKey);
        }
        #endregion      
    }
}
