/*
 * A user control whose content all comes from its markup.
 */
using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for SpectralHeaderForCursors.xaml
    /// </summary>
    public partial class SpectralHeaderForCursors : UserControl
    {
        public SpectralHeaderForCursors()
        {
            // Loads the markup; skipping it leaves the control empty.
            InitializeComponent();
        }
    }
}
