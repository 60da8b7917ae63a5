/*
 * Cleans up the behaviors on a StackPanel once the panel unloads or this behavior is detached.
 * OnAttached hooks the panel's Unloaded event through an EventSweep. The Unloaded handler releases
 * that hookup and then runs OnDispose. OnDetaching also calls OnDispose, so the cleanup can run
 * from either path.
 */
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using Common.Library;
using Desktop.ViewModels.Windows;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;
using Desktop.Views.StackFile;

namespace Desktop.Views.Behaviors
{
    /// <summary>
    /// StackPanelのざっくり管理。
    /// </summary>
    public class StackPanelUnloadBehavior : Behavior<StackPanel>
    {
        // Loadしたイベントは、解除することにした。
        // Unloadしたイベントは、解除できないと思うので、一旦スクラップ処理。
        EventSweep esweep = new EventSweep();

        /// <summary>
        /// アタッチ処理。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // Registered by event name through esweep rather than with +=, so that UnloadedHandler
            // can release it again with LeaveEventListener.
            esweep.EntryEventListener(this.AssociatedObject, "Unloaded", new RoutedEventHandler(UnloadedHandler));
        }

        /// <summary>
        /// ディタッチ処理。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.OnDispose();
        }

        /// <summary>
        /// 解放処理。
        /// </summary>
        private void UnloadedHandler(object sender, RoutedEventArgs e)
        {
            esweep.LeaveEventListener();
            this.OnDispose();
        }

        /// <summary>
        /// 捨てる。
        /// </summary>
        private void OnDispose()
        {
            var panel = this.AssociatedObject;

            // FluidMoveBehavior instances are switched off before they are detached. The loop only
            // detaches them and leaves them in the collection until the Clear below.
            var fluidMoves = Interaction.GetBehaviors(panel).OfType<Microsoft.Expression.Interactivity.Layout.FluidMoveBehavior>();
            foreach (var fluidMove in fluidMoves)
            {
                fluidMove.IsActive = false;
                fluidMove.Detach();
            }
            // The collection is read again after the loop. Clear then removes every remaining
            // behavior, which can include this one, and is skipped when nothing is left.
            var behavior = Interaction.GetBehaviors(panel);
            if (behavior.Count > 0)
            {
                behavior.Clear();
            }
        }
    }
}
