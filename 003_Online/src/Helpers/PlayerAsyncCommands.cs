/*
 * Player command values, numbered zero (Play) through three (Disconnect).
 */
namespace Online.Helpers
{
    using DeviceWide;

    public enum PlayerAsyncCommands
    {
        Play,
        Pause,
        Connect,
        Disconnect,
    }
}
