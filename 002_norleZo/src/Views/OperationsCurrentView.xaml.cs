/*
 * Code-behind for a WPF user control that does nothing beyond loading its XAML layout in the
 * constructor, with no handlers of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for OperationsCurrentView.xaml
    /// </summary>
    public partial class OperationsCurrentView : UserControl
    {

        public OperationsCurrentView()
        {
            InitializeComponent();
        }
    }
}
