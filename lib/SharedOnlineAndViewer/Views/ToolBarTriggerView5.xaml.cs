using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for ToolBarTriggerView5.xaml
    /// </summary>
    public partial class ToolBarTriggerView5 : UserControl
    {
        public ToolBarTriggerView5()
        {
            InitializeComponent();
        }
    }
}
