namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// Whether the two cursors of a scope are shown and measured.
    /// </summary>
    public enum CursorModes
    {
        Off,
        On
    }
}
