/*
 * Enumerates channel command choices, numbered implicitly from zero, so inserting a member shifts
 * the values of all later ones.
 */
namespace Online.Helpers
{
    using System.Windows;
    using Online.Interfaces;
    using DeviceWide;

    public enum ChannelAsyncCommands
    {
        ChangeCoupling,
        ChangeSpatialDisplayStatus,
        ChangeSpectralOrHarmonicDisplayStatus,
        ChangeColor,
        ChangeName,
        ChangeNameForInput,
    }
}
