using System.Windows.Controls;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for HardwareConfig_DeviceView.xaml
	/// </summary>
	public partial class HardwareConfig_DeviceView : UserControl
	{
		/// <summary>
		/// Windows subscribe to deviceNameList.SelectionChanged directly, so that element name must
		/// stay.
		/// </summary>
		public HardwareConfig_DeviceView()
		{
			this.InitializeComponent();
		}
	}
}
