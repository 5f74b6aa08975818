/*
 * Code-behind for the plot area that forwards pointer activity to the main view model's shared
 * spatial and spectrum scopes. Entering or leaving either view calls that scope's MouseEnter or
 * MouseLeave. A right-button double-click on the oscilloscope undoes the last spatial zoom. A
 * forced theme refresh makes two panels re-resolve their backgrounds.
 */
using norleZo.ApplicationWide;
using Themes.Managers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace norleZo.Views
{
    public partial class PlotVisualView2 : UserControl

    {
        public PlotVisualView2()
        {
            InitializeComponent();
            // If no VisualSaverAndPrinter instance exists at construction, the control never
            // subscribes and later forced theme refreshes pass it by.
            if (norleZo.Singleton.VisualSaverAndPrinter.Instance != null)
                norleZo.Singleton.VisualSaverAndPrinter.Instance.ThemeRefreshForcefully += new EventHandler<EventArgs>(Instance_ThemeRefreshForcefully);
        }

         void Instance_ThemeRefreshForcefully(object sender, EventArgs e)
        {
            SolidColorBrush bkg = ThemeManager.Instance.BackBrush;
            // InvalidateProperty makes WPF re-evaluate Background from its styles, bindings or
            // resources, so the panels pick up a changed theme brush.
            Color1.InvalidateProperty(Panel.BackgroundProperty);
            visualPortion.InvalidateProperty(Panel.BackgroundProperty);
        }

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

        private void OscilloscopeView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a right-button double-click triggers the undo; left double-clicks are ignored
            // here.
            if(e.ChangedButton== MouseButton.Right)
                AppResources.MyMainViewModel.ZoomingHistory.UndoLastSpatialZoomAsync();
        }
    }
}
