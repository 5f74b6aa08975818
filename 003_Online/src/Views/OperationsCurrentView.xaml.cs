namespace Online.Views
{
    /// <summary>
    /// Interaction logic for OperationsCurrentView.xaml
    /// </summary>
    public partial class OperationsCurrentView
    {
        /// <summary>
        /// InitializeComponent loads the XAML, so it must run before any other setup.
        /// </summary>
        public OperationsCurrentView()
        {
            InitializeComponent();
        }
    }
}
