using System.Windows.Controls;
using System.Windows;
using Online.ApplicationWide;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for INT_DAQDeviceConfigurationView.xaml
    /// </summary>
    public partial class INT_DAQDeviceConfigurationView : UserControl
    {
        public INT_DAQDeviceConfigurationView()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
        }
    }
}
