// Stand-in for Blend's Microsoft.Expression.Interactivity.Layout.FluidMoveBehavior (Microsoft.Expression.Interactions, not served by NuGet): only the members Program calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Microsoft.Expression.Interactivity.Layout
{
    /// <summary>While active, animates the children of a panel from their old place to their new one whenever layout moves them.</summary>
    public sealed class FluidMoveBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(FluidMoveBehavior), new PropertyMetadata(true));

        /// <summary>
        /// Fixed at one second here; Blend exposes the length as a settable Duration property whose
        /// default is one second.
        /// </summary>
        private static readonly Duration Duration = new Duration(TimeSpan.FromSeconds(1));

        private readonly Dictionary<UIElement, Point> positions = new Dictionary<UIElement, Point>();

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LayoutUpdated += OnLayoutUpdated;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.LayoutUpdated -= OnLayoutUpdated;
            positions.Clear();
            base.OnDetaching();
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // Only the children of a Panel move in this stub; Blend's behavior, with its default
            // AppliesTo of Self, animates the associated element itself.
            var panel = AssociatedObject as Panel;
            if (panel == null || !IsActive)
                return;
            var seen = new HashSet<UIElement>();
            foreach (UIElement child in panel.Children)
            {
                seen.Add(child);
                var now = (Point)VisualTreeHelper.GetOffset(child);
                Point before;
                if (positions.TryGetValue(child, out before) && before != now)
                    Slide(child, before - now);
                positions[child] = now;
            }
            foreach (var gone in new List<UIElement>(positions.Keys))
            {
                if (!seen.Contains(gone))
                    positions.Remove(gone);
            }
        }

        private void Slide(UIElement child, Vector offset)
        {
            var translate = child.RenderTransform as TranslateTransform;
            if (translate == null || translate.IsFrozen)
                child.RenderTransform = translate = new TranslateTransform();
            var ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            // Start where the child is seen now (old layout place plus the running offset) and slide to its new layout place.
            translate.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(offset.X + translate.X, 0, Duration) { EasingFunction = ease });
            translate.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(offset.Y + translate.Y, 0, Duration) { EasingFunction = ease });
        }
    }
}
