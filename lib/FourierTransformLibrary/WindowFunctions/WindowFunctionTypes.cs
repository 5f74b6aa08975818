namespace FourierTransformLibrary.WindowFunctions
{
    /// <summary>
    /// Window applied to a block of samples before its transform.
    /// </summary>
    public enum WindowFunctionTypes
    {
        Rectangular,
        Bartlett,
        Blackman,
        FlatTop,
        Hamming,
        Hanning,
        Kaiser
    }
}
