using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for PowerAnalysisTabView.xaml
    /// </summary>
    public partial class PowerAnalysisTabView : UserControl
    {
        /// <summary>
        /// All content and bindings come from the XAML; the constructor only loads it.
        /// </summary>
        public PowerAnalysisTabView()
        {
            InitializeComponent();
        }
    }
}
