using System.Windows.Controls;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    public partial class StatusBarView
    {
        /// <summary>
        /// The permanentMessageBox text block stays null until InitializeComponent runs.
        /// </summary>
        public StatusBarView()
        {
            InitializeComponent();
        }
    }
}
