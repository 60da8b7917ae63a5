/*
 * Puts one nearly invisible 50 by 50 Thumb over the bottom-right corner of the adorned element and
 * resizes that element as the thumb is dragged. Mouse drags arrive as Thumb DragDelta events;
 * touch is captured on touch down, and each TouchMove is turned into the same DragDeltaEventArgs,
 * so both paths share one sizing routine. Each step is accepted or dropped per axis against
 * MinSize, taken from a global variable, and an optional MaxSize read once from an IResizable
 * DataContext. The start and end of a resize are reported to an IResizeCompleted DataContext.
 * Construct must run before layout, because arranging uses the thumb it creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using log4net;
using _selmeTro.Common.Wpf.Manager;

namespace Common.Library.Resize
{
    /// <summary>
    /// 資料のサイズ変更を担うAdornerです
    /// </summary>
    public class ResizeAdorner : Adorner
    {
        private Thumb RightBottomThumb;
        private VisualCollection visualCollection;
        private Point? previousTouchPoint;
        private Size maxSize = Size.Empty;
        private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 同時にサイズ変更できる最小サイズを設定/取得する
        /// </summary>
        public Size MinSize{get;set;}

        /// <summary>
        /// ドラッグ中のアイテムの種類を設定する
        /// </summary>
        public MDDragItemType ItemType{get;set;}

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="adornerElement">Adornerを生成する親UIElement</param>
        public ResizeAdorner(UIElement adornerElement) : base(adornerElement)
        {
            this.visualCollection = new VisualCollection(this);
            // Unboxes a Size from the global store, so construction throws if that entry is
            // missing or holds another type.
            var size = (Size)GlobalVariableManager.Instance.GetValue(GlobalVariableKeyEnum.WINDOW_MIN_SIZE);
            this.MinSize = size;

            // The maximum is read only here; a DataContext set or replaced later is not consulted.
            // Without an IResizable DataContext, maxSize stays Size.Empty, meaning no upper limit.
            if (adornerElement is FrameworkElement)
            {
                var adornerFE = (FrameworkElement)adornerElement;

                if (adornerFE.DataContext is IResizable)
                {
                    var resizable = (IResizable)adornerFE.DataContext;
                    this.maxSize = resizable.MaxSize;
                }
            }
        }

        protected override int VisualChildrenCount
        {
            get
            {
                // 0 before Construct and 1 after, since the thumb is the only visual ever added.
                return this.visualCollection.Count;
            }
        }

        /// <summary>
        /// AdornerLayer生成時にコール
        /// </summary>
        public void Construct()
        {
            // Call once per adorner: a second call keeps the existing thumb but subscribes every
            // handler again, so each drag step would be applied twice.
            this.CreateThumb(ref RightBottomThumb, Cursors.SizeNWSE);
            RightBottomThumb.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
            RightBottomThumb.DragCompleted += this.DragCompletedHandler;
            RightBottomThumb.DragStarted += this.RightBottomThumb_DragsSarted;
            // TouchMove and TouchUp are attached only while a touch is down and are detached again
            // in RightBottomThumb_TouchUp.
            RightBottomThumb.TouchDown += RightBottomThumb_TouchDown;
        }

        /// <summary>
        /// ドラッグ完了時にドラッグ完了を通知する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RightBottomThumb_TouchUp(object sender, TouchEventArgs e)
        {
            this.RightBottomThumb.ReleaseTouchCapture(e.TouchDevice);
            // Clearing the last point makes the next touch gesture start from its own first move
            // instead of jumping from where this one ended.
            this.previousTouchPoint = null;
            RightBottomThumb.TouchMove -= new EventHandler<TouchEventArgs>(RightBottomThumb_TouchMove);
            RightBottomThumb.TouchUp -= RightBottomThumb_TouchUp;
            var p = AdornedElement as FrameworkElement;
            if (p != null)
            {
                // ドラッグ終了を通知するためのイベントの追加
                var completedHandler = p.DataContext as IResizeCompleted;
                if (completedHandler != null)
                {
                    // Touch resizes end here while mouse resizes end in DragCompletedHandler, so
                    // the DataContext hears about completion on either path.
                    completedHandler.ResizeCompleted();
                }
            }
        }


        /// <summary>
        /// ドラッグ中の移動量を計算する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RightBottomThumb_TouchMove(object sender, TouchEventArgs e)
        {
            if (!this.previousTouchPoint.HasValue)
            {
                // The first move only records a position, so the distance between touch down and
                // that first move is never applied.
                this.previousTouchPoint = e.GetTouchPoint(null).Position;
                return;
            }


            var currentPoint = e.GetTouchPoint(null).Position;
            double voffset = currentPoint.X - this.previousTouchPoint.Value.X;
            double hoffset = currentPoint.Y - this.previousTouchPoint.Value.Y;
            // DragDeltaEventArgs takes the horizontal change first, so despite the local names the
            // X difference becomes HorizontalChange: moving from (100,100) to (110,95) widens the
            // element by 10 and shortens it by 5.
            Thumb_DragDelta(sender, new DragDeltaEventArgs(voffset, hoffset));
            this.previousTouchPoint = currentPoint;
        }


        /// <summary>
        ///  ドラッグスタート時のイベントを伝達する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RightBottomThumb_DragsSarted(object sender, DragStartedEventArgs e)
        {
            var p = AdornedElement as FrameworkElement;
            if ( p != null)
            {
                // ドラッグ開始を通知するためのイベントの追加
                var DragHandler = p.DataContext as IResizeCompleted;
                if (DragHandler != null)
                {
                    DragHandler.ResizeStarted();
                }
            }
        }

        /// <summary>
        /// タッチデバイスのタッチを検知したら、ドラッグのタッチも検知できるようにする
        /// 注意：PreviewTouchDownだとマウスイベントが変えて動かない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RightBottomThumb_TouchDown(object sender, TouchEventArgs e)
        {
            e.Handled = true;
            // Capturing the device keeps later TouchMove and TouchUp events on the thumb even
            // after the finger leaves its area.
            this.RightBottomThumb.CaptureTouch(e.TouchDevice);
            RightBottomThumb.TouchMove += new EventHandler<TouchEventArgs>(RightBottomThumb_TouchMove);
            RightBottomThumb.TouchUp += RightBottomThumb_TouchUp;

            var p = AdornedElement as FrameworkElement;
            if (p != null)
            {
                // ドラッグ開始を通知するためのイベントの追加
                var DragHandler = p.DataContext as IResizeCompleted;
                if (DragHandler != null)
                {
                    DragHandler.ResizeStarted();
                }
            }
        }

        /// <summary>
        /// ドラッグ完了時にドラッグ完了を通知する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DragCompletedHandler(object sender, DragCompletedEventArgs e)
        {
            var p = AdornedElement as FrameworkElement;
            if (p != null)
            {
                // ドラッグ終了を通知するためのイベントの追加
                var completedHandler = p.DataContext as IResizeCompleted;
                if (completedHandler !=null)
                {
                    completedHandler.ResizeCompleted();
                }
            }
        }

        /// <summary>
        /// 子要素を配置
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = new Size(RightBottomThumb.Width, RightBottomThumb.Height);

            // The thumb's top-left sits three quarters of its size in from the corner, so a
            // quarter hangs outside; a 50 by 50 thumb on a 400 by 300 element is placed at (362.5,
            // 262.5). RightBottomThumb must already exist via Construct.
            RightBottomThumb.Arrange(new Rect(finalSize.Width - size.Width / 4 * 3, finalSize.Height - size.Height / 4 * 3, size.Width, size.Height));
            return finalSize;

        }

        protected override Visual GetVisualChild(int index)
        {

            return this.visualCollection[index];
        }


        /// <summary>
        /// Thumbを生成
        /// </summary>
        private void CreateThumb(ref Thumb thumb, Cursor cursor)
        {
            if (thumb != null)
            {
                return;
            }

            thumb = new Thumb();
            thumb.IsManipulationEnabled = true;

            thumb.Cursor = cursor;
            thumb.Height = 50;
            thumb.Width = 50;
            // Near-zero opacity over a transparent brush leaves the corner of the element visible
            // while the thumb still takes the input.
            thumb.Opacity = 0.001;
            thumb.Background = new SolidColorBrush(Colors.Transparent);
            this.visualCollection.Add(thumb);

        }

        /// <summary>
        /// アンカー表示対象要素の幅・高さのうち、いずれかの値がNaNだった場合、DesiredSizeで更新する
        /// </summary>
        /// <param name="adornedElement"></param>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // double.Equals is used because NaN == NaN is false while Equals reports two NaNs as
            // equal. An Auto size (NaN) is replaced by the measured DesiredSize so the additions
            // in Thumb_DragDelta do not produce NaN.
            if (adornedElement.Width.Equals(double.NaN))
            {
                adornedElement.Width = adornedElement.DesiredSize.Width;
            }
            if (adornedElement.Height.Equals(double.NaN))
            {
                adornedElement.Height = adornedElement.DesiredSize.Height;
            }
        }

        /// <summary>
        /// ドラッグ移動時に発生する移動したサイズ分、対象要素の幅・高さを更新する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var p = AdornedElement as FrameworkElement;
            var thumb = sender as Thumb;
            if (thumb != null && p != null)
            {
                this.EnforceSize(p);

                double vertical = e.VerticalChange;
                double horizontal = e.HorizontalChange;

                // Despite the names, fixHeight is the candidate width and fixWidth the candidate
                // height; neither drops below the thumb's own desired size.
                var fixHeight = Math.Max(p.Width + horizontal, thumb.DesiredSize.Width);
                var fixWidth = Math.Max(vertical + p.Height, thumb.DesiredSize.Height);

                var validSize = true;
                var validHeight = true;

                if(this.maxSize != Size.Empty)
                {
                    validSize = this.maxSize.Width >= fixHeight;
                    validHeight = this.maxSize.Height >= fixWidth;
                } 

                // A step outside the limits is dropped, not clamped: with Width 300, MinSize.Width
                // 250 and a change of -80, the candidate 220 fails and the width stays 300 rather
                // than becoming 250.
                validSize = validSize && fixHeight >= this.MinSize.Width;
                validHeight = validHeight && fixWidth >= this.MinSize.Height;

                if (validSize)
                {
                        // Recomputes the value checked above. Width and height are decided
                        // independently, so one axis can change while the other is rejected.
                        p.Width = Math.Max(p.Width + horizontal, thumb.DesiredSize.Width);
                }

                if (validHeight)
                {
                        p.Height = Math.Max(vertical + p.Height, thumb.DesiredSize.Height);
                }
            }
        }
    }
}
