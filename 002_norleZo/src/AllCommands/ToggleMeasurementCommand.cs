/*
 * Flips the measurement visibility flag on the main view model's plotter controls each time it
 * executes, unless the application is closing. The command is always executable, and its
 * CanExecuteChanged event is raised on the application dispatcher, synchronously through Invoke
 * when requested from another thread.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Toggle measurements command
    /// </summary>
    public class ToggleMeasurementCommand : ICommand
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
                // The current flag is read and its opposite is written: visible becomes hidden and
                // hidden becomes visible, so two executions restore the original state.
                if(AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible)
                    AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible = false;
                else
                    AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible = true;
            }     
        }
    }
}
