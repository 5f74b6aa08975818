using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Interfaces
{
    /// <summary>
    /// Owns the plotting controls of an analysis: the harmonics and the data preview.
    /// </summary>
    public interface IHarmonicAndSpectrumScopeContainer
    {
        Scope MyHarmonicScope { get; }

        Scope MyPreviewScope { get; }
    }
}
