/*
 * Names the analysis commands that can be queued to run asynchronously.
 */
namespace norleZo.Helpers
{
    public enum AnalysisManagerAsyncCommands
    {
        ChangeScopeSize,
        Analyze,
        SetLimits,
        DisplayHarmonics,
        UnitsChanged,
    }
}
