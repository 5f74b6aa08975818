/*
 * Starts the black-and-white operation of the shared VisualSaverAndPrinter with argument 2 when
 * the application is not closing. CanExecuteChanged is raised on the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class PrintBWCommand : ICommand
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
            // Passes 2, the same value PrintColoredCommand gives ColoredUIAsync; the save variants
            // pass 1 and the clipboard variants pass 0.
            if (!AppFlagsAndLocks.IsAppClosing)
                Singleton.VisualSaverAndPrinter.Instance.BWUIAsync(2);
        }
    }
}
