using System;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Threading;
using norleZo.ApplicationWide;

namespace norleZo.AllCommands
{
    /// <summary>
    /// Opens an intelliSENS file chosen by the user and hands its path to the connection manager.
    /// </summary>
    public class OpenNewFileCommand : ICommand
    {
        [field: NonSerializedAttribute()] 
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                // CanExecuteChanged handlers touch WPF controls, so they must run on the
                // application dispatcher; a raise from any other thread is marshalled there
                // synchronously with Invoke.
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
            // Does nothing while the application is closing, so no dialog opens during shutdown.
            if (!AppFlagsAndLocks.IsAppClosing)
            {
                // Configure open file dialog box
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.FileName = "Viewer"; // Default file name
                openFileDialog.DefaultExt = ".is"; // Default file extension
                openFileDialog.Filter = "intelliSENS |*.is"; // Filter files by extension

                // Show open file dialog box
                bool? resultDialog = openFileDialog.ShowDialog();

                // Process open file dialog box results
                if (resultDialog == true)
                {
                    string filename = openFileDialog.FileName;

                    // The connection attempt is started and not awaited, so Execute returns at
                    // once while the file loads.
                    AppResources.MyMainViewModel.MyConnectionManager.TryConnectAsync(filename);
                }
            }
        }
    }
}
