namespace Zooming.Helpers
{
    /// <summary>
    /// The box a mouse zoom selected (Min/Max) and the view it was drawn on (OldMin/OldMax).
    /// </summary>
    public class RealRanges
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
}
