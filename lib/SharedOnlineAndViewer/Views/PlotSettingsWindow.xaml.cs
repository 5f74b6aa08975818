using System.Windows;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Edits the live plot settings of the program it is handed.
    /// </summary>
    public partial class PlotSettingsWindow : Window
    {
        public PlotSettingsWindow(PlotSettingsViewModel settings)
        {
            InitializeComponent();
            DataContext = settings;
        }
    }
}
