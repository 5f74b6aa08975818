using System.Windows.Controls;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for INT_BridgeDeviceConfigurationView.xaml
	/// </summary>
	public partial class INT_BridgeDeviceConfigurationView : UserControl
	{
		public INT_BridgeDeviceConfigurationView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
