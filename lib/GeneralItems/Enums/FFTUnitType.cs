using System.ComponentModel;

namespace GeneralItems.Enums
{
    /// <summary>
    /// Unit of the spectrum display: decibels or linear amplitude (RMS). Spellings of one unit
    /// share one value.
    /// </summary>
    public enum FFTUnitType
    {
        [Description("dB")]
        FFTValue = 0,
        [Description("dB")]
        decibel = FFTValue,
        [Description("dB")]
        Decibels = FFTValue,
        [Description("dB")]
        DB = FFTValue,

        [Description("RMS")]
        Amplitude = 1,
        [Description("RMS")]
        RMS = Amplitude,
        [Description("RMS")]
        Ampere = Amplitude
    }
}
