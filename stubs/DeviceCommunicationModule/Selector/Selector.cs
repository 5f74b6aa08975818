// Stand-in for the driver library's communicator factory (DeviceCommunicationModule.Selector): it opens a simulated probe.
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.HelperInterfaces;
using DeviceCommunicationModule.Simulation;
using SolutionWideEnums.Device;

namespace DeviceCommunicationModule.Selector
{
    public static class Selector
    {
        /// <summary>
        /// Opens the probe at the identifier's path; its samples go into the rings of data.
        /// </summary>
        public static ICommunicator GetDeviceCommunicator(IDeviceIdentifier identifier, IInputProvider inputProvider, DeviceDataWithIndexBase data)
        {
            if (identifier.Type == DeviceType.INTEGRATED_BRIDGE__VERSION_A1P0)
                return new SimulatedBridgeCommunicator(identifier, data);
            return new SimulatedCommunicator(identifier, data);
        }
    }
}
