namespace Online.Helpers
{
    using Online_Offline.ViewModels.Interfaces;
    using OnlineAndViewer_SharedElements;
    using DeviceWide;
    using Online_Offline;
    using ServiceModel;
    using Player;

    /// <summary>
    /// Command for the spatial scope; only redrawing the display is queued.
    /// </summary>
    public enum SpatialScopeAsyncCommands
    {
        Display,
    }
}
