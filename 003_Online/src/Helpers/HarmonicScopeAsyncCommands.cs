namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using Grouping;
    using Online_Offline.ViewModels.Interfaces;
    using DeviceWide;
    using Online_Offline;
    using ServiceModel;

    /// <summary>
    /// Commands for the harmonic scope: resizing the scope and redrawing its display
    /// asynchronously.
    /// </summary>
    public enum HarmonicScopeAsyncCommands
    {
        ChangeScopeSize,
        Display,
    }
}
