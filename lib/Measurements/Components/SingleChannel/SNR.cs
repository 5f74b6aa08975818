/*
 * Unit dB; left not computed by MeasurementManager.Compute, which sets only frequency and period.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Signal over noise.</summary>
    [Serializable]
    public class SNR : Measurement
    {
        public SNR() : base("SNR", "dB") { }
    }
}
