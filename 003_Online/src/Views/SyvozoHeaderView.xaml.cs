using System.Windows.Controls;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for SyvozoHeaderView.xaml
	/// </summary>
	public partial class SyvozoHeaderView : UserControl
	{
		public SyvozoHeaderView()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}
	}
}
