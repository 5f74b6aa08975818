namespace norleZo.Interfaces
{
    /// <summary>
    /// A player of a recorded file; its time tracker is what a saved player state restores.
    /// </summary>
    public interface IPlayer
    {
        ITimeTracker Tracker { get; }
    }
}
