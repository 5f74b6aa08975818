/*
 * Data contracts the device-management service sends its clients: a probe's settings and the
 * process holding it.
 */
using System.Runtime.Serialization;
using Enums.Device;

namespace DeviceManagmentLibrary.Classes
{
    /// <summary>
    /// One probe as the service reports it: its settings and the process that holds it.
    /// </summary>
    [DataContract]
    public class DeviceDetails
    {
        /// <summary>
        /// Null while no process holds the probe; otherwise, the PID that locked it through
        /// LockDevices.
        /// </summary>
        [DataMember]
        public int? PIDOfLockingProcess { get; set; }

        [DataMember]
        public Settings_Base Settings { get; set; }
    }

    [DataContract]
    public class Settings_Base
    {
        [DataMember]
        public string BootLoaderVersion { get; set; }

        [DataMember]
        public string FirmwareVersion { get; set; }

        [DataMember]
        public string HardwareVersion { get; set; }

        [DataMember]
        public DeviceModeType Mode { get; set; }

        /// <summary>
        /// Path and SrNo together identify a probe when the service looks it up in its table.
        /// </summary>
        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string SrNo { get; set; }

        [DataMember]
        public DeviceType Type { get; set; }
    }
}
