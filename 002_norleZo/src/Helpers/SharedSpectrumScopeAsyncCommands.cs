namespace norleZo.Helpers
{
    /// <summary>
    /// Command the shared spectrum settings run asynchronously; only a change of units is queued.
    /// </summary>
    public enum SharedSpectrumScopeAsyncCommands
    {
        ChangeUnits,
    }
}
