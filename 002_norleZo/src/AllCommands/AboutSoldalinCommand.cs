/*
 * Shows the about window as a modal dialog on the application's UI dispatcher. The request is
 * queued from a thread-pool task, which counts itself in the shared queued-changes counter while
 * it runs. Whatever thread calls OnCanExecuteChanged, CanExecuteChanged is raised on that same
 * dispatcher, so handlers run on the UI thread.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;

using GeneralItems.FlagsAndLocks;
using norleZo.Singleton;
using norleZo.Views;
using System.Reflection;
using GeneralItems.Classes;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    public class AboutSoldalinCommand : ICommand
    {
        [field: NonSerializedAttribute()] 
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Dispatcher.FromThread finds no dispatcher for a pool thread, so a call from any
                // thread other than the UI thread goes through Invoke, which blocks the caller
                // until every handler has run.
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
            // Once the application is flagged as closing, no task starts and no window is queued.
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                Task.Run(new Action(() =>
                        {
                            // Every change to the counter is made under this lock, so this
                            // increment and the decrement in finally cannot interleave with other
                            // workers that use the counter.
                            lock (BasicFlagsAndLocks.LockWorkerCounter)
                            {
                                BasicFlagsAndLocks.MyQueuedChangesCounter++;
                            }

                            try
                            {
                                try
                                {
                                    //show the window thread safe in UI Thread:
                                    AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ShowWindow));
                                }
                                catch (TaskCanceledException) { }
                                catch (Exception ex)
                                {
                                    // Only exceptions raised while queuing the call are caught
                                    // here; TaskCanceledException is dropped silently, and
                                    // anything else is logged with the class and method names.
                                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                                }
                            }
                            finally
                            {
                                // Runs on every path, including after a logged exception, so the
                                // counter goes back to its earlier value. BeginInvoke only queues
                                // ShowWindow, so this decrement usually happens before the window
                                // is even created.
                                lock (BasicFlagsAndLocks.LockWorkerCounter)
                                {
                                    BasicFlagsAndLocks.MyQueuedChangesCounter--;
                                }
                            }
                        }));
            }
        }

        private delegate void EmptyDelegate();
        private void ShowWindow()
        {
            AboutWindow aboutWindow = new AboutWindow();
            
            // ShowDialog does not return to the dispatcher call until the user closes the window.
            aboutWindow.ShowDialog();
        }
    }
}
