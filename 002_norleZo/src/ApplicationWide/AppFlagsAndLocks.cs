namespace norleZo.ApplicationWide
{
    /// <summary>
    /// Flags are volatile so the player and display threads see writes without locking.
    /// </summary>
    public static class AppFlagsAndLocks
    {
        #region Flag to indicate application operation states
        /// <summary>
        /// Set by the main window's closing; every worker loop of the viewer ends on it.
        /// </summary>
        public static volatile bool IsAppClosing = false;

        /// <summary>
        /// Starts true, so the first spatial view computes its extrapolations and first sample.
        /// </summary>
        public static volatile bool IsSpatialInputActiveRefreshed = true;

        public static volatile bool AreChangesUnBlocked = false;
        #endregion Flag to indicate application operation states

        #region Viewer redraw requests
        /// <summary>
        /// Raised by every change of time, scale or channel set; the spatial display thread
        /// clears it when it redraws.
        /// </summary>
        public static volatile bool IsNewSpatialViewRequired = false;

        public static volatile bool IsNewSpectralViewRequired = false;

        /// <summary>
        /// Forces the inputs to read their spectrum data again, even when the window has not moved.
        /// </summary>
        public static volatile bool IsPreviousSpectrumInvalid = false;
        #endregion Viewer redraw requests
    }
}
