// Stand-in for System.Windows.Interactivity (Blend SDK, not served by NuGet): only the members Program calls.
using System.Reflection;
using System.Windows.Input;

namespace System.Windows.Interactivity
{
    /// <summary>Runs its actions, with the event's arguments, when the associated object raises the event named EventName.</summary>
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            eventInfo = AssociatedObject.GetType().GetEvent(EventName);
            if (eventInfo == null)
                throw new InvalidOperationException(AssociatedObject.GetType().Name + " has no event " + EventName + ".");
            handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance));
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        protected override void OnDetaching()
        {
            eventInfo.RemoveEventHandler(AssociatedObject, handler);
            base.OnDetaching();
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }
    }

    /// <summary>Executes Command when its trigger fires, if the command can execute.</summary>
    public sealed class InvokeCommandAction : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        protected override void Invoke(object parameter)
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
                command.Execute(null);
        }
    }
}
