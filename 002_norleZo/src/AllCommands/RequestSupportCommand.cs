/*
 * A command that is always reported as executable. It raises CanExecuteChanged on the application
 * dispatcher, so a notification started on another thread is marshalled there before handlers run.
 */
using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    //Request Support///////////////////////////////////////////////////////////////
    public class RequestSupportCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            // The event field stays null until something subscribes, so this check avoids a
            // NullReferenceException when nothing is bound to the command.
            if (CanExecuteChanged != null)
            {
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
           
        }
    }
}
