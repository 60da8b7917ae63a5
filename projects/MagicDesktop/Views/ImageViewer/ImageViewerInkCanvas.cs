/*
 * An InkCanvas whose measurement is driven by its InnerLayoutSize property rather than by the
 * space its parent offers. MeasureOverride always measures with InnerLayoutSize, and changing that
 * property calls Measure with the new value straight away.
 */
using System.Windows;
using System.Windows.Controls;

namespace Desktop.Views.ImageViewer
{
    public class ImageViewerInkCanvas :InkCanvas
    {
        /// <summary>
        /// The default is an empty Size, 0 by 0, so until the property is set the canvas measures
        /// its content with no room.
        /// </summary>
        public static readonly DependencyProperty InnerLayoutSizeProperty =
            DependencyProperty.Register(
            "InnerLayoutSize",
            typeof(Size),
            typeof(ImageViewerInkCanvas),
            new PropertyMetadata(new Size { }, new PropertyChangedCallback(OnInnerLayoutSizeChanged))
            );
        
        public ImageViewerInkCanvas():base()
        {
        }

        public Size InnerLayoutSize
        {
            get
            {
                return (Size)GetValue(InnerLayoutSizeProperty);
            }
            set
            {
                SetValue(InnerLayoutSizeProperty, value);
            }
        }

        /// <summary>
        /// 継承クラスでオーバーライドされる場合は、要素のコンテンツ サイズを確
        /// 定し、子要素を測定するのに使用するサイズ値を指定できます。
        /// </summary>
        /// <param name="availableSize">要素が指定できるサイズを渡します。非常に大きい値を渡すこともできます。たとえば、連続する方向のサイズを無制限にできます (ス
        /// タック パネルでスクロールが可能な場合など)。</param>
        /// <returns>
        /// この要素と、WPF レイアウト システムが含んでいる
        /// 子要素に必要なサイズ。
        /// </returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // availableSize is ignored: a parent offering 800x600 while InnerLayoutSize is
            // 1200x900 still has the content measured at 1200x900.
            return base.MeasureOverride(InnerLayoutSize);
        }

         /// <summary>
        /// InnerLayoutSizeに変更があったら、その値を反映させるためにReMeasureをかける
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnInnerLayoutSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ImageViewerInkCanvas panel = obj as ImageViewerInkCanvas;
            if (e.NewValue is Size)
            {
                // panel is non-null here because the property is registered only on this type.
                panel.Measure((Size)e.NewValue);
            }
        }

    }
}
