/*
 * Names the shared spectrum harmonic settings command that runs asynchronously.
 */
namespace norleZo.Helpers
{
    public enum SharedSpectrumHarmoincScopeAsyncCommands
    {
        ChangeWindowSettings,
    }
}
