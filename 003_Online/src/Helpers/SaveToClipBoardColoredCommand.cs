/*
 * Command that starts VisualSaverAndPrinter.ColoredUIAsync in copy mode as soon as it executes,
 * unless the application is closing; CanExecute always returns true.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Online.ApplicationWide;
using Online.Singleton;
using SharedOnlineAndViewer.Singleton;

namespace Online.Helpers
{
    public class SaveToClipBoardColoredCommand : ICommand
    {
        [field: NonSerializedAttribute()]
        public event EventHandler CanExecuteChanged;
        const string fileNameSave = "D://tempSave.bmp";

        /// <summary>
        /// Raises CanExecuteChanged on AppResources.MyDispatcher, blocking on Invoke when called
        /// from another thread.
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
            // Skipped while IsAppClosing is set, so nothing is started during shutdown.
            if (!AppFlagsAndLocks.IsAppClosing)
                VisualSaverAndPrinter.Instance.ColoredUIAsync((int)Mode.Copy);
        }
    }
}
