namespace norleZo.Inputs
{
    /// <summary>
    /// Where a channel's samples are read from: the open file, or the copy in memory.
    /// </summary>
    public enum DataReadMethodType
    {
        FileRead,
        DoubleArray
    }
}
