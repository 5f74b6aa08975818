using Online.Inputs;

namespace Online.Logging
{
    /// <summary>
    /// Logging state for one input, with rates for the main stream and the logging stream.
    /// </summary>
    public class LogInputModel
    {
        public Input MyInput;
        public int MyBufferedExtrapolation;

        public long MyRecordingLength;
        public long MyLogBeginIndex;
        public long MyLogSizeReached = 0;

        public int DataRateMultiplierForLogging;
        public decimal DataRateForLogging;
        public int DataRateMultiplierForMain;

        public decimal DataRateForMain;

        public void SetInput(Input input)
        {
            MyInput = input;
            // Ratio of the device rate to the logging rate, e.g. 1000 / 100 gives 10, rounded since
            // 125000 / (125000 / 15) comes out just under 15; a logging rate above the device rate
            // is held at 1, so logging runs at the device rate.
            MyBufferedExtrapolation = System.Math.Max(1, (int)System.Math.Round(input.MyHABIV.DoubleSamplingRate / input.MySelectedLoggingSampleRate));
            MyRecordingLength = input.MyRecordingLength;
            DataRateForMain = input.MyHABIV.DecimalSamplingRate;
            DataRateForLogging = DataRateForMain / MyBufferedExtrapolation;

            DataRateMultiplierForMain = (int)input.DevicePackage.MyBufferedDataRateMultiplier;
            // Each logged sample spans MyBufferedExtrapolation main samples, so the multiplier
            // grows by that factor, e.g. 2 * 10 = 20.
            DataRateMultiplierForLogging = DataRateMultiplierForMain * MyBufferedExtrapolation;
        }
    }
}
