/*
 * A command that checks the application-closing flag when executed and always reports itself
 * executable. CanExecuteChanged is raised on the application dispatcher, and calls from other
 * threads are marshalled there through a blocking Invoke.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Toggle start/stop command
    /// </summary>
    public class ToggleStartStopCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            // The null check skips raising the event when nothing has subscribed.
            if (CanExecuteChanged != null)
            {
                // On the dispatcher's own thread, handlers run inline without the Invoke round
                // trip.
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                {
                    AppResources.MyDispatcher.Invoke(() => CanExecuteChanged(this, EventArgs.Empty));
                }

                else
                {
                    CanExecuteChanged(this, EventArgs.Empty);
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                
            }     
        }
    }
}
