/*
 * Displayed as "THD+N" though the class is THDN; unit percent, left not computed by
 * MeasurementManager.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Total harmonic distortion plus noise.</summary>
    [Serializable]
    public class THDN : Measurement
    {
        public THDN() : base("THD+N", "%") { }
    }
}
