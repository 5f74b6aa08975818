namespace SharedOnlineAndViewer
{
    /// <summary>
    /// What a capture of the visual area is for; the value is the index the saver and printer
    /// switches on (0 clipboard, 1 file, 2 printer).
    /// </summary>
    public enum SavingPrintingWithDateTime
    {
        SaveClipBoard = 0,
        Save = 1,
        Print = 2
    }
}
