using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// The viewer's about window: names the running program and its version, like the shared one.
    /// It is built in code, since a window whose markup lies in another assembly cannot be derived
    /// from (its markup loads only into its own type).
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
