// Stand-in for the driver library's device identity interface (DeviceCommunicationModule.HelperInterfaces).
using SolutionWideEnums.Device;

namespace DeviceCommunicationModule.HelperInterfaces
{
    public interface IDeviceIdentifier
    {
        string BootLoaderVersion { get; set; }
        string FirmwareVersion { get; set; }
        string HardwareVersion { get; set; }
        string Path { get; set; }
        string SrNo { get; set; }
        DeviceType Type { get; set; }
    }
}
