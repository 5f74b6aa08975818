namespace GeneralItems.Enums
{
    /// <summary>
    /// Unit of the spectrum display: decibels or linear amplitude (RMS). Spellings of one unit
    /// share one value.
    /// </summary>
    public enum FFTUnitType
    {
        FFTValue = 0,
        decibel = FFTValue,
        Decibels = FFTValue,
        DB = FFTValue,

        Amplitude = 1,
        RMS = Amplitude,
        Ampere = Amplitude
    }
}
