/*
 * Shared spatial scope commands, implicitly numbered zero (ConvertToPauseMode) through four
 * (DecPosition).
 */
namespace Online.Helpers
{
    using System.Windows;
    using DeviceWide;

    public enum SharedSpatialScopeAsyncCommands
    {
        ConvertToPauseMode,
        ConvertToPlayMode,
        ChaneDivisions,
        IncPosition,
        DecPosition
    }
}
