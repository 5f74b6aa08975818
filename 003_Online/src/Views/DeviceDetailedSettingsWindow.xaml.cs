/*
 * Shows a per-device configuration panel for the devices listed in a selector control, using the
 * selected DevPackage as the DataContext of the channel configuration area. Both constructors hide
 * the panel, hook the selector's SelectionChanged and bind the window to the main view model. The
 * second constructor also stores an index and applies it once the window has loaded, which raises
 * SelectionChanged and so reveals the panel for that device. The panel stays collapsed whenever
 * nothing is selected.
 */
using Online.ApplicationWide;
using Online.DeviceWide;
using Online.Interfaces;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for DeviceDetailedSettingsWindow.xaml
	/// </summary>
	public partial class DeviceDetailedSettingsWindow : Window
	{
        /// <summary>
        /// Index applied in the Loaded handler; only the two-argument constructor sets it and
        /// subscribes to Loaded.
        /// </summary>
        int deviceIndexToSelect = 0;

        /// <summary>
        /// constructor 
        /// </summary>
        /// <param name="mainViewModel"></param>
		public DeviceDetailedSettingsWindow ( MainViewModelMulti mainViewModel )
		{
			this.InitializeComponent();
            // Hidden until a device is selected, so an empty configuration is never shown.
            this.ConfigurationContent.Visibility = Visibility.Collapsed;
            this.deviceSelector.deviceNameList.SelectionChanged += deviceNameList_SelectionChanged;
            this.DataContext = mainViewModel;

		}

        public DeviceDetailedSettingsWindow(MainViewModelMulti mainViewModel, int i)
        {
            this.InitializeComponent();
            this.ConfigurationContent.Visibility = Visibility.Collapsed;
            this.deviceSelector.deviceNameList.SelectionChanged += deviceNameList_SelectionChanged;
            this.DataContext = mainViewModel;
            // The index is applied only after loading, once InitializeComponent and the
            // DataContext have taken effect.
            this.Loaded += DeviceDetailedSettingsWindow_Loaded;

            deviceIndexToSelect = i;
        }

        private void DeviceDetailedSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting the index raises SelectionChanged, which fills and shows the
                // configuration panel; a rejected value is logged instead of thrown.
                this.deviceSelector.deviceNameList.SelectedIndex = deviceIndexToSelect;
            }
            catch (Exception error)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, error);
            }
        }

        void deviceNameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.deviceSelector.deviceNameList.SelectedItem != null)
            {
                // The selected item becomes the configuration view's own DataContext, separate
                // from the window's.
                this.channelConfiguration.DataContext = (this.deviceSelector.deviceNameList.SelectedItem as DevPackage);
                this.ConfigurationContent.Visibility = Visibility.Visible;
            }
            else
            {
                // Clearing on deselection keeps no stale device bound to the hidden panel.
                this.channelConfiguration.DataContext = null;
                this.ConfigurationContent.Visibility = Visibility.Collapsed;
            }
        }
	}
}
