/*
 * A window that pairs a channel list with a configuration panel. Picking a channel binds that
 * Input to the panel and shows it, and clearing the selection unbinds and hides it.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using Online.Inputs;
    using Online.Helpers;

    /// <summary>
    /// Interaction logic for ChannelDetailedSettingsWindow.xaml
    /// </summary>
    public partial class ChannelDetailedSettingsWindow : Window
    {
        public ChannelDetailedSettingsWindow(MainViewModelMulti mainViewModel)
        {
            InitializeComponent();

            // The panel starts hidden because no channel is selected yet.
            this.ConfigurationContent.Visibility=Visibility.Collapsed;



            channelSelector.DataContext=mainViewModel;

            channelSelector.channelNameList.SelectionChanged+=channelNameList_SelectionChanged;
        }

        void channelNameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, for example after the list is cleared, resets the panel so it
            // never shows stale channel data.
            if(channelSelector.channelNameList.SelectedItem!=null)
            {
                // If the selected item is not an Input, the "as" cast yields null, yet the panel
                // is still made visible.
                channelConfiguration.DataContext=channelSelector.channelNameList.SelectedItem as Input;

                this.ConfigurationContent.Visibility=Visibility.Visible;
            }
            else
            {
                channelConfiguration.DataContext=null;

                this.ConfigurationContent.Visibility=Visibility.Collapsed;
            }
        }
    }
}
