/*
 * Three WPF commands. One passes an offset removal on to the offset tracker's command, and two
 * open modal settings dialogs owned by the main window. Each command can always execute, ignores
 * its parameter and does nothing once the application is closing. Each raises CanExecuteChanged on
 * the application dispatcher's thread.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Windows.Threading;
namespace Online.Helpers
{
    public class RemoveOffsetCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// When raised from another thread, the event is marshalled onto AppResources.MyDispatcher
        /// with a blocking Invoke, because WPF command sources must be updated on their own UI
        /// thread. On the dispatcher's thread it is raised directly.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(() => CanExecuteChanged(this, EventArgs.Empty));
                else
                    CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The checks run in order: closing, then connection, then logging. The first check that
        /// fails shows its message, and the offset is left as it is.
        /// </summary>
        public void Execute(object parameter)
        {
            if (AppFlagsAndLocks.IsAppClosing == false)
            {
                if (SharedFlags.Instance.IsConnected == false)
                {
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Offset Removal Error", "Can only remove offset in connected state", MessageBoxButton.OK));
                }
                else
                    if(AppResources.MyMainViewModel.MyLoggingManager.IsLogging==true)
                {
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Offset Removal Error", "Can't allow offset removal during logging", MessageBoxButton.OK));
                }
                else
                    AppResources.MyMainViewModel.OffsetTracker.RemoveOffsetCmd.Execute(null);
            }
        }
    }
    public class OpenChannelDetailedSettingWindowCommand : ICommand
    {
        public delegate void MyDelegate();
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(() => CanExecuteChanged(this, EventArgs.Empty));
                else
                    CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// BeginInvoke at SystemIdle queues the window to open once the dispatcher is idle, so
        /// Execute returns at once and pending UI work runs first.
        /// </summary>
        public void Execute(object parameter)
        {
            if (AppFlagsAndLocks.IsAppClosing == false)
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.SystemIdle);
        }
        private void InternalExecute()
        {
            Views.ChannelDetailedSettingsWindow w = new Views.ChannelDetailedSettingsWindow(AppResources.MyMainViewModel);
            // Setting the owner keeps the modal dialog above the main window.
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }
    }
    public class OpenDeviceDetailedSettingWindowCommand : ICommand
    {
        public delegate void MyDelegate();
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                    AppResources.MyDispatcher.Invoke(() => CanExecuteChanged(this, EventArgs.Empty));
                else
                    CanExecuteChanged(this, EventArgs.Empty);
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Works in the same way as the channel settings command, but opens the device settings
        /// dialog.
        /// </summary>
        public void Execute(object parameter)
        {
            if (AppFlagsAndLocks.IsAppClosing == false)
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.SystemIdle);
        }
        private void InternalExecute()
        {
            Views.DeviceDetailedSettingsWindow w = new Views.DeviceDetailedSettingsWindow(AppResources.MyMainViewModel);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }
    }

}
