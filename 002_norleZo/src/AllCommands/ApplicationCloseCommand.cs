/*
 * Closes the main window on request, unless the application is already flagged as closing.
 * CanExecuteChanged is marshalled onto the UI dispatcher before it is raised.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class ApplicationCloseCommand : ICommand
    {
        [field: NonSerializedAttribute()] 
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // A caller on a non-UI thread is blocked by Invoke until the handlers finish on
                // the UI thread.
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
            // Execute calls Close directly on the calling thread, so it must run on the thread
            // that owns the main window. Requests made after IsAppClosing is set are ignored.
            if (!AppFlagsAndLocks.IsAppClosing)
                AppResources.MyMainWindow.Close();
        }
    }
}
