// Stand-in for the plotting controls' scope enumerations (Ixvotix.PlotLab).
// The callers name each zoom mode in several ways; the names of one mode share its value.
namespace Ixvotix.PlotLab
{
    public enum DisplayZoomMode
    {
        Both,
        BothXY = Both,
        HorizontalAndVertical = Both,
        Rectangular = Both,
        XYZoom = Both,
        Horizontal,
        X = Horizontal,
        XOnly = Horizontal,
        XZoom = Horizontal,
        Vertical,
        Y = Vertical,
        YOnly = Vertical,
        YZoom = Vertical
    }

    public enum DisplayCursorKind
    {
        Vertical,
        Horizontal,
        XY,
        Arbitrary
    }

    public enum MaxAxisMode
    {
        Fixed,
        Auto,
        Span
    }

    public enum MajorTicksMode
    {
        AutoAll,
        Caculated
    }

    public enum ScopeChannelMode
    {
        Value,
        Symbols
    }
}
