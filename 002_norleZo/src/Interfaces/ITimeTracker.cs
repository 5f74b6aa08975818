using GeneralItems.Classes;
using norleZo.Helpers;

namespace norleZo.Interfaces
{
    /// <summary>
    /// The playback clock of an open file, in seconds from its start.
    /// </summary>
    public interface ITimeTracker
    {
        decimal CurrentTime { get; }

        decimal EndingTime { get; set; }

        /// <summary>
        /// The time playback resumes from; set to seek while paused.
        /// </summary>
        decimal PauseTime { set; }

        /// <summary>
        /// A time set from outside (a seek), taken over by the tracker's thread.
        /// </summary>
        double NewCurrentTime { set; }

        bool IsCyclic { get; }

        PlayDirection Direction { get; }

        TwoStateSingleSelectableCollection PositiveSpeedOptions { get; }

        void Connect();

        void Disconnect();

        void Pause();

        void Play();

        void Deserialize(ITimeTracker source);
    }
}
