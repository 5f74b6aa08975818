/*
 * Implements ICommand, and when not closing, Execute queues InternalExecute on the UI dispatcher
 * at Background priority. CanExecuteChanged is raised on that dispatcher as well.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class ResolveOperationsCommand : ICommand
    {
        [field: NonSerializedAttribute()] 
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged(this, EventArgs.Empty)));
                else
                    CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            // don't use this function - overriding the CanExecute function, always returning true
            return true;
        }

        public void Execute(object parameter)
        {
            // Background priority runs after all normal, input and render work, but before idle
            // items, so InternalExecute does not hold up the user interface.
            if (!AppFlagsAndLocks.IsAppClosing)
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute),
                                DispatcherPriority.Background);
        }
        private void InternalExecute()
        {
            
        }


        public delegate void MyDelegate();
    }
}
