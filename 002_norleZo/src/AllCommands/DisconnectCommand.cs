/*
 * Implements ICommand with CanExecute answering true and CanExecuteChanged raised on the
 * application's UI dispatcher. Execute wraps its body in a handler that logs any exception to the
 * error file with the class and method names.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Reflection;
using GeneralItems.Classes;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class DisconnectCommand : ICommand
    {
        [field: NonSerializedAttribute()]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Any thread other than the UI thread is routed through Invoke and blocks until
                // the handlers have run there.
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged(this, EventArgs.Empty)));
                else
                    CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The answer is constant, so bound controls stay enabled even after CanExecuteChanged is
        /// raised.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            // don't use this function - overriding the CanExecute function, always returning true
            return true;
        }

        public void Execute(object parameter)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
