using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.DualChannel
{
    /// <summary>The delay as an angle of the first channel's period.</summary>
    [Serializable]
    public class Phase : Measurement
    {
        public Phase() : base("Phase", "°") { IsApplicable = true; }
    }
}
