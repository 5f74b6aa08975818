using System;
using System.Windows.Input;

namespace GeneralItems.Classes
{
    /// <summary>
    /// A command whose CanExecute is re-queried only when the owner calls OnCanExecuteChanged.
    /// Without a canExecute predicate the command can always execute.
    /// </summary>
    public class DelegateCommandManual<T> : ICommand
    {
        private readonly Action<T> execute;
        private readonly Predicate<T> canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommandManual(Action<T> execute)
            : this(execute, null)
        {
        }

        public DelegateCommandManual(Action<T> execute, Predicate<T> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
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
                handler(this, EventArgs.Empty);
        }
    }
}
