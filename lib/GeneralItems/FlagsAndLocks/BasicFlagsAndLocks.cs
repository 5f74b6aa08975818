namespace GeneralItems.FlagsAndLocks
{
    /// <summary>
    /// Locks shared by every part of a program. Where several are taken together the order is
    /// LockChanges, LockSpatialDisplay, LockSpectralDisplay.
    /// </summary>
    public static class BasicFlagsAndLocks
    {
        public static object LockChanges = new object();

        public static object LockSpatialDisplay = new object();

        public static object LockSpectralDisplay = new object();

        /// <summary>
        /// Guards MyQueuedChangesCounter.
        /// </summary>
        public static object LockWorkerCounter = new object();

        /// <summary>
        /// Changes queued to worker threads and not yet finished; changed only under
        /// LockWorkerCounter.
        /// </summary>
        public static volatile int MyQueuedChangesCounter = 0;
    }
}
