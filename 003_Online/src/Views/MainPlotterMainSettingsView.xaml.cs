namespace Online.Views
{
	/// <summary>
	/// Interaction logic for MainPlotterMainSettingsView.xaml
	/// </summary>
	public  partial class MainPlotterMainSettingsView
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public MainPlotterMainSettingsView()
		{
			InitializeComponent();
		}
	}
}
