/*
 * Code-behind for the power analysis settings panel; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace PowerAnalysis.Views
{
    /// <summary>
    /// Interaction logic for PowerAnalysisSettingsPanel.xaml
    /// </summary>
    public partial class PowerAnalysisSettingsPanel : UserControl
    {
        public PowerAnalysisSettingsPanel()
        {
            InitializeComponent();
        }
    }
}
