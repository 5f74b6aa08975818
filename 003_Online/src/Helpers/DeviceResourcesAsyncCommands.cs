/*
 * Single-member command enum; RemoveOperation is zero and the type's default value.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;

    public enum DeviceResourcesAsyncCommands
    {
        RemoveOperation,
    }
}
