namespace Online.Views
{
	/// <summary>
	/// Interaction logic for MenuView.xaml
	/// </summary>
	public  partial class MenuView
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public MenuView()
		{
			InitializeComponent();
		}
	}
}
