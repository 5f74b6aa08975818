namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using Online_Offline.ViewModels.Interfaces;
    using DeviceWide;
    using SpectrumVisualizerLib;
    using Player;

    /// <summary>
    /// Command for a trigger; only changing its source is queued asynchronously.
    /// </summary>
    public enum TriggerAsyncCommands
    {
        ChangeSource,
    }
}
