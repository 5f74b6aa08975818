/*
 * Code-behind for a WPF user control whose constructor only loads the XAML layout; it adds no
 * handlers or state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for PlayBaseSettingsAnalysisView.xaml
    /// </summary>
    public partial class PlayBaseSettingsAnalysisView : UserControl
    {
        public PlayBaseSettingsAnalysisView()
        {
            InitializeComponent();
        }
    }
}
