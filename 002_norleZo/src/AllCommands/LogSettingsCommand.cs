/*
 * Implements ICommand, and when not closing, Execute queues InternalExecute on the UI dispatcher
 * at Send priority. CanExecuteChanged is also raised on that dispatcher.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class LogSettingsCommand : ICommand
    {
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
            // Send is the highest dispatcher priority, so this item runs ahead of other queued
            // work, but still after the current dispatcher operation returns.
            if (!AppFlagsAndLocks.IsAppClosing)
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.Send);
        }

        private void InternalExecute(object obj)
        {
        }

        /// <summary>
        /// MyDelegate takes no arguments, so the conversion in Execute binds to the parameterless
        /// InternalExecute overload, not the one taking an object.
        /// </summary>
        public delegate void MyDelegate();

        private void InternalExecute()
        {
        }
    }
}
