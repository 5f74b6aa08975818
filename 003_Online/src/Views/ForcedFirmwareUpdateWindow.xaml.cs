using Online.Interfaces;
using System.Windows;

namespace Online.Views
{
	/// <summary>
	/// Interaction logic for ForcedFirmwareUpdateWindow.xaml
	/// </summary>
	public partial class ForcedFirmwareUpdateWindow : Window
	{
		public ForcedFirmwareUpdateWindow()
		{
			this.InitializeComponent();

			// Insert code required on object creation below this point.
		}

		/// <summary>
		/// Binds the window to the given hardware settings; the parameterless constructor leaves
		/// DataContext unset.
		/// </summary>
		public ForcedFirmwareUpdateWindow ( IHardwareSettings viewModel )
		{
			this.InitializeComponent();

			this.DataContext = viewModel;

			// Insert code required on object creation below this point.
		}

		/// <summary>
		/// Only closes the window; nothing is applied here.
		/// </summary>
		private void Button_Click ( object sender, RoutedEventArgs e )
		{
			this.Close();
		}
	}
}
