// Stand-in for Artefact Animator 4.x (not served by NuGet): only the members Program calls, run as WPF animations.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Artefact.Animation
{
    /// <summary>Raised when an ease ends (percent is 1).</summary>
    public delegate void EaseObjectHandler(EaseObject eo, double percent);

    /// <summary>One running ease of one or more properties.</summary>
    public class EaseObject
    {
        private int running;

        public event EaseObjectHandler Complete;

        internal void Started()
        {
            running++;
        }

        internal void Finished()
        {
            if (--running > 0)
                return;
            var handler = Complete;
            if (handler != null)
                handler(this, 1.0);
        }
    }

    /// <summary>The easing curves Program uses.</summary>
    public static class AnimationTransitions
    {
        public static IEasingFunction CubicEaseInOut
        {
            get { return new CubicEase { EasingMode = EasingMode.EaseInOut }; }
        }

        public static IEasingFunction SineEaseOut
        {
            get { return new SineEase { EasingMode = EasingMode.EaseOut }; }
        }
    }

    /// <summary>Eases dependency properties to new values.</summary>
    public static class ArtefactAnimator
    {
        private static readonly ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, AnimationTimeline>> Current =
            new ConditionalWeakTable<DependencyObject, Dictionary<DependencyProperty, AnimationTimeline>>();

        public static EaseObject AddEase(DependencyObject target, DependencyProperty property, object value, double time)
        {
            var easeObject = new EaseObject();
            Ease(easeObject, target, property, value, time, null, 0);
            return easeObject;
        }

        internal static void Ease(EaseObject easeObject, DependencyObject target, DependencyProperty property, object value, double time, IEasingFunction ease, double delay)
        {
            var animatable = target as IAnimatable;
            if (animatable == null)
                throw new ArgumentException("The target cannot be animated.", "target");
            AnimationTimeline animation;
            var duration = new Duration(TimeSpan.FromSeconds(time));
            if (value is Point)
                animation = new PointAnimation((Point)value, duration) { EasingFunction = ease };
            else
            {
                value = Convert.ToDouble(value);
                animation = new DoubleAnimation((double)value, duration) { EasingFunction = ease };
            }
            animation.BeginTime = TimeSpan.FromSeconds(delay);

            var running = Current.GetOrCreateValue(target);
            running[property] = animation;
            easeObject.Started();
            animation.Completed += (s, e) =>
            {
                AnimationTimeline latest;
                if (running.TryGetValue(property, out latest) && latest == animation)
                {
                    // Keep the end value as the base value and let go of the animation.
                    running.Remove(property);
                    target.SetValue(property, value);
                    animatable.BeginAnimation(property, null);
                }
                easeObject.Finished();
            };
            animatable.BeginAnimation(property, animation, HandoffBehavior.SnapshotAndReplace);
        }
    }

    /// <summary>Extensions that move and scale elements through a normalized TransformGroup.</summary>
    public static class ArtefactAnimatorExtensions
    {
        public static EaseObject SlideTo(this UIElement element, double x, double y, double time = 1.0, IEasingFunction ease = null, double delay = 0)
        {
            var group = element.NormalizeTransformGroup();
            var easeObject = new EaseObject();
            var translate = (TranslateTransform)group.Children[3];
            ArtefactAnimator.Ease(easeObject, translate, TranslateTransform.XProperty, x, time, ease, delay);
            ArtefactAnimator.Ease(easeObject, translate, TranslateTransform.YProperty, y, time, ease, delay);
            return easeObject;
        }

        public static EaseObject ScaleTo(this UIElement element, double scaleX, double scaleY, double time, IEasingFunction ease, double delay)
        {
            var group = element.NormalizeTransformGroup();
            var easeObject = new EaseObject();
            var scale = (ScaleTransform)group.Children[0];
            ArtefactAnimator.Ease(easeObject, scale, ScaleTransform.ScaleXProperty, scaleX, time, ease, delay);
            ArtefactAnimator.Ease(easeObject, scale, ScaleTransform.ScaleYProperty, scaleY, time, ease, delay);
            return easeObject;
        }

        /// <summary>Makes the RenderTransform a TransformGroup of Scale, Skew, Rotate and Translate (in that order), keeping the current values.</summary>
        public static TransformGroup NormalizeTransformGroup(this UIElement element)
        {
            var group = element.RenderTransform as TransformGroup;
            if (group != null && !group.IsFrozen && group.Children.Count == 4
                && group.Children[0] is ScaleTransform && group.Children[1] is SkewTransform
                && group.Children[2] is RotateTransform && group.Children[3] is TranslateTransform)
                return group;

            var scale = new ScaleTransform();
            var skew = new SkewTransform();
            var rotate = new RotateTransform();
            var translate = new TranslateTransform();
            var old = element.RenderTransform;
            if (old != null && !old.Value.IsIdentity)
            {
                var m = old.Value;
                translate.X = m.OffsetX;
                translate.Y = m.OffsetY;
                scale.ScaleX = Math.Sqrt(m.M11 * m.M11 + m.M12 * m.M12);
                scale.ScaleY = Math.Sqrt(m.M21 * m.M21 + m.M22 * m.M22);
                rotate.Angle = Math.Atan2(m.M12, m.M11) * 180 / Math.PI;
            }
            group = new TransformGroup();
            group.Children.Add(scale);
            group.Children.Add(skew);
            group.Children.Add(rotate);
            group.Children.Add(translate);
            element.RenderTransform = group;
            return group;
        }
    }
}
