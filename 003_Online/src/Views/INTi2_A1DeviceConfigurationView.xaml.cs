using Online.ApplicationWide;
using System.Windows.Controls;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for INTi2_A1DeviceConfigurationView.xaml
	/// </summary>
	public partial class INTi2_A1DeviceConfigurationView : UserControl
	{
		public INTi2_A1DeviceConfigurationView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
