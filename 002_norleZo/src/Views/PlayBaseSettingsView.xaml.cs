/*
 * Code-behind for a WPF user control; the constructor only builds the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for PlayBaseSettingsView.xaml
    /// </summary>
    public partial class PlayBaseSettingsView : UserControl
    {
        public PlayBaseSettingsView()
        {
            InitializeComponent();
        }
    }
}
