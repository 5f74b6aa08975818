/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Online.Views
{
    public partial class TriggerView : UserControl
    {
        public TriggerView()
        {
            InitializeComponent();
        }
    }
}
