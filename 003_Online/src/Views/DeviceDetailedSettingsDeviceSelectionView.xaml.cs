/*
 * Code-behind for a device-selection view. It only loads its XAML, and bindings in the markup
 * supply the behaviour.
 */
namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;


    using Online.Helpers;


    /// <summary>
    /// Interaction logic for DeviceDetailedSettingsDeviceSelectionView.xaml
    /// </summary>
    public partial class DeviceDetailedSettingsDeviceSelectionView : UserControl
    {
        public DeviceDetailedSettingsDeviceSelectionView()
        {
            InitializeComponent();
        }
    }
}
