/*
 * Toggles the paused state of the main view model's pause view model. It acts only when the
 * application is not closing, SharedFlags reports a connection, and play/pause is enabled.
 * CanExecute always returns true, so these conditions are checked only at execution time.
 * CanExecuteChanged is raised on the application dispatcher thread.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;
using SharedOnlineAndViewer.SingleInstance;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Toggle play/pause command
    /// </summary>
    public class TogglePlayPauseCommand : ICommand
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

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                // Both the connection flag and IsPlayPauseEnabled must be true; if either is
                // false, the press is ignored. When both hold, IsPaused is inverted, for example
                // from false to true.
                if (SharedFlags.Instance.IsConnected & AppResources.MyMainViewModel.MyPauseViewModel.IsPlayPauseEnabled)
                    AppResources.MyMainViewModel.MyPauseViewModel.IsPaused =
                        !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
            }     
        }
    }
}
