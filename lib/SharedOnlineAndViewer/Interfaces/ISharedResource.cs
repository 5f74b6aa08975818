namespace SharedOnlineAndViewer.Interfaces
{
    /// <summary>
    /// A program's resource that applies the plot settings to its plots.
    /// </summary>
    public interface ISharedResource
    {
        void ChangePlotSettings();
    }
}
