/*
 * Forwards pointer enter and leave events from the oscilloscope and spectrum plot areas to the
 * matching shared scope objects on the application-wide main view model.
 */
using System.Windows.Input;
using Online.ApplicationWide;

namespace Online.Views
{
    /// <summary>
    /// Interaction logic for PlotVisualView2.xaml
    /// </summary>
    public partial class PlotVisualView2
    {
        public PlotVisualView2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The oscilloscope area reports to the shared spatial scope; the spectrum area below
        /// reports to the shared spectrum scope.
        /// </summary>
        private void OscilloscopeView_MouseEnter(object sender, MouseEventArgs e)
        {
            AppResources.MyMainViewModel.MySharedSpatialScope.MouseEnter();
        }

        private void OscilloscopeView_MouseLeave(object sender, MouseEventArgs e)
        {
            AppResources.MyMainViewModel.MySharedSpatialScope.MouseLeave();
        }

        private void SpectrumView_MouseEnter(object sender, MouseEventArgs e)
        {
            AppResources.MyMainViewModel.MySharedSpectrumScope.MouseEnter();
        }

        private void SpectrumView_MouseLeave(object sender, MouseEventArgs e)
        {
            AppResources.MyMainViewModel.MySharedSpectrumScope.MouseLeave();
        }
    }
}
