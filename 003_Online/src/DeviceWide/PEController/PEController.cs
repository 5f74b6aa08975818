/*
 * Makes the PE controller probe package: the base class builds the package, and this class
 * supplies the device type, names, settings prefix and controller inputs.
 */
using System;
using Online.ApplicationWide;
using Online.DevicesManager;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide.PEController;

namespace Online.DeviceWide.PEController
{
    /// <summary>
    /// The PE controller probe, with one controller input per input of the probe.
    /// </summary>
    [Serializable]
    public class PEController_PackageAsync : ProbePackageAsync
    {
        public PEController_PackageAsync(AppResources myAppResources, DeviceDetails representation)
            : base(myAppResources, representation, SolutionWideEnums.Device.DeviceType.PE_CONTROLLER__VERSION_A1P0, "PEC", new PEController_Info(), "PEController_")
        {
        }

        /// <summary>
        /// The base constructor calls this once for each input number, from 0 up to the count the
        /// info gives; each input carries the communicator's serial number.
        /// </summary>
        protected override Input NewInput(AppResources myAppResources, int inputNo)
        {
            return new PEController_Input(myAppResources, this, inputNo, MyCommunicator.MySrNo);
        }
    }
}
