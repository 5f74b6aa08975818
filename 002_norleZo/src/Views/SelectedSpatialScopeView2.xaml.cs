/*
 * Code-behind for a WPF user control whose only work is building its XAML-defined content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for SelectedSpatialScopeView2.xaml
    /// </summary>
    public partial class SelectedSpatialScopeView2 : UserControl
    {
        public SelectedSpatialScopeView2()
        {
            InitializeComponent();
        }
    }
}
