/*
 * Starts a connection attempt when the command parameter is a string, handing it unchanged to the
 * main view model's connection manager; parameters of other types are ignored. Any exception
 * thrown while starting the attempt is written to the error file with the class and method names.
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
    public class ConnectCommand : ICommand
    {
        [field: NonSerializedAttribute()]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // When called from a non-UI thread, the caller waits in Invoke until the UI thread
                // has run every handler.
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
            try
            {
                // An `is string` test is false for null, so a null parameter starts no attempt.
                if (parameter is string)
                    AppResources.MyMainViewModel.MyConnectionManager.TryConnectAsync(parameter as string);
            }
            catch (Exception ex)
            {
                // TryConnectAsync is not awaited, so only exceptions raised while the call runs
                // synchronously arrive here.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
