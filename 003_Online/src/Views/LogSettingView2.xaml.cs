/*
 * Logging-settings view whose location button opens a Windows Forms folder picker and writes the
 * chosen folder into MyPath of the LoggingSettingsManager it is bound to.
 */
using System.Windows.Controls;
using System.Windows.Forms;
using Online.Helpers;

namespace Online.Views
{

	/// <summary>
	/// Interaction logic for LogSettingView2.xaml
	/// </summary>
	public partial class LogSettingView2 : System.Windows.Controls.UserControl
	{
		public LogSettingView2()
		{
			this.InitializeComponent();
		}

		private void LocationBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();


			folderBrowserDialog.Description = "Select location where the file should be stored";
			folderBrowserDialog.ShowNewFolderButton = true;

			DialogResult result = folderBrowserDialog.ShowDialog();

			// Only an OK result changes MyPath; cancelling keeps the current location.
			if ((folderBrowserDialog.SelectedPath != null) && (result == System.Windows.Forms.DialogResult.OK))
				(this.DataContext as LoggingSettingsManager).MyPath = folderBrowserDialog.SelectedPath;
		}
	}
}
