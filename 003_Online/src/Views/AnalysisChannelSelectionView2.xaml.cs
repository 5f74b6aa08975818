namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using GeneralItems.Classes;
    using GeneralItems.Interfaces;

    using Online.Helpers;

    using Target.CustomEventArgs;


    /// <summary>
    /// Interaction logic for AnalysisChannelSelectionView2.xaml
    /// </summary>
    public partial class AnalysisChannelSelectionView2 : UserControl
    {
        /// <summary>
        /// Holds only the generated layout; the channel list and its selection behaviour come from
        /// the markup and data context.
        /// </summary>
        public AnalysisChannelSelectionView2()
        {
            InitializeComponent();
        }
    }
}
