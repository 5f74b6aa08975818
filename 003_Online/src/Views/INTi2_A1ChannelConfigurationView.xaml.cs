using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for INTi2_A1ChannelConfigurationView.xaml
	/// </summary>
	public partial class INTi2_A1ChannelConfigurationView : UserControl
	{
		public INTi2_A1ChannelConfigurationView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
