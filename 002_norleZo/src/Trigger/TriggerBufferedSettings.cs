using System;

namespace norleZo.Trigger
{
    /// <summary>
    /// For saving the last trigger settings of buffered viewing.
    /// </summary>
    public class TriggerBufferedSettings
    {
        public decimal CenterTime { get; set; }
        public bool IsPaused { get; set; }
        public double TriggerRelativeTime { get; set; }
        public double HalfTimeSpan { get; set; }
        public double TimeSpan { get; set; }

    }
}
