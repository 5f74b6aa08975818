namespace Online.Views
{
	/// <summary>
	/// Interaction logic for SharedAllScopesView2.xaml
	/// </summary>
	public partial class SharedAllScopesView2
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public SharedAllScopesView2()
		{
			InitializeComponent();
		}
	}
}
