// Stand-in for the driver library's INTi2 A1 communicator interface (DeviceCommunicationModule.HelperInterfaces.Devices).
using System;
using DeviceCommunicationModule.EventArguments;

namespace DeviceCommunicationModule.HelperInterfaces.Devices
{
    public interface IINTi2_A1_Communicator : ICommunicator
    {
        void InitializeIInputs(IInputProvider provider);
        event EventHandler<DataMissedInfoAtReadEventArgs> DataMissedEvent;
        int NoOfInputs { get; set; }
        void ReadPendingReports();
    }
}
