/*
 * Opens the vendor website by starting a process for its address on a background task, unless the
 * application is closing. CanExecute always returns true, and CanExecuteChanged is raised on the
 * application dispatcher thread, with calls from other threads marshalled there.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    //Visit Website///////////////////////////////////////////////////////////////
    public class VisitWebsiteCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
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

        ////Website////////////////
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Process.Start runs on a thread-pool task, so the caller returns without waiting for
            // the launch. The task is not awaited, so any exception it throws stays on the task
            // instead of reaching the caller.
            if (!AppFlagsAndLocks.IsAppClosing)
                Task.Run(() => Process.Start(@"http://www.vendor-site.example/"));
        }
    }
}
