namespace FourierTransformLibrary
{
    /// <summary>
    /// How the fundamental is found in a spectrum.
    /// </summary>
    public enum FundamentalSelectionModeTypes
    {
        /// <summary>The strongest tone of the whole spectrum.</summary>
        MaxPower = 0,
        /// <summary>The strongest tone between MinFrequency and MaxFrequency.</summary>
        RangeBased = 1,
        Range = RangeBased
    }
}
