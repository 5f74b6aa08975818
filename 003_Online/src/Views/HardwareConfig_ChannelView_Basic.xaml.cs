using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for HardwareConfig_ChannelView_Basic.xaml
	/// </summary>
	public partial class HardwareConfig_ChannelView_Basic : UserControl
	{
		/// <summary>
		/// HardwareSettingsWindow2 sets this control's DataContext to the selected connected
		/// device.
		/// </summary>
		public HardwareConfig_ChannelView_Basic()
		{
			this.InitializeComponent();
		}
	}
}
