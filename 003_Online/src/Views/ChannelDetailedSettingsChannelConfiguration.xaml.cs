/*
 * Code-behind for the per-channel configuration panel. Its data context is set from outside, for
 * example to the selected channel Input.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;



    using Online.Helpers;
    using Online.Inputs;

    /// <summary>
    /// Interaction logic for ChannelDetailedSettingsChannelConfiguration.xaml
    /// </summary>
    public partial class ChannelDetailedSettingsChannelConfiguration : UserControl
    {
        public ChannelDetailedSettingsChannelConfiguration()
        {
            InitializeComponent();
        }
    }
}
