/*
 * Unit percent; MeasurementManager.Compute leaves it not computed, so a buffered refresh shows
 * NaN.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Total harmonic distortion.</summary>
    [Serializable]
    public class THD : Measurement
    {
        public THD() : base("THD", "%") { }
    }
}
