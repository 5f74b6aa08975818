/*
 * Calls SelectZoomNone on the main view model's zooming history, unless the application is
 * closing. The command is always executable, and its CanExecuteChanged event is raised on the
 * application dispatcher thread, with a synchronous Invoke when the caller is on a different
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Select no zoom.
    /// </summary>
    public class SelectNoZoomCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Comparing the current thread's dispatcher with the stored application dispatcher
                // decides whether marshalling is needed; on the UI thread the handlers run
                // directly.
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
                AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
            }     
        }
    }
}
