// Stand-in for System.Windows.Interactivity (Blend SDK, not served by NuGet): only the members Program calls.
namespace System.Windows.Interactivity
{
    /// <summary>Attached collections of behaviors and triggers (usable in XAML as i:Interaction.Behaviors / i:Interaction.Triggers).</summary>
    public static class Interaction
    {
        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new FrameworkPropertyMetadata(null, OnCollectionChanged));

        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null, OnCollectionChanged));

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }

        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection();
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        /// <summary>
        /// Unlike the Blend SDK, which throws InvalidOperationException when the new collection is
        /// already attached to an object, this stub does not check that itself before attaching the
        /// collection.
        /// </summary>
        private static void OnCollectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var oldCollection = e.OldValue as IAttachedObject;
            if (oldCollection != null)
                oldCollection.Detach();
            var newCollection = e.NewValue as IAttachedObject;
            if (newCollection != null)
                newCollection.Attach(obj);
        }
    }
}
