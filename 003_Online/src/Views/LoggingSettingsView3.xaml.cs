/*
 * Only loads its XAML layout; the code adds no handlers or state.
 */
using System.Windows;
using System.Windows.Controls;

using Online.ApplicationWide;
using Online.Helpers;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for LoggingSettingsView3.xaml
    /// </summary>
    public partial class LoggingSettingsView3 : UserControl
    {
        public LoggingSettingsView3()
        {
            InitializeComponent();
        }
    }
}
