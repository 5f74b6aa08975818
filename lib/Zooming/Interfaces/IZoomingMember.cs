namespace Zooming.Interfaces
{
    /// <summary>
    /// A channel whose own division and position a zoom step records (ZoomInternalSubOperation).
    /// </summary>
    public interface IZoomingMember
    {
    }
}
