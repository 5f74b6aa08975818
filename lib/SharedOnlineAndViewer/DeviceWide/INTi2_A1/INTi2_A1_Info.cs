/*
 * The INTi2-A1 probe: two inputs, 1000 to 1000000 samples per second, resolving 0.001 of full
 * scale 10.
 */
using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INTi2_A1
{
    [Serializable]
    public class INTi2_A1_Info : DevInfo
    {
        public INTi2_A1_Info()
            : base(DeviceType.INTi2_A1, 2, 1000000m, 1000m, 10, 0.001, 0.01)
        {
        }
    }
}
