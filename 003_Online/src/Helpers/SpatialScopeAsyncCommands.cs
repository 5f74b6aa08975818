/*
 * Single-member command enum; Display is zero and the type's default value.
 */
namespace Online.Helpers
{
    using DeviceWide;

    public enum SpatialScopeAsyncCommands
    {
        Display,
    }
}
