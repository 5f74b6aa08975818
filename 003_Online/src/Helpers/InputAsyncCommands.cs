/*
 * Input command values; ChangeDataMultiplier is zero and ChangeUnits one.
 */
namespace Online.Helpers
{
    public enum InputAsyncCommands
    {
        ChangeDataMultiplier,
        ChangeUnits,
    }
}
