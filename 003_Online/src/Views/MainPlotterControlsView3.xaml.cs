namespace Online.Views
{
	/// <summary>
	/// Interaction logic for MainPlotterControlsView3.xaml
	/// </summary>
	public partial class MainPlotterControlsView3
	{
		/// <summary>
		/// Named elements such as ControlsPortion and tbPin stay null until InitializeComponent
		/// runs.
		/// </summary>
		public MainPlotterControlsView3()
		{
			InitializeComponent();
		}
	}
}
