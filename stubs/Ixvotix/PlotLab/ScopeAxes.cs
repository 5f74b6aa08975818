// Stand-in for the plotting controls' scope axes and their parts (Ixvotix.PlotLab): the main X and Y
// axes with their additional axes. The settings are kept; nothing is drawn from them.
using System.Collections.ObjectModel;
using System.Drawing;

namespace Ixvotix.PlotLab
{
    public class DisplayPen
    {
        public Color Color { get; set; }
        public Vcl.PenStyle Style { get; set; }
    }

    public class DisplayLine
    {
        public bool Visible { get; set; }
        public DisplayPen Pen { get; } = new DisplayPen();
    }

    public class DisplayAxisLabel
    {
        public string Text { get; set; }
    }

    public class DisplayFont
    {
        public Color Color { get; set; }
    }

    public class DisplayToolBar
    {
        public bool Visible { get; set; } = true;
    }

    public class ScopeAxisDataView
    {
        /// <summary>The grid lines.</summary>
        public DisplayLine Lines { get; } = new DisplayLine { Visible = true };
        public DisplayLine ZeroLine { get; } = new DisplayLine();
    }

    public class ScopeAxisMajorTicks
    {
        public MajorTicksMode Mode { get; set; }
    }

    public class ScopeAxisZooming
    {
        public bool MousePan { get; set; } = true;
        public bool MouseWheelEnabled { get; set; } = true;
    }

    /// <summary>An axis end: the shown Value and the DataValue the data is scaled to.</summary>
    public class ScopeAxisValue
    {
        public double Value { get; set; }
        public double DataValue { get; set; }
    }

    /// <summary>The upper axis end; in Span mode its value is the width of the axis, not its end.</summary>
    public class ScopeAxisMax : ScopeAxisValue
    {
        public MaxAxisMode Mode { get; set; }
    }

    public class ScopeAxis
    {
        public ScopeAxis()
        {
            Max.Value = 10;
            Max.DataValue = 10;
        }

        public ScopeAxisValue Min { get; } = new ScopeAxisValue();
        public ScopeAxisMax Max { get; } = new ScopeAxisMax();
        public ScopeAxisDataView DataView { get; } = new ScopeAxisDataView();
        public DisplayAxisLabel AxisLabel { get; } = new DisplayAxisLabel();
        public DisplayFont Font { get; } = new DisplayFont();
        public ScopeAxisMajorTicks MajorTicks { get; } = new ScopeAxisMajorTicks();
        public DisplayToolBar ToolBar { get; } = new DisplayToolBar();
        public ScopeAxisZooming Zooming { get; } = new ScopeAxisZooming();
        public Color Color { get; set; }
        public Color TrackColor { get; set; }
        public bool Visible { get; set; } = true;

        internal void SetRange(double min, double max)
        {
            Min.Value = min;
            Min.DataValue = min;
            Max.Value = max;
            Max.DataValue = max;
        }
    }

    public class AdditionalScopeXAxis : ScopeAxis
    {
    }

    public class AdditionalScopeYAxis : ScopeAxis
    {
    }

    public class ScopeXAxesCollectionItem
    {
        public AdditionalScopeXAxis Axis { get; } = new AdditionalScopeXAxis();
    }

    public class ScopeYAxesCollectionItem
    {
        public AdditionalScopeYAxis Axis { get; } = new AdditionalScopeYAxis();
    }

    /// <summary>A collection of a scope's parts; Add() appends a new part and returns it.</summary>
    public class ScopeItems<T> : Collection<T> where T : new()
    {
        public T Add()
        {
            T item = new T();
            Add(item);
            return item;
        }
    }

    public class ScopeXAxesCollection : ScopeItems<ScopeXAxesCollectionItem>
    {
    }

    public class ScopeYAxesCollection : ScopeItems<ScopeYAxesCollectionItem>
    {
    }

    /// <summary>The main X axis; channels and cursors with X axis index N above 0 use AdditionalAxes[N - 1].</summary>
    public class ScopeXAxis : ScopeAxis
    {
        public ScopeXAxesCollection AdditionalAxes { get; } = new ScopeXAxesCollection();
    }

    /// <summary>The main Y axis; channels and cursors with Y axis index N above 0 use AdditionalAxes[N - 1].</summary>
    public class ScopeYAxis : ScopeAxis
    {
        public ScopeYAxesCollection AdditionalAxes { get; } = new ScopeYAxesCollection();
    }
}
