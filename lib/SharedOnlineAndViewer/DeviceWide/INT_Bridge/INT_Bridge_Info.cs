/*
 * The INT-Bridge probe: two inputs, 1000 to 1000000 samples per second, resolving 0.0001 of full
 * scale 10.
 */
using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.INT_Bridge
{
    [Serializable]
    public class INT_Bridge_Info : DevInfo
    {
        public INT_Bridge_Info()
            : base(DeviceType.INTBridge, 2, 1000000m, 1000m, 10, 0.0001, 0.001)
        {
        }
    }
}
