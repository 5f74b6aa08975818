namespace Online.Views
{
	/// <summary>
	/// Interaction logic for SelectedSpatialScopeView2.xaml
	/// </summary>
	public partial class SelectedSpatialScopeView2
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public SelectedSpatialScopeView2()
		{
			InitializeComponent();
		}
	}
}
