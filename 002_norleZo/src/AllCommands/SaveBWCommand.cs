/*
 * Starts the black-and-white operation of the shared VisualSaverAndPrinter with argument 1 when
 * not closing. Change notification goes through the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class SaveBWCommand : ICommand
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
            // Passes 1, the same value SaveColoredCommand gives ColoredUIAsync; print variants
            // pass 2 and clipboard variants pass 0.
            if (!AppFlagsAndLocks.IsAppClosing)
                Singleton.VisualSaverAndPrinter.Instance.BWUIAsync(1);
        }
    }
}
