using System.Windows;

namespace norleZo.Views
{
    /// <summary>
    /// Interaction logic for RunSampleFileWindow.xaml
    /// </summary>
    public partial class RunSampleFileWindow : Window
    {
        /// <summary>
        /// All content and bindings come from the XAML; the constructor only loads it.
        /// </summary>
        public RunSampleFileWindow()
        {
            InitializeComponent();

        }
    }
}
