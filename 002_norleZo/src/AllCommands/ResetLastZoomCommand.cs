/*
 * Asks the main view model's zooming history to reset the last zoom, unless the application is
 * closing. CanExecute always returns true, and CanExecuteChanged is raised on the application
 * dispatcher, with calls from other threads marshalled there.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Reset last zoom
    /// </summary>
    public class ResetLastZoomCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                {
                    // Invoke is synchronous: a caller on a background thread waits until every
                    // handler has finished on the dispatcher thread.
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
            // While the closing flag is set, the call is skipped entirely, so a key or button
            // press during shutdown has no effect.
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                AppResources.MyMainViewModel.ZoomingHistory.ResetLastZoom();
            }     
        }
    }
}
