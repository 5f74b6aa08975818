namespace FourierTransformLibrary
{
    /// <summary>
    /// How the harmonics are shown.
    /// </summary>
    public enum HarmonicsDisplayFormType
    {
        Rectangular,
        Polar,
        Theoretical,
        Magnitude
    }
}
