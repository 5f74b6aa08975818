namespace Online.Views
{
	/// <summary>
	/// Interaction logic for SelectedSpectralScopeView2.xaml
	/// </summary>
	public partial class SelectedSpectralScopeView2
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public SelectedSpectralScopeView2()
		{
			InitializeComponent();
		}
	}
}
