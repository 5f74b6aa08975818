namespace SharedOnlineAndViewer.Singleton
{
    /// <summary>
    /// Where a capture of the visual area goes; the value is the index the saver and printer
    /// switches on.
    /// </summary>
    public enum Mode
    {
        Copy = 0,
        Save = 1
    }
}
