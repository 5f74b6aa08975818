// Stand-in for the plotting controls' scope event arguments and handler delegates (Ixvotix.PlotLab).
using System;

namespace Ixvotix.PlotLab
{
    public delegate void ZoomChangedEvent(object Sender, ZoomChangedEventArgs Args);

    public delegate void CustomMouseLabelEvent(object Sender, CustomMouseLabelEventArgs Args);

    public delegate void OverChannelEvent(object Sender, OverChannelEventArgs Args);

    public delegate void DataToolTipEvent(object Sender, DataToolTipEventArgs Args);

    /// <summary>The main axes' ranges after (X, Y) and before (XOld, YOld) a zoom.</summary>
    public class DisplayZoomValues
    {
        public double XMin { get; set; }
        public double XMax { get; set; }
        public double XOldMin { get; set; }
        public double XOldMax { get; set; }
        public double YMin { get; set; }
        public double YMax { get; set; }
        public double YOldMin { get; set; }
        public double YOldMax { get; set; }
    }

    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomChangedEventArgs(DisplayZoomValues zoomValues)
        {
            ZoomValues = zoomValues;
        }

        public DisplayZoomValues ZoomValues { get; private set; }
    }

    /// <summary>Asks the handler for the label shown at the mouse point; the handler sets AxisLabel.</summary>
    public class CustomMouseLabelEventArgs : EventArgs
    {
        public double XValue { get; set; }
        public double YValue { get; set; }
        public string AxisLabel { get; set; }
    }

    public class OverChannelEventArgs : EventArgs
    {
        public int ChannelIndex { get; set; }
    }

    public class DataToolTipEventArgs : EventArgs
    {
        public string Text { get; set; }
    }
}
