namespace norleZo.ApplicationWide
{
    public static class AppStrings
    {
        #region File Location
        /// <summary>
        /// The viewer's data folder (settings file, error log, print images), set by the start.
        /// </summary>
        public static string FileLocations;
        #endregion File Location
    }
}
