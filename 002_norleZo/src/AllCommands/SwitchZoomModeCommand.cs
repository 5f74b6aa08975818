/*
 * Asks the main view model's zooming history to switch the zoom mode each time it executes, unless
 * the application is closing. CanExecute always returns true, and CanExecuteChanged is raised on
 * the application dispatcher thread whatever thread requests it.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Switches the zoom mode.
    /// </summary>
    public class SwitchZoomModeCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // A thread without a dispatcher gets null here, which differs from the application
                // dispatcher, so such callers are marshalled too.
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
                AppResources.MyMainViewModel.ZoomingHistory.SwitchZoomMode();
            }     
        }
    }
}
