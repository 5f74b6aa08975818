/*
 * Implements the WPF ICommand objects that menus, toolbars and bindings can use for saving,
 * printing, opening settings and help windows, connecting hardware, zooming, and toggling
 * measurement, pause and logging states. Every class repeats one pattern: a CanExecuteChanged
 * event whose raiser hops onto the shared AppResources.MyDispatcher, a CanExecute that usually
 * returns true, and an Execute that in most classes first checks AppFlagsAndLocks.IsAppClosing.
 * Commands that open windows queue the work with BeginInvoke on that dispatcher at a chosen
 * priority and show a modal dialog owned by the main window. The rest forward straight to
 * singletons or to view models reached through AppResources.MyMainViewModel.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;

using Online.Views;
using Online.Properties;
using Online.Helpers;

using Online.ApplicationWide;


using Online.Singleton;
using SharedOnlineAndViewer;
using SharedOnlineAndViewer.SingleInstance;

namespace Online.Helpers
{
    /// <summary>
    /// This class is used to Print the UI elements.
    /// It is similar to SaveCommand except the parameters are set for Colored printing.
    /// Refer to VisualSaverAndPrinter class to check the exact parameters.
    /// </summary>
    public class PrintColoredCommand : ICommand
    {
        private const string fileNamePrint = @"D://tempPrint.bmp";

        /// <summary>
        /// The field: target applies NonSerialized to the event's backing delegate field, so
        /// serializers that honor the attribute skip the subscriber list; the same attribute is
        /// repeated on every command's event in this file.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Raises CanExecuteChanged so bound controls re-query CanExecute; it may be called from
        /// any thread because the raise is routed to the UI dispatcher when needed.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // Dispatcher.FromThread returns the current thread's dispatcher, or null for a
                // thread that never created one such as a thread-pool thread; any result other
                // than AppResources.MyDispatcher leads to a synchronous Invoke, so the calling
                // thread waits until every handler has run on the UI thread, while on the UI
                // thread itself the handlers are called directly.
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Always true, so controls bound to this command are never disabled by it; whether
        /// anything happens is decided in Execute.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // Once the application has begun closing, the request is dropped instead of starting a
            // capture against windows that are being torn down.
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                // The SavingPrintingWithDateTime value is cast to int because that is the argument
                // type the method takes; Print combined with ColoredUIAsync selects the colored
                // print path, and nothing here waits for the call's result.
                VisualSaverAndPrinter.Instance.ColoredUIAsync((int)SavingPrintingWithDateTime.Print);
            }
        }
    }
    /// <summary>
    /// This class is used to Save the UI elements.
    /// It is similar to PrintCommand except the parameters are set for Normal Saving
    /// Refer to VisualSaverAndPrinter class to check the exact parameters.
    /// </summary>
    public class SaveBWCommand : ICommand
    {
        private const string fileNameSave = @"D://tempSave.bmp";

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Same marshaling as the print command: raise directly on the UI thread, otherwise block
        /// on a dispatcher Invoke until handlers finish.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Save with BWUIAsync chooses the black-and-white save path; the three
                // black-and-white commands differ only in the enum value passed here.
                VisualSaverAndPrinter.Instance.BWUIAsync((int)SavingPrintingWithDateTime.Save);
            }
        }


    }
    /// <summary>
    /// This class is used to Save to ClipBoard the UI elements.
    /// It is similar to PrintCommand except the parameters are set for Normal Saving and Save To ClipBoard.
    /// Refer to VisualSaverAndPrinter class to check the exact parameters.
    /// </summary>
    public class SaveToClipBoardBWCommand : ICommand
    {
        private const string fileNameSave = @"D://tempSave.bmp";

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // SaveClipBoard is the only value distinguishing this command from SaveBWCommand.
                VisualSaverAndPrinter.Instance.BWUIAsync((int)SavingPrintingWithDateTime.SaveClipBoard);
            }
        }


    }
    /// <summary>
    /// This class is used to Print the UI elements.
    /// It is similar to SaveCommand except the parameters are set for Print.
    /// Refer to VisualSaverAndPrinter class to check the exact parameters.
    /// </summary>
    public class PrintBWCommand : ICommand
    {
        private const string fileNamePrint = @"D://tempPrint.bmp";

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Print routed through BWUIAsync rather than ColoredUIAsync.
                VisualSaverAndPrinter.Instance.BWUIAsync((int)SavingPrintingWithDateTime.Print);
            }
        }
    }

    #region Startup' Generic Functions
    #region Generic functions for Settings
    /// <summary>
    /// General settings command; it keeps the same event plumbing as the other commands so bindings
    /// can subscribe, and it is always enabled.
    /// </summary>
    public class GeneralSettingsCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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

    /// <summary>
    /// Log settings command; Execute queues its work on the UI dispatcher at Send priority.
    /// </summary>
    public class LogSettingsCommand : ICommand
    {
        /// <summary>
        /// Public parameterless delegate type used to wrap InternalExecute so BeginInvoke receives
        /// a typed delegate.
        /// </summary>
        public delegate void MyDelegate();

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // DispatcherPriority.Send is the highest dispatcher priority, so the queued call
                // runs ahead of pending input, layout and render work; BeginInvoke itself returns
                // at once without waiting.
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.Send);
            }
        }
        /// <summary>
        /// Two InternalExecute overloads exist; because MyDelegate takes no arguments, new
        /// MyDelegate(InternalExecute) binds to the parameterless one below, not to this object
        /// overload.
        /// </summary>
        private void InternalExecute(object obj)
        {
        }
        private void InternalExecute()
        {
        }
    }
    /// <summary>
    /// Opens the plot settings dialog for the main view model's plot settings.
    /// </summary>
    public class PlotSettingsCommand : ICommand
    {
        /// <summary>
        /// Private parameterless delegate used to queue InternalExecute on the dispatcher.
        /// </summary>
        private delegate void MyDelegate();

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // SystemIdle is the lowest dispatcher priority above Inactive, so the dialog opens
                // only after the dispatcher has drained input, rendering and background work;
                // while the UI stays busy the window appears later.
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.SystemIdle);
            }
        }
        /// <summary>
        /// Runs on the UI thread because it is queued through AppResources.MyDispatcher, which
        /// matters since WPF windows must be created on a thread with a dispatcher.
        /// </summary>
        private void InternalExecute()
        {
            SharedOnlineAndViewer.Views.PlotSettingsWindow x;
            // The window receives the MyPlotSettings object held by the main view model.
            x = new SharedOnlineAndViewer.Views.PlotSettingsWindow(AppResources.MyMainViewModel.MyPlotSettings); 
            // Owning the dialog with the application's main window keeps it above that window and
            // closes and minimizes it together with it.
            x.Owner = Application.Current.MainWindow;
            // ShowDialog runs a nested message loop and returns only when the dialog closes, so
            // this dispatcher operation stays open for the dialog's whole lifetime.
            x.ShowDialog();
        }
    }
    /// <summary>
    /// Table settings command; always enabled.
    /// </summary>
    public class TableSettingsCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
    /// <summary>
    /// Resolve operations command; its Execute queues InternalExecute at Background priority.
    /// </summary>
    public class ResolveOperationsCommand : ICommand
    {
        public delegate void MyDelegate();

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Background priority sits below Input and Render, so the queued call waits until
                // pending user input and drawing are handled.
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.Background);
            }
        }
        private void InternalExecute()
        {
        }
    }
    #endregion

    #region Generic functions for Hardware configurations
    /// <summary>
    /// Opens the hardware settings window as a modal dialog.
    /// </summary>
    public class HardwareSettingsCommand : ICommand
    {
        public delegate void MyDelegate();

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // This BeginInvoke overload takes no priority and queues at
                // DispatcherPriority.Normal, ahead of the idle priorities used by the plot
                // settings and firmware commands.
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute));
            }
        }
        private void InternalExecute()
        {
            HardwareSettingsWindow2 x;
            // HardwareSettingsWindow2 is built with no arguments, unlike the plot settings and
            // firmware windows, which are handed a settings object.
            x = new HardwareSettingsWindow2();
            x.Owner = Application.Current.MainWindow;
            // Modal: this dispatcher operation does not complete until the user closes the window.
            x.ShowDialog();
        }
    }
    /// <summary>
    /// Starts a hardware connection; together with DisconnectCommand, the only commands here whose
    /// CanExecute depends on application state.
    /// </summary>
    public class ConnectCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// The event is a plain field, not tied to CommandManager.RequerySuggested, so bound
        /// controls re-read CanExecute only when this is raised; after IsInputActive or
        /// IsConnectable change, this has to be called for the enabled state to follow.
        /// </summary>
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Enabled only when hardware settings exist, input is not active and the settings report
        /// IsConnectable; a null MyHardwareSettings yields false rather than an exception.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            if (AppResources.MyMainViewModel.MyHardwareSettings != null)
            {
                // For example IsInputActive false and IsConnectable true gives true, while
                // IsInputActive true gives false whatever IsConnectable is, which keeps Connect
                // and Disconnect from being enabled at the same time.
                return !AppFlagsAndLocks.IsInputActive && AppResources.MyMainViewModel.MyHardwareSettings.IsConnectable;

            }
            else
            {
                return false;
            }
        }

        public void Execute(object parameter)
        {
            try
            {
                // Unlike most commands there is no IsAppClosing check; if MyHardwareSettings is
                // null the resulting exception lands in the catch below, and since nothing awaits
                // ChangeAsync only exceptions thrown before it returns are caught.
                AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.Connect);
            }
            catch (Exception x)
            {
                // Logs the class name, the reflected method name and the exception through
                // ErrorFileStream, then swallows it instead of letting it propagate to the caller.
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, x);
            }
        }
    }
    /// <summary>
    /// Ends the hardware connection.
    /// </summary>
    public class DisconnectCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
            }
        }
        public bool CanExecute(object parameter)
        {
            // Enabled exactly while input is active, the opposite of ConnectCommand's input
            // condition; it does not look at MyHardwareSettings.
            return AppFlagsAndLocks.IsInputActive;
        }

        public void Execute(object parameter)
        {
            try
            {
                // Sends Disconnect through the same ChangeAsync entry point Connect uses;
                // exceptions thrown synchronously are logged and swallowed.
                AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.Disconnect);
            }
            catch (Exception x)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, x);
            }
        }
    }
    #endregion

    #region Generic functions for ViewHelp
    /// <summary>
    /// Help command; always enabled.
    /// </summary>
    public class ViewHelpCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
            }
        }
    }
    /// <summary>
    /// Shows the About window from a thread-pool task that queues the dialog back onto the UI
    /// dispatcher.
    /// </summary>
    public class AboutSoldalinCommand : ICommand
    {
        /// <summary>
        /// Parameterless delegate used to wrap ShowWindow for BeginInvoke.
        /// </summary>
        private delegate void EmptyDelegate();
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Task.Run moves the queuing off the caller's thread; the task only posts work
                // back to the dispatcher and is not awaited.
                Task.Run(
                    () =>
                    {
                        // MyQueuedChangesCounter is shared through BasicFlagsAndLocks and here is
                        // changed only under LockWorkerCounter, so concurrent increments and
                        // decrements from pool threads do not lose updates.
                        lock (BasicFlagsAndLocks.LockWorkerCounter) BasicFlagsAndLocks.MyQueuedChangesCounter++;
                        // The finally block pairs the decrement with this increment even when
                        // posting throws, so the counter returns to its earlier value, for example
                        // 0 to 1 and back to 0.
                        try
                        {
                            try
                            {
                                // BeginInvoke returns as soon as ShowWindow is queued, so the
                                // counter covers only the posting step, not the time the About
                                // window is open.
                                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ShowWindow));
                            }
                            catch (TaskCanceledException) { }
                            catch (Exception x)
                            {
                                // Other failures while posting are written to the error log under
                                // this class's name.
                                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, x);
                            }
                        }
                        finally
                        {
                            lock (BasicFlagsAndLocks.LockWorkerCounter) BasicFlagsAndLocks.MyQueuedChangesCounter--;
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Runs on the UI thread via the dispatcher; any exception from building or showing the
        /// window is logged instead of escaping into the dispatcher loop.
        /// </summary>
        private void ShowWindow()
        {
            try
            {
                SharedOnlineAndViewer.Views.AboutWindow y;
                y = new SharedOnlineAndViewer.Views.AboutWindow();
                // Owned by the main window so the About dialog stays in front of it.
                y.Owner = Application.Current.MainWindow;
                y.ShowDialog();
            }
            catch (Exception x)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, x);
            }
        }
    }
    /// <summary>
    /// Opens the forced firmware update window for the current hardware settings.
    /// </summary>
    public class OpenFirmwareUpdateWindowCommand : ICommand
    {
        private delegate void MyDelegate();

        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Queued at SystemIdle like the plot settings dialog, so it opens once the
                // dispatcher has no higher-priority work.
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(InternalExecute), DispatcherPriority.SystemIdle);
            }
        }
        private void InternalExecute()
        {
            ForcedFirmwareUpdateWindow x;
            // The window is given the MyHardwareSettings object of the main view model, the same
            // object the connect and disconnect commands act on.
            x = new ForcedFirmwareUpdateWindow(AppResources.MyMainViewModel.MyHardwareSettings);
            x.Owner = Application.Current.MainWindow;
            // Blocks in a nested message loop until the update window is closed.
            x.ShowDialog();
        }
    }
    /// <summary>
    /// Support request command; always enabled.
    /// </summary>
    public class RequestSupportCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
    /// <summary>
    /// Opens a fixed web address with Process.Start.
    /// </summary>
    public class VisitWebsiteCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Process.Start is run through Task.Run so starting the external process does not
                // hold up the UI thread; the task is not awaited.
                Task.Run(() => Process.Start("http://www.vendor-site.example/"));
            }
        }
    }
    /// <summary>
    /// Software update command; always enabled.
    /// </summary>
    public class SoftwareUpdateCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
    #endregion

    #region Generic functions for Plot Panel Control
    /// <summary>
    /// Forwards to ZoomingHistory.ResetLastZoom on the main view model.
    /// </summary>
    public class ResetLastZoomCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                AppResources.MyMainViewModel.ZoomingHistory.ResetLastZoom();
            }
        }
    }
    /// <summary>
    /// Forwards to ZoomingHistory.ResetAllZoom with the index of the tab selected in the main
    /// window.
    /// </summary>
    public class ResetAllZoomCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // SelectedIndex is read from a WPF control, so this Execute must run on the UI
                // thread; the value is -1 when no tab is selected and is passed on unchanged.
                AppResources.MyMainViewModel.ZoomingHistory.ResetAllZoom(AppResources.MyMainWindow.ViewTabs.SelectedIndex);
            }
        }
    }
    /// <summary>
    /// Forwards to ZoomingHistory.SelectZoomNone.
    /// </summary>
    public class SelectNoZoomCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
            }
        }
    }
    /// <summary>
    /// Forwards to ZoomingHistory.SwitchZoomMode; the zoom state is held in ZoomingHistory and
    /// these zoom commands only relay the invocation.
    /// </summary>
    public class SwitchZoomModeCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                AppResources.MyMainViewModel.ZoomingHistory.SwitchZoomMode();
            }
        }
    }
    /// <summary>
    /// Runs the auto-set manager's own command when a device is connected.
    /// </summary>
    public class AutosetCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // IsConnected is checked here rather than in CanExecute, so the bound control
                // stays enabled and the call is skipped while disconnected; AutoSetCmd.Execute is
                // called directly with this command as its parameter, without asking
                // AutoSetCmd.CanExecute.
                if (SharedFlags.Instance.IsConnected) AppResources.MyMainViewModel.MyAutoSetManager.AutoSetCmd.Execute(this); 
            }
        }
    }
    /// <summary>
    /// Flips whether measurements are shown on the main plotter.
    /// </summary>
    public class ToggleMeasurementCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Equivalent to negating AreMeasurementsVisible: true becomes false and false
                // becomes true, each assignment going through the property setter so any change
                // notification it raises still fires.
                if (AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible) AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible = false;
                else AppResources.MyMainViewModel.MainPlotterControls.AreMeasurementsVisible = true;
            }
        }
    }
    #endregion

    #region Generic functions for playPause Control
    /// <summary>
    /// Toggles pause on the main view model's pause view model.
    /// </summary>
    public class TogglePlayPauseCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // The single & evaluates both operands, so IsPlayPauseEnabled is read even when
                // not connected; IsPaused flips only when both are true, for example connected and
                // enabled with IsPaused false sets it to true.
                if (SharedFlags.Instance.IsConnected & AppResources.MyMainViewModel.MyPauseViewModel.IsPlayPauseEnabled)
                    AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
            }
        }
    }
    #endregion

    #region Generic functions for StartStop
    /// <summary>
    /// Toggles logging start and stop on the logging manager.
    /// </summary>
    public class ToggleStartStopCommand : ICommand
    {
        [field: NonSerialized]
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                if (Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != AppResources.MyDispatcher) AppResources.MyDispatcher.Invoke(new Action(() => CanExecuteChanged.Invoke(this, EventArgs.Empty)));
                else CanExecuteChanged(this, EventArgs.Empty);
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
                // Same guard shape as the pause toggle: both IsConnected and IsStartStopEnabled
                // must be true, and then IsStopped is inverted, so true becomes false and false
                // becomes true.
                if (SharedFlags.Instance.IsConnected & AppResources.MyMainViewModel.MyLoggingManager.IsStartStopEnabled) 
                    AppResources.MyMainViewModel.MyLoggingManager.IsStopped = !AppResources.MyMainViewModel.MyLoggingManager.IsStopped;
            }
        }
    }
    #endregion
    #endregion
}
