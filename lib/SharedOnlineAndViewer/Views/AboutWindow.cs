using System.Reflection;
using System.Windows;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Names the running program and its version.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            AssemblyName program = Assembly.GetEntryAssembly().GetName();
            versionText.Text = program.Name + " " + program.Version;
        }
    }
}
