using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for ToolBarCursorsView3.xaml
    /// </summary>
    public partial class ToolBarCursorsView3 : UserControl
    {
        public ToolBarCursorsView3()
        {
            InitializeComponent();
        }
    }
}
