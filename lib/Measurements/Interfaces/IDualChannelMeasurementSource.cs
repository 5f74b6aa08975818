namespace Measurements.Interfaces
{
    /// <summary>
    /// A channel whose displayed samples are compared with another's.
    /// </summary>
    public interface IDualChannelMeasurementSource
    {
        /// <summary>Time of each displayed sample.</summary>
        double[] GetSpatialX();

        /// <summary>Value of each displayed sample.</summary>
        double[] GetSpatialY();
    }
}
