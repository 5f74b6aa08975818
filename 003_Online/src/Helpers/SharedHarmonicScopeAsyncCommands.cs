/*
 * Shared harmonic scope commands; ChangeRange is zero and ChangeUnits one.
 */
namespace Online.Helpers
{

    public enum SharedHarmonicScopeAsyncCommands
    {
        ChangeRange,
        ChangeUnits,
    }
}
