/*
 * Draws a translucent ghost of a dragged element, and of any elements dragged with it, on an
 * adorner layer, and moves the ghost so that the grabbed point follows the pointer. The
 * constructor records each element once, as a rectangle relative to the dragged element's top-left
 * and a VisualBrush of it, and starts the pointer position at the grab point in layer coordinates.
 * Setting LeftOffset or TopOffset asks the parent AdornerLayer to update. GetDesiredTransform then
 * shifts the drawing by the pointer position minus the grab point.
 */
namespace _selmeTro.Common.Wpf.DragAndDrop
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// ドラッグゴースト。ドラッグ中の要素と一緒にドラッグする要素を半透明で描き、LeftOffset / TopOffset の位置へ動く
    /// </summary>
    public class DragAdorner : Adorner
    {
        /// <summary>描画する要素の位置（ドラッグ中の要素の左上基準）とその見た目</summary>
        private readonly List<KeyValuePair<Rect, Brush>> ghosts = new List<KeyValuePair<Rect, Brush>>();

        /// <summary>ドラッグ中の要素の中で掴んだ位置</summary>
        private readonly Point offset;

        /// <summary>
        /// Pointer position in the adorned layer's coordinates. It starts at the grab point
        /// translated into the layer, so the ghost first appears exactly over the dragged element.
        /// </summary>
        private double leftOffset;
        private double topOffset;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="adornedElement">ゴーストを描くレイヤー</param>
        /// <param name="dragElement">ドラッグ中の要素</param>
        /// <param name="children">一緒にドラッグする要素（ドラッグ中の要素を含んでもよい）</param>
        /// <param name="opacity">不透明度</param>
        /// <param name="offset">ドラッグ中の要素の中で掴んだ位置</param>
        /// <exception cref="System.InvalidOperationException">要素とレイヤーに共通の祖先がない</exception>
        public DragAdorner(UIElement adornedElement, UIElement dragElement, List<UIElement> children, double opacity, Point offset)
            : base(adornedElement)
        {
            this.offset = offset;
            this.Opacity = opacity;
            // With hit testing off, the ghost does not take pointer hits away from the elements
            // underneath it.
            this.IsHitTestVisible = false;

            var elements = new List<UIElement>();
            // The dragged element is added first only when children does not already hold it, so
            // it is drawn exactly once, and underneath the rest.
            if (!children.Contains(dragElement))
            {
                elements.Add(dragElement);
            }
            elements.AddRange(children);
            foreach (UIElement element in elements)
            {
                // Positions are relative to the dragged element's top-left, so a child 30 right of
                // it and 10 below it becomes a rectangle at (30,10). TranslatePoint throws
                // InvalidOperationException when the two elements share no common ancestor.
                Point position = element.TranslatePoint(new Point(), dragElement);
                this.ghosts.Add(new KeyValuePair<Rect, Brush>(new Rect(position, element.RenderSize), new VisualBrush(element)));
            }

            // If the dragged element sits at (100,50) in the layer and was grabbed at (20,5), the
            // pointer starts at (120,55).
            Point start = dragElement.TranslatePoint(offset, adornedElement);
            this.leftOffset = start.X;
            this.topOffset = start.Y;
        }

        /// <summary>ポインタの X 位置（レイヤー座標）</summary>
        public double LeftOffset
        {
            get { return this.leftOffset; }
            set
            {
                this.leftOffset = value;
                this.UpdatePosition();
            }
        }

        /// <summary>ポインタの Y 位置（レイヤー座標）</summary>
        public double TopOffset
        {
            get { return this.topOffset; }
            set
            {
                this.topOffset = value;
                this.UpdatePosition();
            }
        }

        /// <summary>ゴーストの描画</summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            foreach (var ghost in this.ghosts)
            {
                drawingContext.DrawRectangle(ghost.Value, null, ghost.Key);
            }
        }

        /// <summary>掴んだ位置がポインタの位置に来るように移動する</summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Continuing the example, a pointer at (120,55) minus the grab point (20,5) moves the
            // drawing origin to (100,50), the dragged element's own spot, and the ghost rectangles
            // are laid out from there.
            result.Children.Add(new TranslateTransform(this.leftOffset - this.offset.X, this.topOffset - this.offset.Y));
            return result;
        }

        private void UpdatePosition()
        {
            // When the adorner is not in a layer yet, the setters only store the values, and they
            // apply the next time GetDesiredTransform is asked.
            var layer = this.Parent as AdornerLayer;
            if (layer != null)
            {
                layer.Update(this.AdornedElement);
            }
        }
    }
}
