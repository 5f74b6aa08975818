namespace Online.Views
{
	/// <summary>
	/// Interaction logic for NewOperationView2.xaml
	/// </summary>
	public  partial class NewOperationView2
	{
		/// <summary>
		/// The expression box, toggle buttons and popups are null until InitializeComponent runs.
		/// </summary>
		public NewOperationView2()
		{
			InitializeComponent();
		}
	}
}
