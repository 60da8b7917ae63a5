/*
 * A custom WPF control that draws one straight line along its top edge or its left edge. Colour,
 * thickness, dash pattern, dash cap and direction are dependency properties, so XAML, styles and
 * bindings can set them. The static constructor registers those properties with their defaults,
 * and the CLR properties are thin wrappers over GetValue and SetValue. OnRender builds a Pen from
 * the current values on each render pass and draws the line across the control's full rendered
 * width or height.
 */
using System.Windows;
using System.Windows.Media;

namespace Common.Library
{
    /// <summary>
    /// ビジュアル上でライン(線)を表示させるのに使用するカスタムコントロールです。
    /// </summary>
    public class Line : System.Windows.Controls.Control
    {
        /// <summary>
        /// Stroke（線の色）のDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty StrokeProperty;
        /// <summary>
        /// StrokeThickness（線の太さ）のDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty;
        /// <summary>
        /// DashCap（DashStyleの使用時の開始キャップ）のDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty DashCapProperty;
        /// <summary>
        /// DashStyle（破線パターンを描くのに使用するパターン）のDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty DashStyleProperty;
        /// <summary>
        /// Orientation（方向）のDependencyPropertyです。
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;
 
        /// <summary>
        /// Initializes all of the static properties for the Line class.
        /// </summary>
        static Line()
        {
            // The defaults are a black stroke 1.0 wide, flat dash caps, an empty DashStyle and
            // horizontal orientation, so an unstyled Line draws a solid black horizontal line.
            StrokeProperty = DependencyProperty.Register(
                    "Stroke", typeof(Brush), typeof(Line),
                    new UIPropertyMetadata(Brushes.Black));
            StrokeThicknessProperty = DependencyProperty.Register(
                    "StrokeThickness", typeof(double), typeof(Line),
                    new UIPropertyMetadata(1.0));
            DashCapProperty = DependencyProperty.Register(
                    "DashCap", typeof(PenLineCap), typeof(Line),
                    new UIPropertyMetadata(PenLineCap.Flat));
            // This DashStyle instance is created once and serves as the shared default for every
            // Line. A DashStyle with no dashes strokes as a solid line.
            DashStyleProperty = DependencyProperty.Register(
                    "DashStyle", typeof(DashStyle), typeof(Line),
                    new UIPropertyMetadata(new DashStyle()));
            OrientationProperty = DependencyProperty.Register(
                 "Orientation", typeof(System.Windows.Controls.Orientation), typeof(Line),
                 new UIPropertyMetadata(System.Windows.Controls.Orientation.Horizontal));

            // Overriding the default style key makes WPF look up a theme style keyed by the Line
            // type instead of the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Line),
                    new FrameworkPropertyMetadata(typeof(Line)));
        }

        /// <summary>
        /// Stroke（線の色）を取得または設定します。
        /// </summary>
        public Brush Stroke
        {
            get
            {
                // GetValue returns the effective value, so a style setter or binding wins over the
                // registered default.
                return (Brush)GetValue(StrokeProperty);
            }
            set
            {
                SetValue(StrokeProperty, value);
            }
        }

        /// <summary>
        /// 線の太さを取得または設定します。
        /// </summary>
        public double StrokeThickness
        {
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        /// <summary>
        /// DashCap（破線パターン{DashStyle}の開始キャップ）を取得または設定します。
        /// </summary>
        public PenLineCap DashCap
        {
            get
            {
                return (PenLineCap)GetValue(DashCapProperty);
            }
            set
            {
                SetValue(DashCapProperty, value);
            }
        }

        /// <summary>
        /// DashStyle（破線パターンを描くのに使用するパターン）を取得または設定します。
        /// </summary>
        public DashStyle DashStyle
        {
            get
            {
                return (DashStyle)GetValue(DashStyleProperty);
            }
            set
            {
                SetValue(DashStyleProperty, value);
            }
        }

        /// <summary>
        /// Orientation（線の方向）を取得または設定します。
        /// </summary>
        public System.Windows.Controls.Orientation Orientation
        {
            get { return (System.Windows.Controls.Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// スタイル（普通じゃないときだけ色変更とか）による描画準備を行います。
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A new Pen is built on every render, so the next render picks up any change to
            // Stroke, StrokeThickness, DashCap or DashStyle.
            var pen = new Pen(Stroke, StrokeThickness);
            // DashCap only shapes the ends of dash segments; with the default empty DashStyle it
            // has no visible effect.
            pen.DashCap = DashCap;
            pen.DashStyle = DashStyle;

            // 横方向の場合
            if (Orientation == System.Windows.Controls.Orientation.Horizontal)
            {
                // Both ends sit at y = 0, so a 200 x 10 control gets a line from (0,0) to (200,0).
                // The pen is centred on that path, so with thickness 2 the stroke covers y = -1 to
                // 1.
                drawingContext.DrawLine(pen, new Point(0, 0), new Point(this.RenderSize.Width, 0));
            }
            else
            {
                // Every value other than Horizontal draws vertically, from (0,0) down to (0,
                // RenderSize.Height) along the left edge.
                drawingContext.DrawLine(pen, new Point(0, 0), new Point(0, this.RenderSize.Height));
            }
        }
    }
}
