/*
 * A user control whose content all comes from its markup.
 */
using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for AllChannelMeasurementsView2.xaml
    /// </summary>
    public partial class AllChannelMeasurementsView2 : UserControl
    {
        public AllChannelMeasurementsView2()
        {
            // Loads the markup; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
