using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Names the running program and its version. It is built in code, so a program can derive
    /// its own about window from it (markup loads only into its own type).
    /// </summary>
    public class AboutWindow : Window
    {
        public AboutWindow()
        {
            Title = "About";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            AssemblyName program = Assembly.GetEntryAssembly().GetName();
            Content = new TextBlock { Margin = new Thickness(20), Text = program.Name + " " + program.Version };
        }
    }
}
