/*
 * Code-behind for a channel-selection view. The constructor only loads the XAML, and the work is
 * done by markup and bindings.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;


    using Online.Helpers;



    /// <summary>
    /// Interaction logic for AnalysisChannelSelectionView2.xaml
    /// </summary>
    public partial class AnalysisChannelSelectionView2 : UserControl
    {
        public AnalysisChannelSelectionView2()
        {
            InitializeComponent();
        }
    }
}
