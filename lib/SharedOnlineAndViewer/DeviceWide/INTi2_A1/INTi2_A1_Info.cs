using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INTi2_A1
{
    [Serializable]
    public class INTi2_A1_Info : DevInfo
    {
        public INTi2_A1_Info()
        {
            TypeOfDevice = DeviceType.INTi2_A1;
            NoOfInputs = 2;
            MaxSamplingRate = 1000000m;
            MinSamplingRate = 1000m;
            MaxPossibleValue = 10;
            MinPossibleValue = 0.001;
            TriggerTolerance = 0.01;
        }
    }
}
