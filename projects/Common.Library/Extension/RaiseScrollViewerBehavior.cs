/*
 * Publishes the scroll state of the ScrollViewer inside a ListBox, and can restore a saved
 * position once. On each Loaded, the ScrollViewer is found by a depth-first search of the visual
 * tree and its ScrollChanged and SizeChanged events are hooked. From then on, every change writes
 * a fresh ScrollViewerInfo snapshot into SharingScrollViewerInfo. If ScrollViewerInfoSetter holds
 * a value at load time, its offsets are applied before the first snapshot and the property is
 * cleared. Unloaded drops the viewer, calls LeaveEventListener and hooks Loaded and Unloaded
 * again, so the cycle repeats on the next load.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using selmeTro.Common.Wpf.Extension;
using _selmeTro.Common.Wpf.Utility;

namespace selmeTro.Common.Wpf.Extension
{
    /// <summary>
    /// スクロールビューワーの値を外に出すビヘイビア
    /// </summary>
    public class RaiseScrollViewerBehavior : Behavior<ListBox>
    {
        #region フィールド

        /// <summary>
        /// Set on Loaded and cleared on Unloaded. It is also null when the ListBox has no
        /// ScrollViewer in its tree, which is why the handlers check it.
        /// </summary>
        private ScrollViewer scrollViewer;
        /// <summary>
        /// Every listener in this class is registered through this object by routed event name.
        /// LeaveEventListener is the single call made on unload or detach.
        /// </summary>
        private EventSweep esweep = new EventSweep();

        #endregion フィールド

        #region プロパティ

        /// <summary>
        /// 共有するスクロールビューワーの値
        /// </summary>
        public ScrollViewerInfo SharingScrollViewerInfo
        {
            // Written only by ShareScrollViewerInfo, with a new object each time. A new reference
            // is what makes the dependency property report a change to bindings; mutating one
            // shared instance would not do that.
            get { return (ScrollViewerInfo)GetValue(SharingScrollViewerInfoProperty); }
            set { SetValue(SharingScrollViewerInfoProperty, value); }
        }
        /// <summary>
        /// スクロールビューワーの値を保持している依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SharingScrollViewerInfoProperty =
            DependencyProperty.Register("SharingScrollViewerInfo", typeof(ScrollViewerInfo), typeof(RaiseScrollViewerBehavior),
            new PropertyMetadata(null, OnSharingScrollViewerInfoChanged));
        /// <summary>
        /// 共有するスクロールビューワーの値が変化したとき
        /// </summary>
        /// <param name="obj">依存オブジェクト</param>
        /// <param name="e">依存関係プロパティ変更イベント引数</param>
        private static void OnSharingScrollViewerInfoChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// 外部からスクロールビューワーの値をセットするプロパティ
        /// </summary>
        public ScrollViewerInfo ScrollViewerInfoSetter
        {
            // Read only in AssociatedObject_Loaded. Because the change callback does nothing, a
            // value set while the list is already loaded waits until the next Loaded.
            get { return (ScrollViewerInfo)GetValue(ScrollViewerInfoSetterProperty); }
            set { SetValue(ScrollViewerInfoSetterProperty, value); }
        }
        /// <summary>
        /// スクロールビューワーの値を外部からセットする依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ScrollViewerInfoSetterProperty =
            DependencyProperty.Register("ScrollViewerInfoSetter", typeof(ScrollViewerInfo), typeof(RaiseScrollViewerBehavior),
            new PropertyMetadata(null, OnScrollViewerInfoSetterPropertyChanged));
        /// <summary>
        /// スクロールビューワーの値が変化したとき
        /// </summary>
        /// <param name="obj">依存オブジェクト</param>
        /// <param name="e">依存関係プロパティ変更イベント引数</param>
        private static void OnScrollViewerInfoSetterPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion プロパティ

        #region メソッド

        /// <summary>
        /// スクロールビューワーを取得します
        /// </summary>
        /// <param name="ui">UIElement</param>
        /// <returns>スクロールビューワーならそれを返す、なければnullを返す</returns>
        private UIElement GetScrollViewer(UIElement ui)
        {
            // Returns the element itself if it is a ScrollViewer, otherwise the first ScrollViewer
            // found by searching its children in order, depth first. Returns null when the subtree
            // contains none.
            if (ui is ScrollViewer)
            {

                return ui;
            }
            UIElement result = null;
            var count = VisualTreeHelper.GetChildrenCount(ui);

            for (var i = 0; i < count; i++)
            {
                UIElement item = GetScrollViewer(VisualTreeHelper.GetChild(ui, i) as UIElement);

                if (item is ScrollViewer)
                {

                    result = item;

                    break;
                }
            }
            return result;
        }

        #endregion メソッド

        #region イベントハンドラ

        protected override void OnAttached()
        {
            base.OnAttached();

            this.EntryLoadedListeners();
        }

        /// <summary>
        /// ロード・アンロードの監視を登録する
        /// </summary>
        private void EntryLoadedListeners()
        {
            // The ScrollViewer search is done on Loaded, because the ListBox template's visual
            // tree may not exist yet when the behavior is attached.
            esweep.EntryEventListener(AssociatedObject, FrameworkElement.LoadedEvent.Name, (RoutedEventHandler)this.AssociatedObject_Loaded);
            esweep.EntryEventListener(AssociatedObject, FrameworkElement.UnloadedEvent.Name, new RoutedEventHandler(this.UnloadedHandler));
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (esweep != null)
            {
                esweep.LeaveEventListener();
            }
            esweep = null;
        }
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            // LeaveEventListener is called first and Loaded and Unloaded are hooked again
            // afterwards. The next load then repeats the search and hooks scroll and size events
            // on whatever ScrollViewer exists at that time.
            esweep.LeaveEventListener();
            this.EntryLoadedListeners();
            this.scrollViewer = null;
        }
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            this.scrollViewer = GetScrollViewer(AssociatedObject) as ScrollViewer;

            if (this.scrollViewer != null)
            {
                this.esweep.EntryEventListener(this.scrollViewer, ScrollViewer.ScrollChangedEvent.Name, new ScrollChangedEventHandler(this.ScrollViewer_ScrollChanged));
                this.esweep.EntryEventListener(this.scrollViewer, FrameworkElement.SizeChangedEvent.Name, new SizeChangedEventHandler(this.ScrollViewer_SizeChanged));
                // Clearing the setter after use means a saved position is applied on one load
                // only; later loads keep whatever offsets the viewer already has.
                if (ScrollViewerInfoSetter != null)
                {
                    this.SetScrollViewerInfo();
                    this.ScrollViewerInfoSetter = null;
                }
                // Publishing right away gives consumers a snapshot without waiting for the first
                // scroll or resize.
                this.ShareScrollViewerInfo();
            }
        }

        private void SetScrollViewerInfo()
        {
            this.scrollViewer.ScrollToHorizontalOffset(this.ScrollViewerInfoSetter.HorizontalOffset);
            this.scrollViewer.ScrollToVerticalOffset(this.ScrollViewerInfoSetter.VerticalOffset);
        }

        private void ShareScrollViewerInfo()
        {
            // Width and Height take ActualWidth and ActualHeight, the rendered size, not the
            // requested layout size.
            ScrollViewerInfo info = new ScrollViewerInfo();
            info.HorizontalOffset = this.scrollViewer.HorizontalOffset;
            info.VerticalOffset = this.scrollViewer.VerticalOffset;
            info.ViewportHeight = this.scrollViewer.ViewportHeight;
            info.ViewportWidth = this.scrollViewer.ViewportWidth;
            info.ScrollableHeight = this.scrollViewer.ScrollableHeight;
            info.ScrollableWidth = this.scrollViewer.ScrollableWidth;
            info.Width = this.scrollViewer.ActualWidth;
            info.Height = this.scrollViewer.ActualHeight;

            this.SharingScrollViewerInfo = info;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The ScrollViewer is null after Unloaded, so an event arriving late publishes
            // nothing.
            if (this.scrollViewer != null)
            {
                this.ShareScrollViewerInfo();
            }
        }

        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.scrollViewer != null)
            {
                this.ShareScrollViewerInfo();
            }
        }

        #endregion イベントハンドラ
    }
}
