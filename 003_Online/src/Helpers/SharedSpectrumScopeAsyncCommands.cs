/*
 * Single-member command enum; ChangeUnits is zero and the type's default value.
 */
namespace Online.Helpers
{
    using DeviceWide;
    using System.Windows;

    public enum SharedSpectrumScopeAsyncCommands
    {
        ChangeUnits,
    }
}
