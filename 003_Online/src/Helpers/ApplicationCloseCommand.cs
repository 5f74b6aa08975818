/*
 * Command that closes the main window through AppResources unless the application is already
 * closing; CanExecute always returns true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Online.ApplicationWide;

namespace Online.Helpers
{
    public class ApplicationCloseCommand : ICommand
    {
        [field: NonSerializedAttribute()]
        public event EventHandler CanExecuteChanged;


        /// <summary>
        /// Raises CanExecuteChanged on AppResources.MyDispatcher. From another thread it uses a
        /// blocking Invoke, so UI-bound handlers run on the dispatcher's thread. With no
        /// subscribers it does nothing.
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
            // No Close is issued while IsAppClosing is set.
            if (!AppFlagsAndLocks.IsAppClosing)
                AppResources.MyMainWindow.Close();
        }
    }
}
