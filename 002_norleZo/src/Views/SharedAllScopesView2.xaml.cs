/*
 * Code-behind for a WPF user control that only loads its XAML layout when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for SharedAllScopesView2.xaml
    /// </summary>
    public partial class SharedAllScopesView2 : UserControl
    {
        public SharedAllScopesView2()
        {
            InitializeComponent();
        }
    }
}
