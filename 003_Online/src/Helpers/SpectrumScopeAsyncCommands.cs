namespace Online.Helpers
{
    using Online_Offline.ViewModels.Interfaces;
    using OnlineAndViewer_SharedElements;
    using SpectrumVisualizerLib;
    using DeviceWide;
    using ServiceModel;

    /// <summary>
    /// Command for the spectrum scope; only redrawing the display is queued.
    /// </summary>
    public enum SpectrumScopeAsyncCommands
    {
        Display,
    }
}
