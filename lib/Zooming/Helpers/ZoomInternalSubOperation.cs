using Zooming.Interfaces;

namespace Zooming.Helpers
{
    /// <summary>
    /// One channel's division and position from before a zoom step.
    /// </summary>
    public class ZoomInternalSubOperation
    {
        public IZoomingMember MyChannel { get; set; }
        public double Division { get; set; }
        public double Position { get; set; }
    }
}
