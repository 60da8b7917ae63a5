// Stand-in for Livet 1.x (not served by NuGet): only the members Program calls.
using System;
using System.Windows.Input;

namespace Livet.Commands
{
    /// <summary>Base of the commands: raises CanExecuteChanged on the UI thread.</summary>
    public abstract class Command
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            var dispatcher = DispatcherHelper.UIDispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(RaiseCanExecuteChanged));
                return;
            }
            var handler = CanExecuteChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    /// <summary>A command without parameter.</summary>
    public sealed class ViewModelCommand : Command, ICommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public ViewModelCommand(Action execute) : this(execute, null) { }

        public ViewModelCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute
        {
            get { return canExecute == null || canExecute(); }
        }

        public void Execute()
        {
            if (CanExecute)
                execute();
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute;
        }

        void ICommand.Execute(object parameter)
        {
            Execute();
        }
    }

    /// <summary>A command taking a parameter of type T.</summary>
    public sealed class ListenerCommand<T> : Command, ICommand
    {
        private readonly Action<T> execute;
        private readonly Func<bool> canExecute;

        public ListenerCommand(Action<T> execute) : this(execute, null) { }

        public ListenerCommand(Action<T> execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        private bool CanExecute
        {
            get { return canExecute == null || canExecute(); }
        }

        public void Execute(T parameter)
        {
            if (CanExecute)
                execute(parameter);
        }

        bool ICommand.CanExecute(object parameter)
        {
            return CanExecute;
        }

        void ICommand.Execute(object parameter)
        {
            Execute(parameter == null ? default(T) : (T)parameter);
        }
    }
}
