/*
 * Lets the vertical scroll bar of a RichTextBox be operated even when the box has no focus. Once
 * the box is loaded, the bar is found in its visual tree and its preview mouse and touch events
 * are hooked. A touch on the bar focuses the box. Presses set the IsMouseOver dependency property,
 * and releases and leaves clear it. All handlers go through one EventSweep, which Unloaded or
 * detaching releases together.
 */
namespace Desktop.Views.Behaviors
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interactivity;
    using System.Windows.Media;

    using _selmeTro.Common.Wpf.Utility;

    /// <summary>
    /// テキストボックススクロールバーを触りたいときは、テキストボックスにフォーカスが当たっていないといけない。
    /// よって、テキストボックス上でスクロールバーをクリックされた場合は、テキストボックスにフォーカスを当てる処理を
    /// ふくめてイリーガルにスクロールバー操作ができるようにする。
    /// </summary>
    public class RichTextBoxScrollBarDragStartBehavior : Behavior<RichTextBox>
    {
        /// <summary>
        /// スクロールバーマウスオーバー検知DPを定義
        /// </summary>
        public static readonly DependencyProperty IsMouseOverProperty = DependencyProperty.Register(
            "IsMouseOver",
            typeof(bool),
            typeof(RichTextBoxScrollBarDragStartBehavior),
            new PropertyMetadata(false, new PropertyChangedCallback(OnIsMouseOverChanged)));

        /// <summary>
        /// イベント破棄
        /// </summary>
        private EventSweep esweep = new EventSweep();

        /// <summary>
        /// Gets or sets マウスオーバー時に真
        /// </summary>
        public bool IsMouseOver
        {
            get { return (bool)this.GetValue(IsMouseOverProperty); }
            set { this.SetValue(IsMouseOverProperty, value); }
        }

        #region 親Windowに対してのイベント紐付け

        /// <summary>
        /// 親Windowに紐づいた時に実行される処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Handlers are entered through the sweeper, so one LeaveEventListener call removes
            // them, including the scroll bar handlers added on Loaded.
            this.esweep.EntryEventListener(
                this.AssociatedObject,
                "Loaded",
                new RoutedEventHandler(this.Associatedobject_Loaded));
            this.esweep.EntryEventListener(
                this.AssociatedObject,
                "Unloaded",
                new RoutedEventHandler(this.UnloadedHandler));
        }

        /// <summary>
        /// 親Windowから切り離されたときに実行される処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Releases every listener entered through the sweeper and drops it.
            this.esweep.LeaveEventListener();
            this.esweep = null;
        }

        /// <summary>
        /// UnLoed Event Handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            // Unloading releases the same listeners as detaching, including the scroll bar
            // handlers, and also discards the sweeper.
            this.esweep.LeaveEventListener();
            this.esweep = null;
        }

        /// <summary>
        /// 起動完了時、スクロールバーにマウスイベントを登録する。
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">引数</param>
        private void Associatedobject_Loaded(object sender, RoutedEventArgs e)
        {
            // The search runs on Loaded, when the template has been applied. It takes the first
            // ScrollViewer found depth-first, then the element named PART_VerticalScrollBar inside
            // it.
            ScrollViewer scrollViewer = this.GetScrollViewer<ScrollViewer>(this.AssociatedObject, null) as ScrollViewer;
            ScrollBar scrollBar = this.GetScrollViewer<ScrollBar>(scrollViewer, "PART_VerticalScrollBar") as ScrollBar;

            // If either search fails, scrollBar is null and no input handlers are hooked.
            if (scrollBar != null)
            {
                // Preview events tunnel, so these handlers run before the scroll bar's own
                // handling of the press.
                this.esweep.EntryEventListener(scrollBar, "PreviewMouseLeftButtonDown", new MouseButtonEventHandler(this.AssociatedObject_MouseLeftButtonDown));
                this.esweep.EntryEventListener(scrollBar, "PreviewMouseLeftButtonUp", new MouseButtonEventHandler(this.AssociatedObject_MouseLeftButtonUp));
                this.esweep.EntryEventListener(scrollBar, "MouseLeave", new MouseEventHandler(this.AssociatedObject_MouseLeave));
                this.esweep.EntryEventListener(scrollBar, "PreviewTouchDown", new System.EventHandler<TouchEventArgs>(this.AssociatedObject_TouchDown));
                this.esweep.EntryEventListener(scrollBar, "PreviewTouchUp", new System.EventHandler<TouchEventArgs>(this.AssociatedObject_TouchUp));
                this.esweep.EntryEventListener(scrollBar, "TouchLeave", new System.EventHandler<TouchEventArgs>(this.AssociatedObject_TouchLeave));
            }
        }

        /// <summary>
        /// 引数で指定されたフレームワーク要素の子のうち指定された型にマッチする要素を返す。
        /// </summary>
        /// <typeparam name="T">要素の型</typeparam>
        /// <param name="ui">親となる要素</param>
        /// <param name="controlName">子としてマッチさせる要素の名前</param>
        /// <returns>型と名前がマッチした子要素</returns>
        private FrameworkElement GetScrollViewer<T>(FrameworkElement ui, string controlName)
        {
            // Depth-first search: the element itself wins if it is a T and its name matches. A
            // null or empty controlName matches any name.
            if (ui is T)
            {
                if (string.IsNullOrEmpty(controlName) || ui.Name == controlName)
                {
                    return ui;
                }
            }

            FrameworkElement control = null;
            int count = 0;
            // A null element, including a child that is not a FrameworkElement after the as cast,
            // has no children and yields null.
            if (ui != null)
            {
                count = VisualTreeHelper.GetChildrenCount(ui);
            }

            for (int i = 0; i < count; i++)
            {
                // Each child's whole subtree is searched before the next child, so the first match
                // in tree order is returned. The result is checked again here because the
                // recursive call can return null.
                FrameworkElement child = this.GetScrollViewer<T>(VisualTreeHelper.GetChild(ui, i) as FrameworkElement, controlName);
                if (child is T)
                {
                    if (string.IsNullOrEmpty(controlName) || child.Name == controlName)
                    {
                        control = child;
                        break;
                    }
                }
            }

            return control;
        }

        /// <summary>
        /// タッチから指を離したらマウスオーバーフラグoff
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_TouchLeave(object sender, TouchEventArgs e)
        {
            // Any lift or leave clears the flag, whichever input set it.
            this.IsMouseOver = false;
        }

        /// <summary>
        /// タッチから指を持ちあげたらマウスオーバーフラグoff
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_TouchUp(object sender, TouchEventArgs e)
        {
            this.IsMouseOver = false;
        }

        /// <summary>
        /// スクロールバーにタッチしたらフォーカスとマウスオーバーフラグon
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_TouchDown(object sender, TouchEventArgs e)
        {
            // Only a touch focuses the box; the mouse press below sets just the flag.
            if (this.AssociatedObject != null)
            {
                this.AssociatedObject.Focus();
            }

            this.IsMouseOver = true;
        }

        /// <summary>
        /// マウスオーバーフラグoff
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsMouseOver = false;
        }

        /// <summary>
        /// マウスオーバーフラグoff
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.IsMouseOver = false;
        }

        /// <summary>
        /// スクロールバーをクリックしたらフォーカスとマウスオーバーフラグon
        /// </summary>
        /// <param name="sender">dont care</param>
        /// <param name="e">dont care</param>
        private void AssociatedObject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.IsMouseOver = true;
        }

#pragma warning disable 1591
        /// <summary>
        /// The callback does nothing, so a change to IsMouseOver has no effect inside this class.
        /// </summary>
        private static void OnIsMouseOverChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
#pragma warning restore 1591
        #endregion
    }
}
