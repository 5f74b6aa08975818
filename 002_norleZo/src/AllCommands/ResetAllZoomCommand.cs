/*
 * Resets all zoom steps for the view tab currently selected in the main window by passing that
 * tab's index to the main view model's zooming history. The reset is skipped while the application
 * is closing. The command is always executable, and CanExecuteChanged is delivered on the
 * application dispatcher thread.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Reset all zoom
    /// </summary>
    public class ResetAllZoomCommand : ICommand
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
                // SelectedIndex is read when the command fires, so the reset targets whichever tab
                // is selected at that moment.
                AppResources.MyMainViewModel.ZoomingHistory.ResetAllZoom(AppResources.MyMainWindow.ViewTabs.SelectedIndex);
            }
        }
    }
}
