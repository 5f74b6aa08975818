// Stand-in for the probes attached over USB as the driver library finds them: a fixed set of simulated probes, three
// INTi2 A1 and one each of the INT DAQ, INT Bridge and PE Controller.
using System.Collections.Generic;
using DeviceCommunicationModule.HelperClasses;
using SolutionWideEnums.Device;

namespace DeviceCommunicationModule.Simulation
{
    public class SimulatedProbe
    {
        public DeviceIdentifier Identifier;

        /// <summary>
        /// A probe in its boot loader runs no firmware.
        /// </summary>
        public bool IsInBootLoader
        {
            get { return string.IsNullOrEmpty(Identifier.FirmwareVersion); }
        }
    }

    /// <summary>
    /// Two INTi2 A1 probes running their firmware and one waiting in its boot loader for a firmware
    /// image, then an INT DAQ, an INT Bridge and a PE Controller running theirs. Identities never
    /// change; a firmware update brings a probe out of its boot loader.
    /// </summary>
    public static class SimulatedProbes
    {
        const string FirmwareImageVersion = "1.0";

        static readonly List<SimulatedProbe> probes = new List<SimulatedProbe>
        {
            Create(1, DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0, "INTi2_A1", false),
            Create(2, DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0, "INTi2_A1", false),
            Create(3, DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0, "INTi2_A1", true),
            Create(4, DeviceType.INTEGRATED_DAQ__VERSION_A1P0, "INT_DAQ", false),
            Create(5, DeviceType.INTEGRATED_BRIDGE__VERSION_A1P0, "INT_Bridge", false),
            Create(6, DeviceType.PE_CONTROLLER__VERSION_A1P0, "PEController", false)
        };

        /// <summary>
        /// The model leads the serial number, as the program takes a probe's model from it.
        /// </summary>
        static SimulatedProbe Create(int number, DeviceType type, string model, bool isInBootLoader)
        {
            return new SimulatedProbe
            {
                Identifier = new DeviceIdentifier
                {
                    BootLoaderVersion = "1.0",
                    FirmwareVersion = isInBootLoader ? string.Empty : FirmwareImageVersion,
                    HardwareVersion = "A1",
                    Path = "SIM/" + model + "/" + number,
                    SrNo = model + "/SIM-000" + number,
                    Type = type
                }
            };
        }

        /// <summary>
        /// The attached probes, as a USB scan would report them.
        /// </summary>
        public static List<SimulatedProbe> GetAttached()
        {
            return probes;
        }

        /// <summary>
        /// Writes the firmware image into the probe at path, which then runs it.
        /// </summary>
        public static bool UpdateFirmware(string path, out string error)
        {
            SimulatedProbe probe = probes.Find(p => p.Identifier.Path == path);
            if (probe == null)
            {
                error = "No probe is attached at " + path;
                return false;
            }
            probe.Identifier.FirmwareVersion = FirmwareImageVersion;
            error = string.Empty;
            return true;
        }
    }
}
