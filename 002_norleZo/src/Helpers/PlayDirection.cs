namespace norleZo.Helpers
{
    /// <summary>
    /// The way playback time runs.
    /// </summary>
    public enum PlayDirection
    {
        Forward,
        Reverse
    }
}
