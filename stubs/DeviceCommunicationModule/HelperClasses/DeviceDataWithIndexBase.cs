// Stand-in for the driver library's sample container base (DeviceCommunicationModule.HelperClasses).
namespace DeviceCommunicationModule.HelperClasses
{
    /// <summary>
    /// One ring buffer per input, allocated by the program; the communicator writes samples into it.
    /// </summary>
    public abstract class DeviceDataWithIndexBase
    {
        public double[][] InputsData;
    }
}
