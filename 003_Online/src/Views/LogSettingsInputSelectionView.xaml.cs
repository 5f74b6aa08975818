using System.Windows.Controls;
using Online.ViewModels;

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
