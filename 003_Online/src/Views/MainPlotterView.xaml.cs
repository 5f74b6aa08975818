using System.Windows.Controls;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for MainPlotterView.xaml
    /// </summary>
    public partial class MainPlotterView : UserControl
    {
        /// <summary>
        /// InitializeComponent creates visualPortion and controlsPortion, so they are null before
        /// it runs.
        /// </summary>
        public MainPlotterView()
        {
            InitializeComponent();
        }
    }
}
