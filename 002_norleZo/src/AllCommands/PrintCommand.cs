/*
 * Sets IsPrintOpen on the main view model's plotter controls, leaving what happens next to
 * whatever observes that flag. CanExecuteChanged is raised on the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class PrintCommand : ICommand
    {
        private const string fileNamePrint = "D://tempPrint.bmp";
        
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
            // Unlike the BW and colored variants, this does not check IsAppClosing, so it sets the
            // flag even during shutdown.
            AppResources.MyMainViewModel.MainPlotterControls.IsPrintOpen = true;
        }
    }
}
