using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for HardwareConfig_ChannelView_INTi2A1.xaml
	/// </summary>
	public partial class HardwareConfig_ChannelView_INTi2A1 : UserControl
	{
		public HardwareConfig_ChannelView_INTi2A1()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
