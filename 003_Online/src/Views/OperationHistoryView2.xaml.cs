namespace Online.Views
{
	/// <summary>
	/// Interaction logic for OperationHistoryView2.xaml
	/// </summary>
	public partial class OperationHistoryView2
	{
		/// <summary>
		/// InitializeComponent loads the XAML, so it must run before any other setup.
		/// </summary>
		public OperationHistoryView2()
		{
			InitializeComponent();
		}
	}
}
