/*
 * The INT-DAQ probe: four inputs, 1000 to 1000000 samples per second, full scale 10, trigger
 * tolerance 0.01.
 */
using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INT_DAQ
{
    [Serializable]
    public class INT_DAQ_Info : DevInfo
    {
        public INT_DAQ_Info()
            : base(DeviceType.INT_DAQ, 4, 1000000m, 1000m, 10, 0.001, 0.01)
        {
        }
    }
}
