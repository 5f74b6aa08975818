using System.Windows.Controls;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for LogSettingsInputSelectionView.xaml
	/// </summary>
	public partial class LogSettingsInputSelectionView : UserControl
	{
		public LogSettingsInputSelectionView()
		{
			InitializeComponent();
		}
	}
}
