// Stand-in for the driver library's device identity (DeviceCommunicationModule.HelperClasses).
using DeviceCommunicationModule.HelperInterfaces;
using SolutionWideEnums.Device;

namespace DeviceCommunicationModule.HelperClasses
{
    public class DeviceIdentifier : IDeviceIdentifier
    {
        public string BootLoaderVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string HardwareVersion { get; set; }
        public string Path { get; set; }
        public string SrNo { get; set; }
        public DeviceType Type { get; set; }
    }
}
