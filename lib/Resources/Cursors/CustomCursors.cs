namespace Resources.Cursors
{
    /// <summary>
    /// The start-up step that prepares the programs' own mouse cursors.
    /// </summary>
    public static class CustomCursors
    {
        /// <summary>
        /// Called once by the start before the main view model is built. The programs set no
        /// custom cursor anywhere (the scopes' SetCursorType is empty), so there is nothing to make.
        /// </summary>
        public static void CreateCursors()
        {
        }
    }
}
