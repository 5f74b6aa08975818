namespace Online.Interfaces
{
    using System;
    using System.Collections.ObjectModel;
    using Helpers;
    using DeviceWide;

    /// <summary>
    /// Hardware settings dialog contract. ChangeAsync takes the commands in
    /// HardwareSettingsAsyncCommands; WaitForThreadCompletion blocks the caller until the thread
    /// started by StartThread finishes; DeSerialize copies settings from another instance;
    /// CloseView is raised when the dialog should close.
    /// </summary>
    public interface IHardwareSettings
    {
        /// <summary>
        /// Async command
        /// </summary>
        /// <param name="command">Command to execute</param>
        void ChangeAsync(HardwareSettingsAsyncCommands command);

        /// <summary>
        /// Deserialize.
        /// </summary>
        /// <param name="source"></param>
        void DeSerialize(IHardwareSettings source);

        /// <summary>
        /// Are we connectable?
        /// </summary>
        bool IsConnectable { get; set; }

        /// <summary>
        /// March on the devices - block while we do.
        /// </summary>
        void WaitForThreadCompletion();

        /// <summary>
        /// Start thread
        /// </summary>
        void StartThread();

        /// <summary>
        /// My devices
        /// </summary>
        ObservableCollection<DevPackage> MyDevices { get; set; }

        /// <summary>
        /// Close the dialog.
        /// </summary>
        event EventHandler<EventArgs> CloseView;
    }
}
