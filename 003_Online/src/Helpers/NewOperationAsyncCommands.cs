namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using Online_Offline.ViewModels.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;
    using Online_Offline;

    /// <summary>
    /// Commands for the new operation dialog; only adding an operation is queued.
    /// </summary>
    public enum NewOperationAsyncCommands
    {
        AddOperation,
    }
}
