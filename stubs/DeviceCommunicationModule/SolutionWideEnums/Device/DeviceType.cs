// Stand-in for the solution-wide device enum (SolutionWideEnums.Device) that the probes' driver library shares with the online program.
namespace SolutionWideEnums.Device
{
    public enum DeviceType
    {
        INTEGRATED_INTERFACE_II__VERSION_A1P0,
        INTEGRATED_DAQ__VERSION_A1P0,
        INTEGRATED_BRIDGE__VERSION_A1P0,
        PE_CONTROLLER__VERSION_A1P0
    }
}
