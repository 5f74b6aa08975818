/*
 * Code-behind for a WPF user control; the constructor just builds the XAML-defined content, and
 * all behaviour comes from markup and bindings.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for OperationHistoryView2.xaml
    /// </summary>
    public partial class OperationHistoryView2 : UserControl
    {
        public OperationHistoryView2()
        {
            InitializeComponent();
        }
    }
}
