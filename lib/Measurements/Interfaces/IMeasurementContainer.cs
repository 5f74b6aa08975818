namespace Measurements.Interfaces
{
    /// <summary>
    /// What measurements belong to, shown beside them under its name.
    /// </summary>
    public interface IMeasurementContainer
    {
        string MyName { get; }
    }
}
