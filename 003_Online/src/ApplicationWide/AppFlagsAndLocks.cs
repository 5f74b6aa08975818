/*
 * Holds the process-wide state that several threads share: volatile flags, lock objects and
 * AutoResetEvents, all static. volatile makes each single read or write of a flag visible to other
 * threads without a lock. Changes that must happen together are made inside one of the lock
 * objects, as AppResources does when it switches inputs and displays. Every event starts
 * unsignaled. A Set releases one waiting thread and then resets itself; a Set with no waiter stays
 * pending until the next wait, and repeated Sets before that wait collapse into one.
 */
namespace Online.ApplicationWide
{
    using System.Threading;

    public static class AppFlagsAndLocks
    {
        #region Flag to indicate application operation states
        /// <summary>
        /// Because these flags are volatile, a thread that polls one in a loop reads the latest
        /// written value rather than a cached copy.
        /// </summary>
        public static volatile bool IsAppLoaded = false;

        public static volatile bool IsAppClosing = false;

        public static volatile bool IsSpatialInputPending = false;

        public static volatile bool IsSpectralInputPending = false;

        public static volatile bool IsInputActive = false;

        /// <summary>
        /// Starts false, while the Refreshed flags start true. AppResources sets the matching
        /// Refreshed flag to true inside the same lock, just before turning this flag on.
        /// </summary>
        public static volatile bool IsSpatialInputActive = false;

        public static volatile bool IsSpectralInputActive = false;

        public static volatile bool IsSpatialInputActiveRefreshed = true;

        public static volatile bool IsSpectralInputActiveRefreshed = true;

        public static volatile bool IsInputActiveRefreshed = true;

        public static volatile bool IsAutoSetInputActiveRefreshed = true;

        public static volatile bool IsAnalysisInputActiveRefreshed = true;

        /// <summary>
        /// AppResources writes the display flags under BasicFlagsAndLocks.LockSpatialDisplay and
        /// LockSpectralDisplay, not under a lock object from this class.
        /// </summary>
        public static volatile bool IsSpatialDisplayActive = false;

        public static volatile bool IsSpectralDisplayActive = false;

        public static volatile bool IsSpatialDisplayActiveRefreshed = true;

        public static volatile bool IsSpectralDisplayActiveRefreshed = true;

        public static volatile bool IsInputStarted = false;
        public static volatile bool IsSpatialInputStarted = false;
        public static volatile bool IsSpectralInputStarted = false;
        public static volatile bool IsSpatialDisplayStarted = false;
        public static volatile bool IsSpectralDisplayStarted = false;

        public static volatile bool IsAnalysisActive = false;

        public static volatile bool AreChangesUnBlocked = false;

        public static volatile bool WasPreviousReadValid = false;

        public static volatile bool IsSpatialResetRequested = false;

        /// <summary>
        /// Used as lock targets. AppResources takes LockSpatialInput and LockSpectralInput around
        /// the matching Active flags, and LockInput around IsInputActive.
        /// </summary>
        public static object LockSpatialInput = new object();
        public static object LockSpectralInput = new object();

        public static object LockInput = new object();

        public static object LockAnalysisInput = new object();

        public static object LockAutoSetInput = new object();

        /// <summary>
        /// volatile makes each read and write of the count visible, but a read-modify-write such as
        /// ++ is still not atomic.
        /// </summary>
        public static volatile int MyQueuedChangesCounter = 0;
        #endregion Flag to indicate application operation states

        #region Sending thread events for directing logging
        /// <summary>
        /// Named as a pair with LoggingAcknowledgedEvent. Like every event here, it starts
        /// unsignaled and resets after releasing one waiter.
        /// </summary>
        public static AutoResetEvent LoggingRequestEvent = new AutoResetEvent(false);

        public static AutoResetEvent LoggingAcknowledgedEvent = new AutoResetEvent(false);
        #endregion

        // used to control writing from acquire data thread to logging thread.
        #region Spatial-Spectral Threads Interaction Events
        public static AutoResetEvent SpatialAcquireRequested = new AutoResetEvent(false);
        public static AutoResetEvent SpatialDisplayRequested = new AutoResetEvent(false);

        public static AutoResetEvent SpectralAcquireRequested = new AutoResetEvent(false);
        public static AutoResetEvent SpectralDisplayRequested = new AutoResetEvent(false);

        public static AutoResetEvent LogAcquireRequested = new AutoResetEvent(false);

        /// <summary>
        /// The Completed events also start unsignaled, so a wait on one blocks until another thread
        /// calls Set on it.
        /// </summary>
        public static AutoResetEvent SpatialAcquireRequestCompleted = new AutoResetEvent(false);
        public static AutoResetEvent SpatialDisplayRequestCompleted = new AutoResetEvent(false);

        public static AutoResetEvent SpectralAcquireRequestCompleted = new AutoResetEvent(false);
        public static AutoResetEvent LogAcquireRequestCompleted = new AutoResetEvent(false);

        #endregion

        #region Analysis - AutoSet Threads Interaction Events
        /// <summary>
        /// this is for the anlaysis thread
        /// </summary>
        public static AutoResetEvent RequestAnalyzeCollectEvent = new AutoResetEvent(false);

        /// <summary>
        /// this is for the acquire thread sometimes causing error in application exit.
        /// </summary>
        public static AutoResetEvent ReportAnalyzeCollectedEvent = new AutoResetEvent(false);

        /// <summary>
        /// this is for the analysis thread
        /// </summary>
        public static AutoResetEvent ReportAnalyzeInternalEvent = new AutoResetEvent(false);

        /// <summary>
        /// this is for the autoset thread
        /// </summary>
        public static AutoResetEvent RequestAutoSetCollectEvent = new AutoResetEvent(false);

        /// <summary>
        /// this is for the acquire thread
        /// </summary>
        public static AutoResetEvent ReportAutoSetCollectedEvent = new AutoResetEvent(false);

        /// <summary>
        /// this is for the autoset thread
        /// </summary>
        public static AutoResetEvent ReportAutoSetInternalEvent = new AutoResetEvent(false);
        #endregion
    }
}
