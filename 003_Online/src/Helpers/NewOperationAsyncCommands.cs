/*
 * Single-member command enum; AddOperation is zero and the type's default value.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;

    public enum NewOperationAsyncCommands
    {
        AddOperation,
    }
}
