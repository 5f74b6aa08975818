using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for INT_BridgeChannelConfigurationView.xaml
	/// </summary>
	public partial class INT_BridgeChannelConfigurationView : UserControl
	{
		public INT_BridgeChannelConfigurationView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
