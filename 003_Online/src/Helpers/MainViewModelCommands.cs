/*
 * Main view model toggle commands, numbered zero to two in order.
 */
namespace Online.Helpers
{
    using System.Windows;

    public enum MainViewModelCommands
    {
        ToggleSpatial,
        ToggleSpectral,
        ToggleHarmonic,
    }
}
