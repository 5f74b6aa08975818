/*
 * Sets IsCopyOpen on the main view model's plotter controls, leaving the copy to whatever observes
 * that flag. CanExecuteChanged is raised on the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class SaveToClipBoardCommand : ICommand
    {
        private const string fileNameSave = "D://tempSave.bmp";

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
            // There is no IsAppClosing test here, unlike the BW and colored clipboard variants, so
            // the flag is set even during shutdown.
            AppResources.MyMainViewModel.MainPlotterControls.IsCopyOpen = true;
        }
    }
}
