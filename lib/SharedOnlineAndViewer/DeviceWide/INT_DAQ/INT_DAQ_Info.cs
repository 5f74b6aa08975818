using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INT_DAQ
{
    [Serializable]
    public class INT_DAQ_Info : DevInfo
    {
        public INT_DAQ_Info()
        {
            TypeOfDevice = DeviceType.INT_DAQ;
            NoOfInputs = 4;
            MaxSamplingRate = 500000m;
            MinSamplingRate = 1000m;
            MaxPossibleValue = 10;
            MinPossibleValue = 0.001;
            TriggerTolerance = 0.01;
        }
    }
}
