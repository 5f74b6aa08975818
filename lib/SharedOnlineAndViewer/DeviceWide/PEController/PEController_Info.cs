/*
 * The PEController probe, device type Piezo: two inputs, 1000 to 1000000 samples per second, full
 * scale 10.
 */
using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.PEController
{
    [Serializable]
    public class PEController_Info : DevInfo
    {
        public PEController_Info()
            : base(DeviceType.Piezo, 2, 1000000m, 1000m, 10, 0.001, 0.01)
        {
        }
    }
}
