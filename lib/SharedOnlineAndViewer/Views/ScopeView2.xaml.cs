using System.Windows.Controls;
using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows one plotting control; its owner hands the control over through MyScope.
    /// </summary>
    public partial class ScopeView2 : UserControl
    {
        public Scope MyScope
        {
            get { return host.Child as Scope; }
            set { host.Child = value; }
        }

        public ScopeView2()
        {
            InitializeComponent();
        }
    }
}
