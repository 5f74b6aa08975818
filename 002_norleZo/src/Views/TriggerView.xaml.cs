using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for TriggerView.xaml
    /// </summary>
    public partial class TriggerView : UserControl
    {
        /// <summary>
        /// Holds only the named grid from the markup.
        /// </summary>
        public TriggerView()
        {
            InitializeComponent();
        }
    }
}
