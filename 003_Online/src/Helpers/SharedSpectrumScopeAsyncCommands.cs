namespace Online.Helpers
{
    using Online_Offline.ViewModels.Interfaces;
    using SampleDataLib;
    using DeviceWide;
    using SpectrumVisualizerLib;
    using System.Windows;
    using OnlineAndViewer_SharedElements;
    using GeneralPurposeLib;

    /// <summary>
    /// Command shared by spectrum scopes; only a change of units is queued asynchronously.
    /// </summary>
    public enum SharedSpectrumScopeAsyncCommands
    {
        ChangeUnits,
    }
}
