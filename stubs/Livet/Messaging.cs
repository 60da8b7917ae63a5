// Stand-in for Livet 1.x (not served by NuGet): only the members Program calls.
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Livet.Messaging
{
    /// <summary>A message from a view model to the actions of its view, picked by MessageKey.</summary>
    public class InteractionMessage : Freezable
    {
        public static readonly DependencyProperty MessageKeyProperty =
            DependencyProperty.Register("MessageKey", typeof(string), typeof(InteractionMessage), new PropertyMetadata(null));

        public InteractionMessage() { }

        public InteractionMessage(string messageKey)
        {
            MessageKey = messageKey;
        }

        public string MessageKey
        {
            get { return (string)GetValue(MessageKeyProperty); }
            set { SetValue(MessageKeyProperty, value); }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InteractionMessage();
        }
    }

    /// <summary>A message the view answers through Response.</summary>
    public abstract class ResponsiveInteractionMessage : InteractionMessage
    {
        protected ResponsiveInteractionMessage() { }

        protected ResponsiveInteractionMessage(string messageKey) : base(messageKey) { }

        internal abstract object ResponseObject { get; set; }
    }

    /// <summary>A message the view answers with a value of type T.</summary>
    public class ResponsiveInteractionMessage<T> : ResponsiveInteractionMessage
    {
        public ResponsiveInteractionMessage() { }

        public ResponsiveInteractionMessage(string messageKey) : base(messageKey) { }

        public T Response { get; set; }

        internal override object ResponseObject
        {
            get { return Response; }
            set { Response = (T)value; }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new ResponsiveInteractionMessage<T>();
        }
    }

    /// <summary>Arguments of InteractionMessenger.Raised.</summary>
    public class InteractionMessageRaisedEventArgs : EventArgs
    {
        public InteractionMessageRaisedEventArgs(InteractionMessage message)
        {
            Message = message;
        }

        public InteractionMessage Message { get; private set; }
    }

    /// <summary>Sends messages from a view model to the triggers listening on it.</summary>
    public class InteractionMessenger
    {
        public event EventHandler<InteractionMessageRaisedEventArgs> Raised;

        public void Raise(InteractionMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            var handler = Raised;
            if (handler == null)
                return;
            Freeze(message);
            handler(this, new InteractionMessageRaisedEventArgs(message));
        }

        public Task RaiseAsync(InteractionMessage message)
        {
            if (message == null)
                throw new ArgumentNullException("message");
            Freeze(message);
            return Task.Run(() => Raise(message));
        }

        private static void Freeze(InteractionMessage message)
        {
            try
            {
                if (!message.IsFrozen && message.CanFreeze)
                    message.Freeze();
            }
            catch (NotImplementedException)
            {
                // Mono's WindowsBase (where the tests run) cannot freeze: the message goes on unfrozen there.
            }
        }

        public T GetResponse<T>(T message) where T : ResponsiveInteractionMessage
        {
            Raise(message);
            return message;
        }
    }
}
