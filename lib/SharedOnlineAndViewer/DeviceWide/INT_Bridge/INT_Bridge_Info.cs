using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INT_Bridge
{
    [Serializable]
    public class INT_Bridge_Info : DevInfo
    {
        public INT_Bridge_Info()
        {
            TypeOfDevice = DeviceType.INTBridge;
            NoOfInputs = 2;
            MaxSamplingRate = 1000000m;
            MinSamplingRate = 1000m;
            MaxPossibleValue = 10;
            MinPossibleValue = 0.0001;
            TriggerTolerance = 0.001;
        }
    }
}
