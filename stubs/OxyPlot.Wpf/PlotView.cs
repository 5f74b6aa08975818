// Stand-in for OxyPlot.Wpf.PlotView, the WPF control that shows an OxyPlot PlotModel.
// It holds its model and draws nothing.
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public PlotModel Model { get; set; }
    }
}
