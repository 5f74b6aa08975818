namespace Online.Views
{
	/// <summary>
	/// Interaction logic for OperationsTabView2.xaml
	/// </summary>
	public partial class OperarationTabView2
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public OperarationTabView2()
		{
			InitializeComponent();
		}
	}
}
