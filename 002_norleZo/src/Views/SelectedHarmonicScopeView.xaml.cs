/*
 * Code-behind for a WPF user control; the constructor only loads the XAML layout and adds no
 * logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for SelectedHarmonicScopeView.xaml
    /// </summary>
    public partial class SelectedHarmonicScopeView : UserControl
    {
        public SelectedHarmonicScopeView()
        {
            InitializeComponent();
        }
    }
}
