using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A command whose CanExecute is re-queried only when the owner calls OnCanExecuteChanged.
    /// Without a canExecute predicate the command can always execute. CanExecuteChanged goes to
    /// the dispatcher of the thread that made the command (the UI thread), queued without waiting
    /// when raised from another thread; made on a thread without one, it is raised on the caller's.
    /// </summary>
    public class DelegateCommandManual<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;
        private readonly Dispatcher dispatcher;

        public event EventHandler CanExecuteChanged;

        public DelegateCommandManual(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommandManual(Action<T> execute, Predicate<T> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            execute((T)parameter);
        }

        public void OnCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                if (dispatcher != null && Dispatcher.FromThread(Thread.CurrentThread) != dispatcher)
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => handler(this, EventArgs.Empty)));
                else
                    handler(this, EventArgs.Empty);
            }
        }
    }
}
