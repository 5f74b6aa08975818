/*
 * Period in seconds, set from the mean spacing of rising crossings.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Period.</summary>
    [Serializable]
    public class Period : Measurement
    {
        public Period() : base("Period", "s") { }
    }
}
