/*
 * Harmonic scope command values; ChangeScopeSize is zero and Display one.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;

    public enum HarmonicScopeAsyncCommands
    {
        ChangeScopeSize,
        Display,
    }
}
