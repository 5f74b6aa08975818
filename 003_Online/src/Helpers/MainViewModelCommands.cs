namespace Online.Helpers
{
    using System.Windows;
    using GeneralPurposeLib;
    using Online_Offline.ViewModels.Interfaces;
    using OnlineAndViewer_SharedElements;
    using SharedGUIDialogs;
    using Grouping;

    /// <summary>
    /// Commands that show or hide the spatial, spectral and harmonic scopes from the main view
    /// model.
    /// </summary>
    public enum MainViewModelCommands
    {
        ToggleSpatial,
        ToggleSpectral,
        ToggleHarmonic,
    }
}
