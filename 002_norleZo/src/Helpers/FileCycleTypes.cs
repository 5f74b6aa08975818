namespace norleZo.Helpers
{
    /// <summary>
    /// What playback does at either end of the file: wrap around or pause there.
    /// </summary>
    public enum FileCycleTypes
    {
        Cycle,
        StopAtEnd
    }
}
