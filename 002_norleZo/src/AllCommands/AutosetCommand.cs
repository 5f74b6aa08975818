/*
 * Forwards execution to the autoset command held by the main view model's autoset manager, but
 * only when the application is not closing and SharedFlags reports a connection. CanExecute is
 * always true, and CanExecuteChanged is always raised on the application dispatcher thread.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;
using SharedOnlineAndViewer.SingleInstance;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Autoset command
    /// </summary>
    public class AutosetCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Dispatcher.FromThread returns null on a thread without a dispatcher, so any
                // worker thread takes the Invoke branch.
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
                // The forwarded command receives this command object as its parameter rather than
                // the incoming one.
                if (SharedFlags.Instance.IsConnected)
                    AppResources.MyMainViewModel.MyAutoSetManager.AutoSetCmd.Execute(this);
            }     
        }
    }
}
