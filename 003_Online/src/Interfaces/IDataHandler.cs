using System.Collections.Generic;
using Online.DeviceWide;

namespace Online.Interfaces
{
    /// <summary>
    /// Interface for a handler of device data.
    /// </summary>
    public interface IDataHandler
    {
        /// <summary>
        /// Unresponsive devices
        /// </summary>
        List<DevPackage> MyUnResponsiveDevices { get; set; }

        /// <summary>
        /// Are we connected?
        /// </summary>
        bool IsConnectedToDevices { get; set; }

        /// <summary>
        /// Start reading
        /// </summary>
        void StartReading();

        /// <summary>
        /// Stop reading
        /// </summary>
        void StopReading();
    }
}
