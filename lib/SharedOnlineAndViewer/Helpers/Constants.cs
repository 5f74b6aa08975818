namespace SharedOnlineAndViewer.Helpers
{
    public static class Constants
    {
        /// <summary>
        /// Strings taken out of a channel name to make its proper name; "CH 1" becomes "CH1".
        /// </summary>
        public static readonly string[] WhiteSpaceStrings = { " ", "\t" };
    }
}
