/*
 * Implements ICommand, and when not closing, Execute queues InternalExecute on the UI dispatcher
 * at SystemIdle priority. CanExecuteChanged is raised on that dispatcher too.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class PlotSettingsCommand : ICommand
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
            // SystemIdle is among the lowest dispatcher priorities, so InternalExecute waits until
            // rendering, input and other queued work are done and the system is idle.
            if (!AppFlagsAndLocks.IsAppClosing)
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.SystemIdle);
        }
        private void InternalExecute()
        {
            
        }

        private delegate void MyDelegate();
    }
}
