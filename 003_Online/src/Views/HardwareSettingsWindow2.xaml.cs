/*
 * Window for editing hardware settings, owned by the main window and bound to the app-wide
 * MyHardwareSettings view model. It closes itself when that view model raises CloseView. If the
 * view model is still null at construction, the CloseView subscription is deferred until the
 * DataContext changes. Picking a connected device shows that device's required inputs.
 */
using Online.ApplicationWide;
using System;
using System.Windows;
using System.Windows.Controls;
using Application = System.Windows.Application;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for HardwareSettingsWindow2.xaml
	/// </summary>
	public partial class HardwareSettingsWindow2 : Window
	{
		public HardwareSettingsWindow2()
		{
			this.InitializeComponent();
			this.Owner = Application.Current.MainWindow;

			if ( AppResources.MyMainViewModel.MyHardwareSettings != null )
			{
                AppResources.MyMainViewModel.MyHardwareSettings.CloseView += MyHardwareSettings_CloseView; 
				this.DataContext = AppResources.MyMainViewModel.MyHardwareSettings;
			}
			else
			{
				// The handler assumes MyHardwareSettings has been set by the time the DataContext
				// changes.
				this.DataContextChanged += HardwareSettingsWindow_DataContextChanged;
			}

			this.ConnectedDevicesList.deviceNameList.SelectionChanged += this.deviceNameList_SelectionChanged;
		}

		private void deviceNameList_SelectionChanged ( object sender, SelectionChangedEventArgs e )
		{
			var selectedItem = this.ConnectedDevicesList.deviceNameList.SelectedItem;

			// A null selection leaves the previously selected device's inputs displayed.
			if ( selectedItem != null )
				this.RequiredInputsList.DataContext = selectedItem;
			
		}

		private void HardwareSettingsWindow_DataContextChanged ( object sender, DependencyPropertyChangedEventArgs e )
		{
            AppResources.MyMainViewModel.MyHardwareSettings.CloseView += MyHardwareSettings_CloseView; 
		}

		private void MyHardwareSettings_CloseView ( object sender, EventArgs e )
		{

			try
			{
				// Unsubscribing first lets the view model drop its reference to this window; any
				// exception while closing is ignored.
				AppResources.MyMainViewModel.MyHardwareSettings.CloseView -= MyHardwareSettings_CloseView; 

				this.Close();
			}
			catch ( Exception )
			{
			}
		}
	}
}
