/*
 * Puts a resize handle on an image inside a RichTextBox and, when not in editor mode, adds three
 * preset buttons: fit to the box, half and quarter. Mouse drags on the handle arrive as DragDelta
 * events. Touch moves are captured on the handle and turned into the same DragDeltaEventArgs. Both
 * feed one handler, which keeps the bitmap's aspect ratio and ignores sizes outside the box. At
 * the end of a drag, a touch release or a preset resize, UpdateText posts a trimming request and
 * then a save request. Listeners are registered through EventSweep in the constructor, and Dispose
 * releases them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using _selmeTro.Common.Wpf.Manager;
using _selmeTro.Common.Wpf.Utility;

namespace Common.Library.Resize
{
    /// <summary>
    /// RichTextBoxリサイズノブ
    /// </summary>
    public class RitchTextResizingAdorner : Adorner
    {
        /// <summary>
        /// Used only to log presses of the preset buttons.
        /// </summary>
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Takes the handle and button listeners registered in the constructor; Dispose calls
        /// LeaveEventListener on it.
        /// </summary>
        readonly EventSweep esweep;

        /// <summary>
        /// サムサイズ
        /// </summary>
        private const int ThumbWidth = 44;
        /// <summary>
        /// With ThumbWidth this makes the handle 44 by 44; the minimum image size is derived from
        /// these two values in the constructor.
        /// </summary>
        private const int ThumbHeight = 44;
        /// <summary>
        /// Size given to each preset button in BuildButton; ArrangeOverride also uses it to offset
        /// the buttons.
        /// </summary>
        private const int ButtonWidth = 40;
        private const int ButtonHeight = 30;


        /// <summary>
        /// リサイズハンドル
        /// </summary>
        Thumb bottomRight;

        /// <summary>
        /// リサイズボタン
        /// </summary>
        Thumb resize2window;
        /// <summary>
        /// These two, like resize2window, stay null in editor mode because BuildButton is only
        /// called when mode is false; every use of them is guarded by mode or reached only through
        /// their own handlers.
        /// </summary>
        Thumb resize2Half;
        Thumb resize2Quarter;

        /// <summary>
        /// 子要素
        /// </summary>
        VisualCollection visualChildren;

        /// <summary>
        /// 対象RichTextBox
        /// </summary>
        FrameworkElement richTextBox;

        /// <summary>
        /// タッチたんぽたち座標
        /// </summary>
        private Point? previousTouchPoint;

        /// <summary>
        /// 編集者モードフラグ
        /// </summary>
        private bool mode;

        /// <summary>
        /// 最小値
        /// </summary>
        int minimumminWidth;
        /// <summary>
        /// Both minimums are set to 45 in the constructor, and DragDeltaHandler needs a new size
        /// strictly greater than them.
        /// </summary>
        int minimumminHeight;

        /// <summary>
        /// ドラッグフラグ
        /// </summary>
        bool drag;

        /// <summary>
        /// RitchTextResizingAdorner
        /// </summary>
        /// <param name="adornedElement">Adornerイベントの発生したUIElement</param>
        /// <param name="richTextBox">対象RichTextBox</param>
        /// <param name="mode">編集者モード</param>
        public RitchTextResizingAdorner(UIElement adornedElement, FrameworkElement richTextBox, bool mode = false)
            : base(adornedElement)
        {
            //子要素を追加
            this.visualChildren = new VisualCollection(this);

            // DragDeltaHandler casts this to Microsoft.Windows.Controls.RichTextBox, so it must be
            // that type at run time or the cast throws InvalidCastException.
            this.richTextBox = richTextBox;
            // True means editor mode: no preset buttons are built, and drag movement counts for
            // half as much.
            this.mode = mode;

            // 右下ハンドル
            this.BuildAdornerCorner(ref this.bottomRight, Cursors.SizeNWSE);

            // Visual children are added in build order: index 0 is the handle, then the fit, half
            // and quarter buttons.
            if (!this.mode)
            {
                // ウインドウサイズに戻す
                this.BuildButton(
                    ref this.resize2window, new Uri("pack://application:,,,/Common.Library;component/Images/ResizeFitWindow.png", UriKind.Absolute));

                // 1/2に縮小
                this.BuildButton(
                    ref this.resize2Half, new Uri("pack://application:,,,/Common.Library;component/Images/ResizeHalf.png", UriKind.Absolute));

                // 1/4に縮小
                this.BuildButton(
                    ref this.resize2Quarter, new Uri("pack://application:,,,/Common.Library;component/Images/ResizeQuarter.png", UriKind.Absolute));
            }

            // 44 + 1 = 45, so an image can never be dragged down to the handle's own size.
            this.minimumminWidth = ThumbWidth + 1;
            this.minimumminHeight = ThumbHeight + 1;
            // Stays false until the first DragDelta, which hides the preset buttons.
            this.drag = false;

            //EventListener登録
            this.esweep = new EventSweep();

            // フリックリサイズ
            this.esweep.EntryEventListener(this.bottomRight, "DragDelta", new DragDeltaEventHandler(this.DragDeltaHandler));
            // DragCompleted runs UpdateText once per mouse drag, not on every delta.
            this.esweep.EntryEventListener(this.bottomRight, "DragCompleted", new DragCompletedEventHandler(this.DragCompletedHandler));

            // Click handlers are only attached to buttons that were built, so editor mode never
            // touches the null fields.
            if (!this.mode)
            {
                // ウインドウサイズにぴったりサイズ
                this.esweep.EntryEventListener(this.resize2window, "PreviewMouseDown", new MouseButtonEventHandler(this.Resize2window_PreviewMouseDown));

                // 1/2に縮小
                this.esweep.EntryEventListener(this.resize2Half, "PreviewMouseDown", new MouseButtonEventHandler(this.Resize2Half_PreviewMouseDown));

                // 1/4に縮小
                this.esweep.EntryEventListener(this.resize2Quarter, "PreviewMouseDown", new MouseButtonEventHandler(this.Resize2Quarter_PreviewMouseDown));
            }

            // タッチ操作イベントイベントハンドラ    
            this.esweep.EntryEventListener(this.bottomRight, "TouchDown", new EventHandler<TouchEventArgs>(this.BottomRight_TouchDown));
        }

        /// <summary>
        /// 子要素数
        /// </summary>
        protected override int VisualChildrenCount
        {
            // Gives 1 in editor mode and 4 otherwise, matching the children added in the
            // constructor.
            get { return this.visualChildren.Count; }
        }

        /// <summary>
        /// 資源開放
        /// </summary>
        public void Dispose()
        {
            // Releases only the listeners registered with esweep; the TouchMove and TouchUp
            // handlers added in BottomRight_TouchDown are removed in BottomRight_TouchUp instead.
            this.esweep.LeaveEventListener();
        }

        /// <summary>
        /// 子要素のArrangeを呼び出す。
        /// </summary>
        /// <param name="finalSize"></param>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // AdornedElementの幅、高さを取得
            double desiredWidth = this.AdornedElement.DesiredSize.Width;
            double desiredHeight = this.AdornedElement.DesiredSize.Height;

            // チャイドの幅、高さを取得
            double adornerWidth = this.DesiredSize.Width;
            // The adorner's own desired size is used as the arrange size for every child. For
            // example, a 300-wide element with a 44-wide adorner puts the handle at x = 300 - 22 -
            // 22 = 256.
            double adornerHeight = this.DesiredSize.Height;

            // 右下チャイド要素Thumbの位置を設定
            this.bottomRight.Arrange(new Rect(desiredWidth - adornerWidth / 2 - 22, desiredHeight - adornerHeight / 2 - 22, adornerWidth, adornerHeight));

            // Editor mode has no buttons, so arranging stops after the handle is placed.
            if (this.mode)
            {
                return finalSize;
            }

            // 左から1番目、上
            this.resize2window.Arrange(new Rect(-adornerWidth / 2 + ButtonWidth / 2 + 5, -adornerHeight / 2 + ButtonHeight / 2 + 5, adornerWidth, adornerHeight));

            // 左から2番目、上
            this.resize2Half.Arrange(new Rect(-adornerWidth / 2 + ButtonWidth / 2 + (ButtonWidth + 10), -adornerHeight / 2 + ButtonHeight / 2 + 5, adornerWidth, adornerHeight));

            // 左から3番目、上
            this.resize2Quarter.Arrange(new Rect(-adornerWidth / 2 + ButtonWidth / 2 + 95, -adornerHeight / 2 + ButtonHeight / 2 + 5, adornerWidth, adornerHeight));

            // The three buttons above sit in one row along the top. Their x offsets add 5, 50 and
            // 95 to the same base, a 45-pixel step for 40-pixel buttons, and all three share the
            // same y.
            return finalSize;
        }

        /// <summary>
        /// 子要素VisualCollectionの取得
        /// </summary>
        /// <param name="index">子要素ID</param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index)
        {
            // Index follows the order of VisualChildrenCount: 0 is the handle, 1 to 3 are the
            // buttons.
            return this.visualChildren[index];
        }

        /// <summary>
        /// 拡かく縮小ハンドラ
        /// </summary>
        /// <param name="sender">イベント発行元</param>
        /// <param name="args">カーソル移動量</param>
        private void DragDeltaHandler(object sender, DragDeltaEventArgs args)
        {
            // drag is set to true only here and is set to false only in the constructor. Once any
            // drag starts, the buttons stay collapsed for the life of this adorner.
            if (!this.drag)
            {
                if (!this.mode)
                {
                    this.resize2window.Visibility = Visibility.Collapsed;
                    this.resize2Half.Visibility = Visibility.Collapsed;
                    this.resize2Quarter.Visibility = Visibility.Collapsed;
                }

                this.drag = true;
            }

            FrameworkElement element = this.AdornedElement as FrameworkElement;
            Thumb thumb = sender as Thumb;
            // The touch path passes bottomRight as the sender, so mouse and touch both get past
            // this check.
            if (element == null || thumb == null)
            {
                return;
            }

            // The code below casts image.Source to BitmapImage, so the adorned element must be an
            // Image holding a BitmapImage. EnforceSize first turns an unset Width or Height into
            // the desired size.
            var image = this.AdornedElement as Image;

            // 大きさ強制
            this.EnforceSize(element);

            // 移動量から変化量を計算
            double size = args.HorizontalChange + (args.VerticalChange / 2);

            // The vertical move counts half, so dx 10 and dy 20 give size 20; editor mode halves
            // this to 10.
            if (this.mode)
            {
                size /= 2.0;
            }

            // Height follows the bitmap's pixel ratio. For an 800x600 bitmap and a new width of
            // 400, magnification is 0.5 and height is 300.
            double width = Math.Max(element.Width + size, thumb.DesiredSize.Width);
            double magnification = width / ((BitmapImage)image.Source).PixelWidth;
            double height = ((BitmapImage)image.Source).PixelHeight * magnification;

            Microsoft.Windows.Controls.RichTextBox box = (Microsoft.Windows.Controls.RichTextBox)this.richTextBox;
            // The new size is taken only if it is within 20 of the box's width, under the box's
            // height and above the 45 minimums. Otherwise the delta is dropped and no clamping
            // happens; for example, width 610 in a 620-wide box is ignored.
            if (box.ActualWidth - 20 > width && width > this.minimumminWidth && box.ActualHeight > height && height > this.minimumminHeight)
            {
                // Width and height are written together, so the aspect ratio set above is kept.
                element.Width = width;
                element.Height = height;
            }

        }

        /// <summary>
        /// Fit-to-box handler: it scales the image to the box width less the same 20-pixel margin
        /// used while dragging.
        /// </summary>
        private void Resize2window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            logger.Info("OP:ウインドウサイズへ縮小するボタン押下");

            FrameworkElement element = this.AdornedElement as FrameworkElement;
            // For a 620-wide box and a 300-wide image, magnification is 600 / 300 = 2.0, so the
            // image doubles.
            double magnification = (this.richTextBox.ActualWidth - 20) / element.Width;

            // Height scales by the same factor inside ImagePresetResized, which keeps the aspect
            // ratio.
            this.ImagePresetResized(magnification);
        }

        /// <summary>
        /// Half-size preset; the floors in ImagePresetResized may change the factor.
        /// </summary>
        private void Resize2Half_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            logger.Info("OP:1/2に縮小するボタン押下");

            this.ImagePresetResized(0.5);
        }

        /// <summary>
        /// Quarter-size preset; the floors in ImagePresetResized may change the factor.
        /// </summary>
        private void Resize2Quarter_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            logger.Info("OP:1/4へ縮小するボタン押下");

            this.ImagePresetResized(0.25);
        }

        /// <summary>
        /// 画像プリセット値へのリサイズ
        /// </summary>
        /// <param name="mag">プリセットサイズ倍率</param>
        private void ImagePresetResized(double mag)
        {
            // Width and Height are read as they are; only a drag runs EnforceSize, which replaces
            // unset values.
            FrameworkElement element = this.AdornedElement as FrameworkElement;

            double width = element.Width * mag;
            double height = element.Height * mag;

            // Floors of 150 wide and 50 high are applied, and width is checked first. For 400x200
            // at 0.25, width 100 is below 150, so mag becomes 0.375 and gives 150x75. For 1000x160
            // at 0.25, height 40 is below 50, so mag becomes 0.3125 and gives 312x50. An image
            // already narrower than 150 grows instead of shrinking.
            if (width < 150d)
            {
                mag = 150d / element.Width;
            }
            else if (height < 50d)
            {
                mag = 50d / element.Height;
            }

            // Math.Floor truncates both sides to whole pixels after scaling.
            element.Width = Math.Floor(element.Width * mag);
            element.Height = Math.Floor(element.Height * mag);

            // Posts the redraw request and then the save request, as at the end of a drag.
            this.UpdateText();
        }

        /// <summary>
        /// 再アレンジを走らせる
        /// </summary>
        private void UpdateText()
        {
            // 見た目を更新
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.PICTURE_RESIZE_ADORNER_TRIMMING_REQUEST);

            // セーブ
            CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.SAVE_MATERIAL_DATA);
        }

        /// <summary>
        /// 右下リサイズハンドル構築
        /// </summary>
        /// <param name="cornerThumb">当該Thumb</param>
        /// <param name="customizedCursor">カーソル形態</param>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor)
        {
            // Returns early when the field is already set, so calling this twice never adds a
            // second handle to the visual children.
            if (cornerThumb != null)
            {
                return;
            }

            cornerThumb = new Thumb();
            //カーソルを指定の形態へ
            cornerThumb.Cursor = customizedCursor;
            //RichTextBox専用Thumbの大きさ設定
            cornerThumb.Width = ThumbWidth;
            cornerThumb.Height = ThumbHeight;
            // Both images load from pack URIs inside the Common.Library assembly.
            BitmapImage bmp = new BitmapImage(new Uri("pack://application:,,,/Common.Library;component/Images/RitchTextResizeThumb.png", UriKind.Absolute));
            BitmapImage mask = new BitmapImage(new Uri("pack://application:,,,/Common.Library;component/Images/RitchTextResizeThumbMask.png", UriKind.Absolute));

            // A frozen BitmapImage can no longer change and can be shared by the brushes below.
            if (bmp.CanFreeze)
            {
                bmp.Freeze();
            }

            if (mask.CanFreeze)
            {
                mask.Freeze();
            }

            var brush = new ImageBrush(bmp);
            var maskbrush = new ImageBrush(mask);
            cornerThumb.Background = brush;
            // The mask image's opacity decides which parts of the background show, so it sets the
            // handle's visible shape.
            cornerThumb.OpacityMask = maskbrush;

            // タッチ操作イベント有効化
            cornerThumb.IsManipulationEnabled = true;

            // VisualCollectionに追加
            this.visualChildren.Add(cornerThumb);
        }

        /// <summary>
        /// リサイズボタン構築
        /// </summary>
        /// <param name="buttonThumb">ボタンThumb</param>
        /// <param name="uri">ボタン画像</param>
        private void BuildButton(ref Thumb buttonThumb, Uri uri)
        {
            // Same guard as for the handle: an existing button is never rebuilt or added twice.
            if (buttonThumb != null)
            {
                return;
            }

            // Buttons are Thumbs whose clicks are handled through PreviewMouseDown listeners
            // registered in the constructor, not Button clicks.
            buttonThumb = new Thumb();
            // カーソルを指へ
            buttonThumb.Cursor = Cursors.Hand;
            // サイズ設定
            buttonThumb.Width = ButtonWidth;
            buttonThumb.Height = ButtonHeight;
            BitmapImage bmp = new BitmapImage(uri);

            if (bmp.CanFreeze)
            {
                bmp.Freeze();
            }

            var brush = new ImageBrush(bmp);
            // Unlike the handle, buttons have no opacity mask, so the whole image shows.
            buttonThumb.Background = brush;

            // VisualCollectionに追加
            this.visualChildren.Add(buttonThumb);
        }

        /// <summary>
        /// リサイズサイズ設定
        /// </summary>
        private void EnforceSize(FrameworkElement adornedElement)
        {
            // double.Equals treats NaN as equal to NaN, unlike ==, so this detects a Width that
            // was never set.
            if (adornedElement.Width.Equals(double.NaN))
            {
                adornedElement.Width = adornedElement.DesiredSize.Width;
            }

            if (adornedElement.Height.Equals(double.NaN))
            {
                adornedElement.Height = adornedElement.DesiredSize.Height;
            }

            // The maximum size is reset on every delta to the parent's current ActualWidth and
            // ActualHeight, so growth cannot pass the parent.
            FrameworkElement parent = adornedElement.Parent as FrameworkElement;
            if (parent != null)
            {
                adornedElement.MaxHeight = parent.ActualHeight;
                adornedElement.MaxWidth = parent.ActualWidth;
            }
        }

        /// <summary>
        /// リサイズドラッグの完了時に行う処理
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">ハンドラ引数</param>
        private void DragCompletedHandler(object sender, DragCompletedEventArgs e)
        {
            // A mouse drag is saved only once it ends.
            this.UpdateText();
        }

        /// <summary>
        /// Capturing the touch keeps TouchMove coming after the finger leaves the handle; the move
        /// and up handlers are attached for each gesture.
        /// </summary>
        private void BottomRight_TouchDown(object sender, TouchEventArgs e)
        {
            this.bottomRight.CaptureTouch(e.TouchDevice);
            this.bottomRight.TouchMove += this.BottomRight_TouchMove;
            this.bottomRight.TouchUp += this.BottomRight_TouchUp;
        }

        private void BottomRight_TouchMove(object sender, TouchEventArgs e)
        {
            // The first move of a gesture only records a point, so the size changes starting from
            // the second move.
            if (this.previousTouchPoint.HasValue == false)
            {
                this.previousTouchPoint = e.GetTouchPoint(null).Position;
                return;
            }

            // Positions use null as the reference element, so deltas are measured between
            // successive points in the same space.
            Point pos = e.GetTouchPoint(null).Position;
            double deltaHorizontal = pos.X - this.previousTouchPoint.Value.X;
            double deltaVertical = pos.Y - this.previousTouchPoint.Value.Y;

            // Moving from (100,100) to (110,120) gives dx 10 and dy 20, and these go through the
            // same sizing rules as a mouse drag.
            this.DragDeltaHandler(sender, new DragDeltaEventArgs(deltaHorizontal, deltaVertical));
            this.previousTouchPoint = pos;
        }

        private void BottomRight_TouchUp(object sender, TouchEventArgs e)
        {
            // Clearing previousTouchPoint and detaching the handlers makes the next TouchDown
            // start a new gesture, and UpdateText then saves the result.
            this.bottomRight.ReleaseTouchCapture(e.TouchDevice);
            this.previousTouchPoint = null;
            this.bottomRight.TouchMove -= this.BottomRight_TouchMove;
            this.bottomRight.TouchUp -= this.BottomRight_TouchUp;

            this.UpdateText();
        }

    }
}
