/*
 * Makes the INT-DAQ probe package: the base class builds the package, and this class supplies the
 * device type, names, settings prefix and DAQ inputs.
 */
using System;
using Online.ApplicationWide;
using Online.DevicesManager;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide.INT_DAQ;

namespace Online.DeviceWide.INT_DAQ
{
    /// <summary>
    /// The INT-DAQ probe, with one DAQ input per input of the probe.
    /// </summary>
    [Serializable]
    public class INT_DAQ_PackageAsync : ProbePackageAsync
    {
        public INT_DAQ_PackageAsync(AppResources myAppResources, DeviceDetails representation)
            : base(myAppResources, representation, SolutionWideEnums.Device.DeviceType.INTEGRATED_DAQ__VERSION_A1P0, "DAQ", new INT_DAQ_Info(), "INT_DAQ_")
        {
        }

        /// <summary>
        /// The base constructor calls this once for each input number; each input gets the serial
        /// number the communicator reports.
        /// </summary>
        protected override Input NewInput(AppResources myAppResources, int inputNo)
        {
            return new DAQ_Input(myAppResources, this, inputNo, MyCommunicator.MySrNo);
        }
    }
}
