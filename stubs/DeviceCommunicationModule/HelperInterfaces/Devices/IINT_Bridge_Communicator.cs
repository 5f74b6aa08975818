// Stand-in for the driver library's INT Bridge communicator interface (DeviceCommunicationModule.HelperInterfaces.Devices).
using System;

namespace DeviceCommunicationModule.HelperInterfaces.Devices
{
    public interface IINT_Bridge_Communicator : ICommunicator
    {
        double[] MyRanges { get; }
        int MyRangeIndex { get; }
        event EventHandler<EventArgs> SetRange;
        void SetNewRange(byte rangeIndex, bool notify);
    }
}
