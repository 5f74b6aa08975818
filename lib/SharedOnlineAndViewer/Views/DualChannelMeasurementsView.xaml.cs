/*
 * A user control whose content all comes from its markup.
 */
using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for DualChannelMeasurementsView.xaml
    /// </summary>
    public partial class DualChannelMeasurementsView : UserControl
    {
        public DualChannelMeasurementsView()
        {
            // Loads the markup; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
