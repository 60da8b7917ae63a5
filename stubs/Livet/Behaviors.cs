// Stand-in for Livet 1.x (not served by NuGet): only the members Program calls.
using System;
using System.Windows;
using System.Windows.Interactivity;
using Livet.Messaging;

namespace Livet.Behaviors.Messaging
{
    /// <summary>An action that receives the messages of an InteractionMessageTrigger.</summary>
    public abstract class InteractionMessageAction<T> : TriggerAction<T> where T : DependencyObject
    {
        protected sealed override void Invoke(object parameter)
        {
            var message = parameter as InteractionMessage;
            if (message != null)
                InvokeAction(message);
        }

        protected abstract void InvokeAction(InteractionMessage message);
    }

    /// <summary>Listens to a Messenger and runs its actions, on the element's thread, for the messages with its MessageKey.</summary>
    public class InteractionMessageTrigger : TriggerBase<FrameworkElement>
    {
        public static readonly DependencyProperty MessengerProperty =
            DependencyProperty.Register("Messenger", typeof(InteractionMessenger), typeof(InteractionMessageTrigger), new PropertyMetadata(null, OnMessengerChanged));

        public InteractionMessenger Messenger
        {
            get { return (InteractionMessenger)GetValue(MessengerProperty); }
            set { SetValue(MessengerProperty, value); }
        }

        public string MessageKey { get; set; }

        private static void OnMessengerChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (InteractionMessageTrigger)obj;
            var oldMessenger = e.OldValue as InteractionMessenger;
            if (oldMessenger != null)
                oldMessenger.Raised -= trigger.MessageReceived;
            var newMessenger = e.NewValue as InteractionMessenger;
            if (newMessenger != null)
                newMessenger.Raised += trigger.MessageReceived;
        }

        private void MessageReceived(object sender, InteractionMessageRaisedEventArgs e)
        {
            var message = e.Message;
            Action deliver = () =>
            {
                if (AssociatedObject == null || !(string.IsNullOrEmpty(MessageKey) || MessageKey == message.MessageKey))
                    return;
                var copy = (InteractionMessage)message.Clone();
                InvokeActions(copy);
                var responsive = message as ResponsiveInteractionMessage;
                if (responsive != null)
                    responsive.ResponseObject = ((ResponsiveInteractionMessage)copy).ResponseObject;
            };
            if (Dispatcher.CheckAccess())
                deliver();
            else
                Dispatcher.Invoke(deliver);
        }

        protected override void OnDetaching()
        {
            var messenger = Messenger;
            if (messenger != null)
                messenger.Raised -= MessageReceived;
            base.OnDetaching();
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            var messenger = Messenger;
            if (messenger != null)
            {
                messenger.Raised -= MessageReceived;
                messenger.Raised += MessageReceived;
            }
        }
    }
}
