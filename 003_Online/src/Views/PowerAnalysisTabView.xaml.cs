namespace Online.Views
{
	/// <summary>
	/// Interaction logic for PowerAnalysisTabView.xaml
	/// </summary>
	public partial class PowerAnalysisTabView
	{
		/// <summary>
		/// InitializeComponent creates controlsPortion, the power-analysis settings panel from the
		/// PowerAnalysis assembly.
		/// </summary>
		public PowerAnalysisTabView()
		{
			InitializeComponent();
		}
	}
}
