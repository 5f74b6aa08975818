using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.PEController
{
    [Serializable]
    public class PEController_Info : DevInfo
    {
        public PEController_Info()
        {
            TypeOfDevice = DeviceType.Piezo;
            NoOfInputs = 2;
            MaxSamplingRate = 125000m;
            MinSamplingRate = 1000m;
            MaxPossibleValue = 10;
            MinPossibleValue = 0.001;
            TriggerTolerance = 0.01;
        }
    }
}
