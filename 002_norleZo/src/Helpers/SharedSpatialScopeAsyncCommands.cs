namespace norleZo.Helpers
{
    /// <summary>
    /// Commands the shared oscilloscope settings run asynchronously.
    /// </summary>
    public enum SharedSpatialScopeAsyncCommands
    {
        ChaneDivisions,
        IncPosition,
    }
}
