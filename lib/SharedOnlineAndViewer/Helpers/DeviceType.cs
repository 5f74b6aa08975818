using System.ComponentModel;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The probe types; the value is the device type index written in a recording's header, and
    /// the description is the device's name. INTBridge and INT_Bridge name the same probe.
    /// </summary>
    public enum DeviceType
    {
        [Description("INTi2-A1")]
        INTi2_A1 = 0,
        [Description("INT-DAQ")]
        INT_DAQ = 1,
        [Description("INT-Bridge")]
        INTBridge = 2,
        [Description("INT-Bridge")]
        INT_Bridge = INTBridge,
        [Description("PEController")]
        Piezo = 3
    }
}
