namespace Online.Views
{
	/// <summary>
	/// Interaction logic for SelectedHarmonicScopeView.xaml
	/// </summary>
	public partial class SelectedHarmonicScopeView
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public SelectedHarmonicScopeView()
		{
			InitializeComponent();
		}
	}
}
