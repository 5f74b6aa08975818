using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Interfaces
{
    /// <summary>
    /// Owns a plotting control that a view shows.
    /// </summary>
    public interface IScopeContainer
    {
        Scope MyScope { get; }
    }
}
