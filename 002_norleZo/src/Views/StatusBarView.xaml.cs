/*
 * Code-behind for a status bar user control; its constructor only builds the XAML-defined content,
 * with no handlers.
 */
using norleZo.Singleton;
using System.Windows;
using System.Windows.Controls;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for StatusBarView.xaml
    /// </summary>
    public partial class StatusBarView : UserControl
    {
        public StatusBarView()
        {
            InitializeComponent();
           
        }
    }
}
