/*
 * Code-behind for a WPF user control; its only work is calling InitializeComponent so the
 * XAML-defined tree is built.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for OperationsTabView2.xaml
    /// </summary>
    public partial class OperationsTabView2 : UserControl
    {
        public OperationsTabView2()
        {
            InitializeComponent();
        }
    }
}
