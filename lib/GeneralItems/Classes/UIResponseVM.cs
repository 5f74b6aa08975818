using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GeneralItems.Classes
{
    /// <summary>
    /// Shows a modal busy window with MyBusyProgressMessage while a long task runs, and closes
    /// it again. Both calls may come from any thread; they are queued on the UI thread in call
    /// order, so a close that follows a display at once still closes the window.
    /// </summary>
    public class UIResponseVM
    {
        private Window busyWindow;

        private readonly BlockingProgressBasedDisplayViewModel _MyBusyProgressMessage = new BlockingProgressBasedDisplayViewModel();
        public BlockingProgressBasedDisplayViewModel MyBusyProgressMessage
        {
            get { return _MyBusyProgressMessage; }
        }

        public void DisplayModalBusyProgressWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(ShowBusyWindow));
        }

        public void CloseModalBusyProgressWindow()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(CloseBusyWindow));
        }

        private void ShowBusyWindow()
        {
            if (busyWindow != null)
                return;
            TextBlock text = new TextBlock { Margin = new Thickness(10), TextWrapping = TextWrapping.Wrap };
            text.SetBinding(TextBlock.TextProperty, new Binding("MyMessage") { Source = MyBusyProgressMessage });
            StackPanel panel = new StackPanel();
            panel.Children.Add(text);
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16, Margin = new Thickness(10) });
            busyWindow = new Window
            {
                Content = panel,
                Width = 360,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            Window owner = Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
                busyWindow.Owner = owner;
            else
                busyWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            busyWindow.Closed += BusyWindow_Closed;
            busyWindow.ShowDialog();
        }

        private void BusyWindow_Closed(object sender, EventArgs e)
        {
            busyWindow = null;
        }

        private void CloseBusyWindow()
        {
            if (busyWindow != null)
                busyWindow.Close();
        }
    }
}
