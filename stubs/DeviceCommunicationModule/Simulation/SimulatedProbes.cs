// Stand-in for the probes attached over USB as the driver library finds them: a fixed set of simulated INTi2 A1 probes.
using System.Collections.Generic;
using System.Linq;
using DeviceCommunicationModule.HelperClasses;
using SolutionWideEnums.Device;

namespace DeviceCommunicationModule.Simulation
{
    public class SimulatedProbe
    {
        public DeviceIdentifier Identifier;
        public bool IsInBootLoader;
    }

    /// <summary>
    /// Two probes running their firmware and one waiting in its boot loader for a firmware image.
    /// Identities never change; a firmware update brings a probe out of its boot loader.
    /// </summary>
    public static class SimulatedProbes
    {
        public const string FirmwareImageVersion = "1.0";

        static readonly object probesLock = new object();
        static readonly List<SimulatedProbe> probes = new List<SimulatedProbe> { Create(1, false), Create(2, false), Create(3, true) };

        static SimulatedProbe Create(int number, bool isInBootLoader)
        {
            return new SimulatedProbe
            {
                Identifier = new DeviceIdentifier
                {
                    BootLoaderVersion = "1.0",
                    FirmwareVersion = isInBootLoader ? string.Empty : FirmwareImageVersion,
                    HardwareVersion = "A1",
                    Path = "SIM/INTi2_A1/" + number,
                    SrNo = "INTi2_A1/SIM-000" + number,
                    Type = DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0
                },
                IsInBootLoader = isInBootLoader
            };
        }

        /// <summary>
        /// A copy of the attached probes, as a USB scan would report them now.
        /// </summary>
        public static List<SimulatedProbe> GetAttached()
        {
            lock (probesLock)
            {
                return probes.Select(p => new SimulatedProbe
                {
                    Identifier = new DeviceIdentifier
                    {
                        BootLoaderVersion = p.Identifier.BootLoaderVersion,
                        FirmwareVersion = p.Identifier.FirmwareVersion,
                        HardwareVersion = p.Identifier.HardwareVersion,
                        Path = p.Identifier.Path,
                        SrNo = p.Identifier.SrNo,
                        Type = p.Identifier.Type
                    },
                    IsInBootLoader = p.IsInBootLoader
                }).ToList();
            }
        }

        /// <summary>
        /// Writes the firmware image into the probe at path, which then runs it.
        /// </summary>
        public static bool UpdateFirmware(string path, out string error)
        {
            lock (probesLock)
            {
                SimulatedProbe probe = probes.Find(p => p.Identifier.Path == path);
                if (probe == null)
                {
                    error = "No probe is attached at " + path;
                    return false;
                }
                probe.IsInBootLoader = false;
                probe.Identifier.FirmwareVersion = FirmwareImageVersion;
                error = string.Empty;
                return true;
            }
        }
    }
}
