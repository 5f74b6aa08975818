using System;
using Online.ApplicationWide;
using Online.DevicesManager;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide.INT_Bridge;

namespace Online.DeviceWide.INT_Bridge
{
    /// <summary>
    /// The INT-Bridge probe, with one bridge input per input of the probe; each input's range goes to the device through the probe's communicator.
    /// </summary>
    [Serializable]
    public class INT_Bridge_PackageAsync : ProbePackageAsync
    {
        public INT_Bridge_PackageAsync(AppResources myAppResources, DeviceDetails representation)
            : base(myAppResources, representation, SolutionWideEnums.Device.DeviceType.INTEGRATED_BRIDGE__VERSION_A1P0, "Bridge", new INT_Bridge_Info(), "INT_Bridge_")
        {
        }

        protected override Input NewInput(AppResources myAppResources, int inputNo)
        {
            return new INTBridge_Input(myAppResources, this, inputNo, MyCommunicator.MySrNo);
        }
    }
}
