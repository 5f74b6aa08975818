/*
 * Implements ICommand with CanExecute always true and CanExecuteChanged raised on the UI
 * dispatcher. The Execute body takes no action on the parameter and reads no shared state.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class GeneralSettingsCommand : ICommand
    {
        [field: NonSerializedAttribute()] 
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // From a non-UI thread, the event is raised through a blocking Invoke so that
                // handlers touch controls only on their own thread.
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
            
        }
    }
}
