namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using Online_Offline.ViewModels.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;
    using Online_Offline;
    using GeneralPurposeLib;
    using HidSharp;

    /// <summary>
    /// Commands for adding, removing, connecting and disconnecting devices in the selection dialog,
    /// run off the UI thread.
    /// </summary>
    public enum DeviceSelectionAsyncCommands
    {
        AddDevices,
        RemoveDevices,
        Connect,
        Disconnect,
    }
}
