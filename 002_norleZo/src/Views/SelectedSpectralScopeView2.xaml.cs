/*
 * Code-behind for a WPF user control; the constructor calls InitializeComponent and nothing else
 * happens here.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for SelectedSpectralScopeView2.xaml
    /// </summary>
    public partial class SelectedSpectralScopeView2 : UserControl
    {
        public SelectedSpectralScopeView2()
        {
            InitializeComponent();
        }
    }
}
