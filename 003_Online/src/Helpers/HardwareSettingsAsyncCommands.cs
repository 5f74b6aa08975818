/*
 * Command values passed to IHardwareSettings.ChangeAsync; Connect is zero and ChangeDataRate two.
 */
namespace Online.Helpers
{
    using Online.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;
    using System.Windows;

    public enum HardwareSettingsAsyncCommands
    {
        Connect,
        Disconnect,
        ChangeDataRate,
    }
}
