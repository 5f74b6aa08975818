namespace Measurements.Interfaces
{
    public interface IMeasurement
    {
        IMeasurementContainer Container { get; }

        string MyName { get; }

        string MyUnit { get; }

        /// <summary>
        /// The value shown. Setting it, whatever the value given, takes the latest computed value.
        /// </summary>
        double MyValueBuffered { get; set; }
    }
}
