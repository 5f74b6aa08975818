/*
 * Starts the colored operation of the shared VisualSaverAndPrinter with argument 1 when the
 * application is not closing. Change notification goes through the UI dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Windows;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class SaveColoredCommand : ICommand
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
            // Not awaited, so Execute returns at once. The value 1 matches SaveBWCommand's
            // argument to BWUIAsync.
            if (!AppFlagsAndLocks.IsAppClosing)
                Singleton.VisualSaverAndPrinter.Instance.ColoredUIAsync(1);
        }
    }
}
