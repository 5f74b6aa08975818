namespace Online.Helpers
{
    using Online.Interfaces;
    using DeviceWide;
    using Online.DevicesManager;
    using GeneralPurposeLib;
    using System.Windows;
    using Online_Offline.ViewModels.Interfaces;
    using OnlineAndViewer_SharedElements;
    using SecondaryDialogs;
    using ServiceModel;
    using DeviceCommunicationModule;
    using Online_Offline;
    using GeneralItems;

    /// <summary>
    /// Commands passed to IHardwareSettings.ChangeAsync. Connect and Disconnect change device
    /// state, ChangeDataRate changes the sampling rate setting.
    /// </summary>
    public enum HardwareSettingsAsyncCommands
    {
        Connect,
        Disconnect,
        ChangeDataRate,
    }
}
