/*
 * Attaches to a Window and exposes text received through Win32Class as two bindable properties,
 * MsgID and MsgString. On Loaded it subscribes to Win32Class.MessageOK and registers the window's
 * HwndSource with it; on Unloaded it drops the MessageOK handler. OkEvent routes each incoming
 * message by number: 0 sets MsgID, 1 sets MsgString, and empty strings or other numbers change
 * nothing. Both are dependency properties with an empty-string default, so XAML can bind to them
 * and react when a new message arrives.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Interactivity;

namespace Common.Library
{
    public class WindowMessageBehavior : Behavior<Window>
    {
        #region メンバー

        #region MsgString
        /// <summary>
        /// メッセージ文字列
        /// </summary>
        public static readonly DependencyProperty MsgStringProperty = DependencyProperty.Register(
            "MsgString", typeof(string), typeof(WindowMessageBehavior), new PropertyMetadata(string.Empty));

        /// <summary>
        /// getter setter メッセージ文字列
        /// </summary>
        public string MsgString
        {
            get { return (string)this.GetValue(MsgStringProperty); }
            set { this.SetValue(MsgStringProperty, value); }
        }
        #endregion

        #region MsgID
        /// <summary>
        /// メッセージID
        /// </summary>
        public static readonly DependencyProperty MsgIDProperty = DependencyProperty.Register(
            "MsgID",
            typeof(string),
            typeof(WindowMessageBehavior),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// getter setter メッセージID
        /// </summary>
        public string MsgID
        {
            get { return (string)this.GetValue(MsgIDProperty); }
            set { this.SetValue(MsgIDProperty, value); }
        }
        #endregion

        /// <summary>
        /// プロセス間通信 class
        /// </summary>
        Win32Class win32 = new Win32Class();
        #endregion

        #region override method

        /// <summary>
        /// delegate register
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Handle-dependent setup waits for Loaded, since the window's native handle may not
            // exist yet when the behavior attaches.
            this.AssociatedObject.Loaded += AssociatedObject_Loaded;
            this.AssociatedObject.Unloaded += AssociatedObject_Unloaded;
        }

        /// <summary>
        /// delegate delete
        /// </summary>
        protected override void OnDetaching()
        {
            // Unhooks Loaded and Unloaded, so a detached behavior no longer reacts to the window.
            base.OnDetaching();

            this.AssociatedObject.Loaded -= AssociatedObject_Loaded;
            this.AssociatedObject.Unloaded -= AssociatedObject_Unloaded;
        }

        #endregion

        /// <summary>
        /// Load時にクラス内プロセス間通信クラス初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.win32.MessageOK += OkEvent;

            // The handle is nonzero once the window is loaded, so FromHwnd finds the window's
            // HwndSource.
            HwndSource Src = HwndSource.FromHwnd(new WindowInteropHelper(this.AssociatedObject).Handle);

            //ウィンドウ受信クラス登録
            this.win32.RegistWindowClass(Src);
        }

        /// <summary>
        /// Unload時にクラス内プロセス間通信開放処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // Removing the handler stops OkEvent updates; a later Loaded adds it again.
            this.win32.MessageOK -= OkEvent;
        }

        /// <summary>
        /// BindingString dispatch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OkEvent(object sender, Win32Class.Win32EventArgs e)
        {
            if (0 == e.MessageNo)
            {
                //ID
                if (e.DataString.Length > 0)
                {
                    // An empty string keeps the previous MsgID. The same ID arriving twice also
                    // raises no change, because dependency properties notify only on a new value.
                    this.MsgID = e.DataString;
                }
            }
            else if (1 == e.MessageNo)
            {
                //Msg
                if (e.DataString.Length > 0)
                {
                    this.MsgString = e.DataString;
                }
            }
        }


    }
}
