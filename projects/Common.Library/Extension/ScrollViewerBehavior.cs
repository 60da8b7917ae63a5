/*
 * Scrolls the attached ScrollViewer when something is dragged near a viewport edge. The drag-over
 * handler works out a target offset and eases the PreviewFormScrollOffset dependency property
 * toward it with ArtefactAnimator. The property's change callback applies each animated value to
 * the viewer. The ScrollChanged handler writes the viewer's real offset back into that property,
 * so each new ease starts from where the viewer actually is.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using _selmeTro.Common.Wpf.Utility;
using Artefact.Animation;

namespace selmeTro.Common.Wpf.Extension
{
    public class ScrollViewerBehavior : Behavior<ScrollViewer>
    {
        private EventSweep esweep;

        public ScrollViewerBehavior()
        {
            this.esweep = new EventSweep();
        }

        #region 自動スクロールエリア設定

        public double AutoScrollArea
        {
            get { return (double)GetValue(AutoScrollAreaProperty); }
            set { SetValue(AutoScrollAreaProperty, value); }
        }
        /// <summary>
        /// Width of the band along each viewport edge that triggers scrolling, in the units
        /// returned by DragEventArgs.GetPosition; the default is 50.
        /// </summary>
        public static readonly DependencyProperty AutoScrollAreaProperty =
            DependencyProperty.Register("AutoScrollArea", typeof(double), typeof(ScrollViewerBehavior),
            new PropertyMetadata(50d, OnAutoScrollAreaChanged));
        static void OnAutoScrollAreaChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region ドラッグアイテム時の自動スクロールを有効にするかどうか

        public bool IsAutoScrollAtDragItem
        {
            get { return (bool)GetValue(IsAutoScrollAtDragItemProperty); }
            set { SetValue(IsAutoScrollAtDragItemProperty, value); }
        }
        /// <summary>
        /// Read only in OnAttached, so setting it after the behavior is attached does not add or
        /// remove the handlers.
        /// </summary>
        public static readonly DependencyProperty IsAutoScrollAtDragItemProperty =
            DependencyProperty.Register("IsAutoScrollAtDragItem", typeof(bool), typeof(ScrollViewerBehavior),
            new PropertyMetadata(false, OnIsAutoScrollAtDragItemChanged));
        static void OnIsAutoScrollAtDragItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion ドラッグアイテム時の自動スクロールを有効にするかどうか 

        #region 外から見た時のスクロールの値

        /// <summary>
        /// 外から見た時のスクロールの値を設定
        /// </summary>
        static void OnPreviewFormScrollOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = d as ScrollViewerBehavior;
            // Called for every animation frame and for every write from the scroll handler; both
            // offsets are applied on each call.
            behavior.AssociatedObject.ScrollToHorizontalOffset((e.NewValue as Point?).Value.X);
            behavior.AssociatedObject.ScrollToVerticalOffset((e.NewValue as Point?).Value.Y);

        }
        public static readonly DependencyProperty PreviewFormScrollOffsetProperty =
            DependencyProperty.Register("PreviewFormScrollOffset", typeof(Point), typeof(ScrollViewerBehavior),
            new PropertyMetadata(new Point(), OnPreviewFormScrollOffsetChanged));
        public Point PreviewFormScrollOffset
        {
            get
            {
                return (Point)GetValue(PreviewFormScrollOffsetProperty);
            }
            set
            {
                SetValue(PreviewFormScrollOffsetProperty, value);

            }
        }
        void Associatedobject_scrollchanged(object sender, ScrollChangedEventArgs e)
        {

            // This also raises the change callback, which scrolls to the offset the viewer already
            // has.
            PreviewFormScrollOffset = new Point(e.HorizontalOffset, e.VerticalOffset);
        }
        /// <summary>
        /// ドラッグオーバー時
        /// </summary>
        void Associatedobject_dragOver(object sender, DragEventArgs e)
        {
            // Position relative to the ScrollViewer, compared against ViewportHeight and
            // ViewportWidth below.
            var pos = e.GetPosition(sender as IInputElement);
            var top = pos.Y;
            var left = pos.X;
            var vh = this.AssociatedObject.ViewportHeight;

            var vw = this.AssociatedObject.ViewportWidth;

            bool isScroll = false;
            double xoff = this.AssociatedObject.HorizontalOffset;
            double yoff = this.AssociatedObject.VerticalOffset;

            // Edges are tested top, bottom, left, right, and the first match wins, so each event
            // scrolls one axis only. Speed grows with depth into the band: with AutoScrollArea 50
            // and top 20, the move is (50 - 20) * 1.5 = 45 upward.
            if (this.AutoScrollArea >= top)
            {
                isScroll = true;
                var c = (this.AutoScrollArea - top) * 1.5;
                yoff -= c;
            }
            else if (vh - this.AutoScrollArea <= top)
            {
                isScroll = true;
                var c = System.Math.Abs(this.AutoScrollArea - (vh - top)) * 1.5;
                yoff += c;
            }
            else if (this.AutoScrollArea >= left)
            {

                isScroll = true;
                var c = (this.AutoScrollArea - left) * 1.5;
                xoff -= c;
            }
            else if (vw - this.AutoScrollArea <= left)
            {

                isScroll = true;
                var c = System.Math.Abs(this.AutoScrollArea - (vw - left)) * 1.5;
                xoff += c;
            }
            if (isScroll)
            {
                // Each DragOver event starts a new 0.2 ease toward a target computed from the
                // current offsets.
                ArtefactAnimator.AddEase(this, PreviewFormScrollOffsetProperty, new Point(xoff, yoff), 0.2);
            }
        }

        #endregion

        protected override void OnAttached()
        {
            base.OnAttached();
            if (IsAutoScrollAtDragItem)
            {
                // The handlers are registered by routed-event name through the EventSweep
                // instance.
                esweep.EntryEventListener(AssociatedObject, ListBox.DragOverEvent.Name, new DragEventHandler(Associatedobject_dragOver));
                esweep.EntryEventListener(AssociatedObject, ScrollViewer.ScrollChangedEvent.Name, new ScrollChangedEventHandler(Associatedobject_scrollchanged));
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Removes the handlers registered in OnAttached.
            esweep.LeaveEventListener();
        }
    }
}
