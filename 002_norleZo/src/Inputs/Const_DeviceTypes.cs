using SharedOnlineAndViewer.Helpers;

namespace norleZo.Inputs
{
    /// <summary>
    /// The device type index a recording's header carries for each channel (SourceInfo's
    /// DeviceTypeIndex): Online's logging writes the probe's shared DeviceType as an int, so these
    /// follow it.
    /// </summary>
    public static class Const_DeviceTypes
    {
        public const int INTi2_A1 = (int)DeviceType.INTi2_A1;

        public const int NiDAQ = (int)DeviceType.INT_DAQ;

        public const int INTBridge = (int)DeviceType.INTBridge;

        public const int PEController = (int)DeviceType.Piezo;
    }
}
