/*
 * Sets IsSaveOpen on the main view model's plotter controls, leaving the save itself to whatever
 * observes that flag. CanExecuteChanged is raised on the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class SaveCommand : ICommand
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
            // Skips the IsAppClosing test that the BW and colored save variants make, so it runs
            // even while closing.
            AppResources.MyMainViewModel.MainPlotterControls.IsSaveOpen = true;
        }
    }
}
