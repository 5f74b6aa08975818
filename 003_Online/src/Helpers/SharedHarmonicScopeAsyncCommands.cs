namespace Online.Helpers
{
    using Online_Offline.ViewModels.Interfaces;
    using SpectrumVisualizerLib;

    /// <summary>
    /// Commands shared by harmonic scopes for changing their range or units.
    /// </summary>
    public enum SharedHarmonicScopeAsyncCommands
    {
        ChangeRange,
        ChangeUnits,
    }
}
