namespace Grouping.Interfaces
{
    /// <summary>
    /// A channel's group as the channel hands it on (Channel.GroupInterface).
    /// </summary>
    public interface IChannelGroup
    {
    }
}
