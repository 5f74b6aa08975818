using System.ComponentModel;

namespace GeneralItems.Enums
{
    /// <summary>
    /// Input coupling. The first three values are the ones offered for selection (Online builds
    /// one entry per value 0..2). A grounded input is a flat constant line that can never
    /// trigger; the programs name that state GND, Constant, Invalid and DanglingWire.
    /// </summary>
    public enum CouplingType
    {
        [Description("AC")]
        AC = 0,
        [Description("DC")]
        DC = 1,
        [Description("GND")]
        GND = 2,
        [Description("GND")]
        Constant = GND,
        [Description("GND")]
        Invalid = GND,
        [Description("GND")]
        DanglingWire = GND
    }
}
