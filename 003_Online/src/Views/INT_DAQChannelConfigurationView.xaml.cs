using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for INT_DAQChannelConfigurationView.xaml
	/// </summary>
	public partial class INT_DAQChannelConfigurationView : UserControl
	{
		public INT_DAQChannelConfigurationView()
		{
			this.InitializeComponent();
		}
	}
}
