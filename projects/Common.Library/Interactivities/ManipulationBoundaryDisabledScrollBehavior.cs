/*
 * Suppresses the boundary feedback WPF gives when a touch manipulation scrolls an attached
 * ScrollViewer past its content edge. Attaching hooks Loaded and Unloaded. Loaded subscribes to
 * ManipulationBoundaryFeedback and Unloaded unsubscribes, so the handler runs only while the
 * viewer is in the visual tree. Marking the event handled stops it from reaching the window.
 */
namespace _selmeTro.Common.Wpf.Interactivities
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interactivity;

    /// <summary>
    /// ScrollViewerの振る舞い
    /// </summary>
    public class ManipulationBoundaryDisabledScrollBehavior : Behavior<ScrollViewer>
    {
        /// <summary>Initializes a new instance of the ManipulationBoundaryDisabledScrollBehavior class.</summary>
        public ManipulationBoundaryDisabledScrollBehavior()
        {
        }

        /// <summary>
        /// Only lifecycle events are hooked here; the feedback handler waits until the viewer
        /// loads.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.Loaded += new RoutedEventHandler(AssociatedObject_Loaded);
            base.AssociatedObject.Unloaded += new RoutedEventHandler(AssociatedObject_Unloaded);
        }

        /// <summary>
        /// Loaded can fire again after an unload; each Unloaded removes the handler, so
        /// subscriptions stay paired.
        /// </summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            base.AssociatedObject.ManipulationBoundaryFeedback += new System.EventHandler<ManipulationBoundaryFeedbackEventArgs>(AssociatedObject_ManipulationBoundaryFeedback);
        }

        private void AssociatedObject_Unloaded(object sender, RoutedEventArgs e)
        {
            // A new delegate instance still unsubscribes, because delegate equality compares
            // target and method.
            base.AssociatedObject.ManipulationBoundaryFeedback -= new System.EventHandler<ManipulationBoundaryFeedbackEventArgs>(AssociatedObject_ManipulationBoundaryFeedback);
        }

        /// <summary>タッチやマウスで操作した際のバウンドフィードバックにはしない措置。</summary>
        /// <param name="sender">The ScrollViewer.</param>
        /// <param name="e">ManipulationBoundaryFeedbackEventArgs</param>
        private void AssociatedObject_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handled stops the bubbling event, so the window is not pushed when scrolling hits
            // the end.
            e.Handled = true;
        }
    }
}
