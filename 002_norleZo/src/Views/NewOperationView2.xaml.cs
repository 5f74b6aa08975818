/*
 * Code-behind for a WPF user control whose constructor only loads the layout defined in its XAML;
 * no other logic lives here.
 */
using norleZo.Operations;
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for NewOperationView2.xaml
    /// </summary>
    public partial class NewOperationView2 : UserControl
    {
        public NewOperationView2()
        {
            InitializeComponent();
        }
    }
}
