using System;
using System.Windows;

namespace GeneralItems.Classes
{
    /// <summary>
    /// Shows message boxes modal to the application's main window.
    /// </summary>
    public static class UIResponseBasic
    {
        /// <summary>
        /// Queues the message box on the UI thread and returns at once, so a worker that holds
        /// locks the UI thread may need never waits for the user.
        /// </summary>
        public static void DisplayModalMessage(WPFMessageBoxViewModel message)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() => DisplayModalMessageSameThread(message)));
        }

        /// <summary>
        /// Shows the message box on the calling thread, which must be the UI thread, and returns
        /// when it is closed.
        /// </summary>
        public static void DisplayModalMessageSameThread(WPFMessageBoxViewModel message)
        {
            Window owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
                MessageBox.Show(owner, message.MyMessage, message.MyCaption, message.MyButton);
            else
                MessageBox.Show(message.MyMessage, message.MyCaption, message.MyButton);
        }
    }
}
