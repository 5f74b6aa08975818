/*
 * Single-member command enum; ChangeWindowSettings is zero and the type's default value.
 */
namespace Online.Helpers
{
    using System.Windows;
    using DeviceWide;

    public enum SharedSpectrumHarmoincScopeAsyncCommands
    {
        ChangeWindowSettings,
    }
}
