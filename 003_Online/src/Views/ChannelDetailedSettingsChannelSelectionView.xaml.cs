/*
 * Code-behind for the channel list view. The enclosing window reads its channelNameList selection
 * to drive the configuration panel.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;


    using Online.Helpers;


    /// <summary>
    /// Interaction logic for ChannelDetailedSettingsChannelSelectionView.xaml
    /// </summary>
    public partial class ChannelDetailedSettingsChannelSelectionView : UserControl
    {
        public ChannelDetailedSettingsChannelSelectionView()
        {
            InitializeComponent();
        }

    }
}
