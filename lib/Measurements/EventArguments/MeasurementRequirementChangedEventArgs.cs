using System;

namespace Measurements.EventArguments
{
    /// <summary>
    /// A measurement was turned on or off; MyType is its class, so that the same measurement can
    /// be found on other channels.
    /// </summary>
    public class MeasurementRequirementChangedEventArgs : EventArgs
    {
        public bool IsRequired { get; set; }

        public Type MyType { get; set; }
    }
}
