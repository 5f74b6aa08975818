/*
 * Single-member command enum; ChangeSource is zero and the type's default value.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;

    public enum TriggerAsyncCommands
    {
        ChangeSource,
    }
}
