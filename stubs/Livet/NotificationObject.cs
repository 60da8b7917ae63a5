// Stand-in for Livet 1.x (not served by NuGet): only the members Program calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using Livet.Messaging;

namespace Livet
{
    /// <summary>Base of the models: raises PropertyChanged.</summary>
    [Serializable]
    public class NotificationObject : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
                throw new ArgumentNullException("propertyExpression");
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null)
                throw new NotSupportedException("The expression must name a property.");
            RaisePropertyChanged(memberExpression.Member.Name);
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>Base of the view models: a NotificationObject that owns a Messenger.</summary>
    [Serializable]
    public abstract class ViewModel : NotificationObject
    {
        [NonSerialized]
        private InteractionMessenger messenger;

        public InteractionMessenger Messenger
        {
            get { return messenger ?? (messenger = new InteractionMessenger()); }
        }
    }

    /// <summary>Binds a handler to the PropertyChanged of a model for the life of a view model.</summary>
    public static class ViewModelHelper
    {
        public static void BindNotifyChanged(this INotifyPropertyChanged notifyObject, ViewModel viewModel, PropertyChangedEventHandler handler)
        {
            if (notifyObject == null)
                throw new ArgumentNullException("notifyObject");
            if (viewModel == null)
                throw new ArgumentNullException("viewModel");
            if (handler == null)
                throw new ArgumentNullException("handler");
            notifyObject.PropertyChanged += handler;
        }
    }
}
