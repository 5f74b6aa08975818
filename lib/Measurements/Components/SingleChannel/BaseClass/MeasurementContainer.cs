using System.Windows.Media;
using Measurements.Interfaces;

namespace Measurements.Components.SingleChannel.BaseClass
{
    /// <summary>
    /// A name and colour standing for the owner of measurements.
    /// </summary>
    public class MeasurementContainer : IMeasurementContainer
    {
        public string MyName { get; set; }

        public SolidColorBrush AssignedBrush { get; set; }
    }
}
