using System.Windows.Controls;
using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Shows one plotting control; its owner hands the control over through MyScope.
    /// </summary>
    public partial class ScopeView2 : UserControl
    {
        private Scope _MyScope;
        public Scope MyScope
        {
            get { return _MyScope; }
            set
            {
                _MyScope = value;
                host.Child = value;
            }
        }

        public ScopeView2()
        {
            InitializeComponent();
        }
    }
}
