namespace Zooming.Enums
{
    /// <summary>
    /// What a drag of the mouse zooms. The views name the same four modes differently (the
    /// oscilloscope XAndY/XOnly/YOnly, the spectrum BothAxes/XAxis/YAxis, the preview Square/X/Y
    /// ...), so each name is an alias of one of the four values.
    /// </summary>
    public enum ZoomModeTypes
    {
        None = 0,
        NoZooming = None,

        BothXY = 1,
        XAndY = BothXY,
        Both = BothXY,
        BothAxes = BothXY,
        Square = BothXY,

        Y = 2,
        YOnly = Y,
        Vertical = Y,
        YAxis = Y,

        X = 3,
        XOnly = X,
        Horizontal = X,
        XAxis = X,
    }
}
