/*
 * Command whose execution only sets MainPlotterControls.IsSaveOpen to true; CanExecute always
 * returns true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Online.ApplicationWide;

namespace Online.Helpers
{
    public class SaveCommand : ICommand
    {
        [field: NonSerializedAttribute()]
        public event EventHandler CanExecuteChanged;
        const string fileNameSave = "D://tempSave.bmp";

        /// <summary>
        /// From a thread other than the dispatcher's, the raise is marshalled with a blocking
        /// Invoke. With no subscribers nothing happens.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(() => CanExecuteChanged.Invoke(this, EventArgs.Empty));
                else
                    CanExecuteChanged.Invoke(this, EventArgs.Empty);
            }
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Runs even during shutdown, as there is no IsAppClosing check.
            AppResources.MyMainViewModel.MainPlotterControls.IsSaveOpen = true;
        }
    }
}
