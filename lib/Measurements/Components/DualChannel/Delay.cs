using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.DualChannel
{
    /// <summary>Time from a rising crossing of the first channel to the next of the second.</summary>
    [Serializable]
    public class Delay : Measurement
    {
        public Delay() : base("Delay", "s") { IsApplicable = true; }
    }
}
