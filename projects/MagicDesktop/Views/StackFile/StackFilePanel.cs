/*
 * Horizontally scrolling list box for stack file pages, where the horizontal offset of the inner
 * StackFileScrollViewer serves as the page index. PageIndex drives the scroll position, and
 * PageScroll requests a one-step move that becomes a new PageIndex. Until the template's scroll
 * viewer is available, a PageIndex change is parked in indexBuffer and applied later by
 * OnApplyTemplate or the Loaded handler. Hover and touch state is mirrored into the view model so
 * the stack file window is not dragged while the pointer is on a page.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using Common.Library.Controls;

using Desktop.ViewModels.Windows;
using _selmeTro.Common.Wpf.Manager;
using Common.Library;
using _selmeTro.Common.Wpf.Utility;

namespace Desktop.Views.StackFile
{
    /// <summary>
    /// スタックファイルパネルクラス
    /// </summary>
    public class StackFilePanel : MDListBox<StackFileContainer>
    {

        /// <summary>
        /// ゲッター/セッター
        /// </summary>
        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }
        // DependencyProperty
        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register("PageIndex", typeof(int), typeof(StackFilePanel), new PropertyMetadata(0, OnPageIndexChanged));

        /// <summary>
        /// イベントのコールバック
        /// </summary>
        /// <param name="obj">依存オブジェクト</param>
        /// <param name="e">依存プロパティの変更イベント引数</param>
        private static void OnPageIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            StackFilePanel panel = obj as StackFilePanel;
            // Without a scroll viewer (before the template is applied, or after unload) the value
            // is buffered; PageIndex 3 set early, for example, is stored as indexBuffer 3 and
            // scrolled to later.
            if (null != panel.scrollViewer)
            {
                int index = (int)e.NewValue;

                SetIndex(panel, index);
            }
            else
            {
                panel.indexBuffer = (int)e.NewValue;
            }
        }

        /// <summary>
        /// インデックス設定
        /// </summary>
        public static void SetIndex(StackFilePanel stackfilePanel, int index)
        {
            stackfilePanel.scrollViewer.ScrollToHorizontalOffset(index);
            // Assigning the value the property already holds raises no further change callback, so
            // this does not recurse; the index is passed straight in as the offset, one offset
            // unit per page.
            stackfilePanel.PageIndex = index;
        }

        /// <summary>
        /// ゲッター/セッター
        /// </summary>
        public StackfileContainerViewModel.PageScrollControl PageScroll
        {
            get { return (StackfileContainerViewModel.PageScrollControl)GetValue(PageScrollProperty); }
            set { SetValue(PageScrollProperty, value); }
        }
        // DependencyProperty
        public static readonly DependencyProperty PageScrollProperty =
            DependencyProperty.Register("PageScroll", typeof(StackfileContainerViewModel.PageScrollControl), typeof(StackFilePanel), new PropertyMetadata(StackfileContainerViewModel.PageScrollControl.none, OnPageScrollChanged));

        /// <summary>
        /// イベントのコールバック
        /// </summary>
        /// <param name="obj">依存オブジェクト</param>
        /// <param name="e">依存プロパティの変更イベント引数</param>
        private static void OnPageScrollChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            StackFilePanel panel = obj as StackFilePanel;
            if (null != panel.scrollViewer)
            {
                StackfileContainerViewModel.PageScrollControl scroll = (StackfileContainerViewModel.PageScrollControl)e.NewValue;
                // The callback runs only when PageScroll changes, so a second next in a row does
                // nothing until the value leaves next; none is the reset value and moves nothing.
                if (scroll == StackfileContainerViewModel.PageScrollControl.none)
                {
                    return;
                }

                // Resyncs PageIndex with the current offset first, which itself scrolls to that
                // same offset through OnPageIndexChanged.
                int index = panel.PageIndex = (int)panel.scrollViewer.ContentHorizontalOffset;
                if (scroll == StackfileContainerViewModel.PageScrollControl.prev)
                {
                    index = index > 0 ? --index : index;
                }
                else if (scroll == StackfileContainerViewModel.PageScrollControl.next)
                {
                    // Kept within 0..ScrollableWidth: with offset 2 and ScrollableWidth 4, next
                    // gives 3, while at 4 it stays at 4.
                    index = index < (int)panel.scrollViewer.ScrollableWidth ? ++index : index;
                }

                panel.PageIndex = index;
            }
        }

        /// <summary>
        /// オブジェクトかどうか
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is StackFileContainer;
        }

        /// <summary>
        /// テンプレート適用
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (null == this.scrollViewer)
            {
                this.scrollViewer = this.GetTemplateChild("StackFileScrollViewer") as ScrollViewer;
            }
            // A value of -1 means nothing is pending; the buffer is reset after use so the Loaded
            // handler does not apply it a second time.
            if (null != this.scrollViewer && -1 != this.indexBuffer)
            {
                SetIndex(this, this.indexBuffer);
                this.indexBuffer = -1;
            }
        }

        /// <summary>
        /// ロードイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackFilePanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewer is looked up again here because the Unloaded handler sets it to
            // null.
            if (null == this.scrollViewer)
            {
                this.scrollViewer = this.GetTemplateChild("StackFileScrollViewer") as ScrollViewer;
            }
            if (null != this.scrollViewer)
            {
                // Hooks boundary feedback so that touch panning past the scroll limits does not
                // bounce the window.
                this.esweep.EntryEventListener(this.scrollViewer, "ManipulationBoundaryFeedback", new System.EventHandler<ManipulationBoundaryFeedbackEventArgs>(this.ScrollViewer_ManipulationBoundaryFeedback));
                if (-1 != this.indexBuffer)
                {
                    SetIndex(sender as StackFilePanel, this.indexBuffer);
                    this.indexBuffer = -1;
                }
            }
        }

        /// <summary>
        /// アンロード処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackFilePanel_Unloaded(object sender, RoutedEventArgs e)
        {
            this.esweep.LeaveEventListener();
            // Clearing the reference sends PageIndex changes made while unloaded into indexBuffer
            // instead of scrolling a detached viewer.
            this.scrollViewer = null;

        }

        /// <summary>
        /// バウンシングによる画面スクロール防止処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">イベント</param>
        void ScrollViewer_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// ページ上にマウスかタッチがある間はスタックファイルウィンドウ自体をドラッグさせず、ページの素材を取り出せるようにする
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == IsMouseOverProperty || e.Property == AreAnyTouchesOverProperty)
            {
                // Either mouse hover or touch counts; the combined flag goes to the DataContext's
                // IsMouseOver and is skipped when the DataContext is not a
                // WindowContainerViewModel.
                this.SetStackfileMouseOver(this.IsMouseOver || this.AreAnyTouchesOver);
            }
        }

        /// <summary>
        /// スタックファイルのマウスオーバー判定を設定する
        /// </summary>
        private void SetStackfileMouseOver(bool isMouseOver)
        {
            WindowContainerViewModel stackfile = this.DataContext as WindowContainerViewModel;
            if (stackfile != null)
            {
                stackfile.IsMouseOver = isMouseOver;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StackFilePanel()
        {
            // Replaces the null from the field initializer, which runs before this body, with the
            // sweep used for all later registrations.
            this.esweep = new EventSweep();
            CommunicationProxyAttribute.Construction(this, this.esweep);
            this.esweep.EntryEventListener(this, "Unloaded", new RoutedEventHandler(this.StackFilePanel_Unloaded));
            this.esweep.EntryEventListener(this, "Loaded", new RoutedEventHandler(this.StackFilePanel_Loaded));
        }

        /// <summary>
        /// イベントの解除とライフサイクルをもたせる。
        /// </summary>
        private EventSweep esweep = null;

        /// <summary>
        /// スクロールビューア
        /// </summary>
        private ScrollViewer scrollViewer = null;

        /// <summary>
        /// インデックス値のバッファ
        /// </summary>
        private int indexBuffer = -1;
    }
}
