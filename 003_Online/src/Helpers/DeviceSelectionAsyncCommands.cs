/*
 * Enumerates device selection commands: AddDevices is zero and Disconnect three, by declaration
 * order.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;

    public enum DeviceSelectionAsyncCommands
    {
        AddDevices,
        RemoveDevices,
        Connect,
        Disconnect,
    }
}
