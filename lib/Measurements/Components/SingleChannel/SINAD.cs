/*
 * Unit dB; MeasurementManager.Compute never sets it, so it stays not computed.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Signal over noise and distortion.</summary>
    [Serializable]
    public class SINAD : Measurement
    {
        public SINAD() : base("SINAD", "dB") { }
    }
}
