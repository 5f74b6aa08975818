using System.Windows.Controls;

namespace SharedOnlineAndViewer.Views
{
    /// <summary>
    /// Interaction logic for SliderTriggerPoint.xaml
    /// </summary>
    public partial class SliderTriggerPoint : UserControl
    {
        public SliderTriggerPoint()
        {
            InitializeComponent();
        }
    }
}
