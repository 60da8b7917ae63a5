/*
 * Holds one toast popup message, with its text, close-button visibility and an optional automatic
 * removal. Both the close command and the timer remove the popup the same way: they post a
 * RemoveMessageViewNotification that carries this view model as its payload. IsAutoRemove and Term
 * must be set before Initialize for a timer to start. Uninitialize calls the stored canceler.
 */
using System;
using Livet;
using Livet.Commands;
using _pelreFen.Common.Library.Mvvm;
using System.Windows;
using Common.Library;
using _selmeTro.Common.Wpf.Utility;
using _selmeTro.Common.Wpf.Manager;

namespace Desktop.ViewModels.ToastPopup
{
    public class MessageViewModel : ViewModel, ICleanup
    {
        public bool IsAutoRemove { get; set; }

        public double Term { get; set; }

        public string ResourceKey { get; set; }

        private string message;
        public string Message
        {
            get { return message; }
            set
            {
                // Assigning an equal value returns early, so bindings see no redundant change
                // notification.
                if (object.Equals(message, value))
                {
                    return;
                }
                message = value;
                RaisePropertyChanged("Message");
            }
        }

        private Visibility close;
        public Visibility Close
        {
            get { return close; }
            set
            {
                if (object.Equals(close, value))
                {
                    return;
                }
                close = value;
                RaisePropertyChanged("Close");
            }
        }

        private ViewModelCommand _CloseCommand;
        public ViewModelCommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                {
                    _CloseCommand = new ViewModelCommand(DoClose);
                }
                return _CloseCommand;
            }
        }

        public void DoClose()
        {
            // Passing this instance lets the receiver know which of several messages to remove.
            CommunicationProxy.Instance.PostMessage(
                CommunicationKeyEnum.RemoveMessageViewNotification, this);
        }

        /// <summary>
        /// This starts as a no-op, so Uninitialize has something to call even when Initialize
        /// started no timer.
        /// </summary>
        Action canceler = () => { };

        public void Initialize()
        {
            if (this.IsAutoRemove)
            {
                // Term is passed unchanged to DelayAction, and the canceler it returns is kept so
                // the pending removal can be called off later.
                this.canceler =
                    TimerUtility.DelayAction(
                        this.Term,
                        () => { CommunicationProxy.Instance.PostMessage(CommunicationKeyEnum.RemoveMessageViewNotification, this); });
            }
        }

        public void Uninitialize()
        {
            // This invokes whatever canceler Initialize stored, or the initial no-op.
            this.canceler();
        }
    }
}
