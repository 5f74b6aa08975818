/*
 * Frequency in hertz; the constructor leaves IsApplicable false until made applicable.
 */
using System;
using Measurements.Components.SingleChannel.BaseClass;

namespace Measurements.Components.SingleChannel
{
    /// <summary>Frequency.</summary>
    [Serializable]
    public class Freq : Measurement
    {
        public Freq() : base("Freq", "Hz") { }
    }
}
