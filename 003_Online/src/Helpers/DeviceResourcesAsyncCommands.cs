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
    /// Commands for the device resources view; only removing an operation is queued asynchronously.
    /// </summary>
    public enum DeviceResourcesAsyncCommands
    {
        RemoveOperation,
    }
}
