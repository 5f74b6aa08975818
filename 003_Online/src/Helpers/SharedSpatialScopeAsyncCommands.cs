namespace Online.Helpers
{
    using System.Windows;
    using Online_Offline.ViewModels.Interfaces;
    using DeviceWide;
    using Player;

    /// <summary>
    /// Commands shared by spatial scopes for switching between pause and play and moving through
    /// divisions.
    /// </summary>
    public enum SharedSpatialScopeAsyncCommands
    {
        ConvertToPauseMode,
        ConvertToPlayMode,
        ChaneDivisions,
        IncPosition,
        DecPosition
    }
}
