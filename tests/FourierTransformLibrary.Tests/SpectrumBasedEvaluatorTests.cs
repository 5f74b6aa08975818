/*
 * Tests the spectrum evaluator of SpectrumComputerVM on synthetic sine tones with optional
 * Gaussian noise. It checks the bin and amplitude of a spectrum peak, how the fundamental is
 * chosen, THD, SNR and SINAD against hand-worked decibel values, and each window's peak for a tone
 * that falls between bins.
 */
using System;
using System.Linq;
using FourierTransformLibrary;
using FourierTransformLibrary.WindowFunctions;
using Xunit;

namespace FourierTransformLibrary.Tests
{
    public class SpectrumBasedEvaluatorTests
    {
        /// <summary>
        /// With 4096 samples at 8192 Hz each bin is 2 Hz wide, so 1000 Hz lands in bin 500, 200 Hz
        /// in bin 100, and 201 Hz half a bin past bin 100.
        /// </summary>
        private const double Rate = 8192;
        private const int Size = 4096;

        /// <summary>Tones as (frequency, amplitude) pairs plus Gaussian noise of the given deviation.</summary>
        private static double[] Signal(double noise, params double[] tones)
        {
            // The fixed seed makes the noise identical on every run, which keeps the range
            // assertions stable.
            Random random = new Random(1);
            double[] data = new double[Size];
            for (int n = 0; n < Size; n++)
            {
                for (int t = 0; t < tones.Length; t += 2)
                    data[n] += tones[t + 1] * Math.Sin(2 * Math.PI * tones[t] * n / Rate);
                // This is the Box–Muller transform, which gives a standard normal sample. Using 1
                // - NextDouble keeps the logarithm's argument in (0, 1], so Log(0) never occurs.
                data[n] += noise * Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * Math.Cos(2 * Math.PI * random.NextDouble());
            }
            return data;
        }

        private static SpectrumBasedEvaluator Evaluate(WindowFunctionTypes window, double[] data)
        {
            SpectrumBasedEvaluator evaluator = new SpectrumComputerVM(window, 1, 12, 49, Rate).Evaluator;
            evaluator.Compute(data, true, false);
            return evaluator;
        }

        [Fact]
        public void SpectrumPeakIsInTheToneBinWithItsAmplitude()
        {
            SpectrumComputerVM computer = new SpectrumComputerVM(12, 1);
            computer.Evaluator.Compute(Signal(0, 1000, 2), false, false);

            double[] magnitude = computer.Evaluator.MagnitudeData;
            // There are Size/2 = 2048 bins. The peak of amplitude 2 appears as 2 in bin 1000/2 =
            // 500, so the magnitudes are peak amplitudes.
            Assert.Equal(Size / 2, magnitude.Length);
            Assert.Equal(500, Array.IndexOf(magnitude, magnitude.Max()));
            Assert.Equal(2, magnitude[500], 6);
        }

        /// <summary>
        /// MaxPower takes the strongest tone overall (1001.3 Hz, amplitude 1) and ignores the
        /// 2500–3500 Hz range. RangeBased searches only that range and finds the 3000 Hz tone.
        /// Since 1001.3 Hz lies between bins, matching it to two decimals means the frequency is
        /// resolved finer than the 2 Hz bins.
        /// </summary>
        [Theory]
        [InlineData(FundamentalSelectionModeTypes.MaxPower, 1001.3)]
        [InlineData(FundamentalSelectionModeTypes.RangeBased, 3000.0)]
        public void FundamentalIsTheStrongestToneOfTheSearchedRange(FundamentalSelectionModeTypes mode, double expected)
        {
            SpectrumBasedEvaluator evaluator = new SpectrumComputerVM(WindowFunctionTypes.Hanning, 1, 12, 49, Rate).Evaluator;
            evaluator.FundamentalSelectionMode = mode;
            evaluator.MinFrequency = 2500;
            evaluator.MaxFrequency = 3500;
            evaluator.Compute(Signal(0, 1001.3, 1, 3000, 0.5), true, false);

            Assert.Equal(expected, evaluator.FundamentalFrequency, 2);
        }

        [Fact]
        public void ThdIsTheHarmonicOverTheFundamental()
        {
            SpectrumBasedEvaluator evaluator = Evaluate(WindowFunctionTypes.Hanning, Signal(0, 1001.3, 1, 3003.9, 0.1));

            // 3003.9 Hz is three times 1001.3 Hz, so it is the third harmonic at index 2. THD is
            // 0.1 / 1 × 100 = 10 percent.
            Assert.Equal(10, evaluator.THD, 1);
            Assert.Equal(1, evaluator.HarmonicsAmplitudes[0], 3);
            Assert.Equal(0.1, evaluator.HarmonicsAmplitudes[2], 3);
        }

        [Fact]
        public void SnrAndSinadFollowTheNoiseAndHarmonics()
        {
            // Tone power 0.5, harmonic power 0.005, noise power 0.0001.
            SpectrumBasedEvaluator evaluator = Evaluate(WindowFunctionTypes.Blackman, Signal(0.01, 1001.3, 1, 3003.9, 0.1));

            // SNR = 10·log10(0.5 / 0.0001) ≈ 37.0 dB. SINAD counts the harmonic as well:
            // 10·log10(0.5 / 0.0051) ≈ 19.9 dB. THD+N adds only the small noise power to THD.
            Assert.InRange(evaluator.SNR, 36.5, 37.5);
            Assert.InRange(evaluator.SINAD, 19.6, 20.2);
            Assert.InRange(evaluator.THDPN, evaluator.THD, evaluator.THD + 0.2);
        }

        /// <summary>
        /// A tone half a bin off shows in its nearest bin at the window's scalloping loss; a tone
        /// on a bin shows its full amplitude whatever the window.
        /// </summary>
        [Theory]
        [InlineData(WindowFunctionTypes.Rectangular, 0.637)]
        [InlineData(WindowFunctionTypes.Bartlett, 0.811)]
        [InlineData(WindowFunctionTypes.Blackman, 0.881)]
        [InlineData(WindowFunctionTypes.FlatTop, 0.999)]
        [InlineData(WindowFunctionTypes.Hamming, 0.818)]
        [InlineData(WindowFunctionTypes.Hanning, 0.849)]
        [InlineData(WindowFunctionTypes.Kaiser, 0.889)]
        public void WindowSetsTheBinOfAToneBetweenBins(WindowFunctionTypes window, double halfBinPeak)
        {
            // 200 Hz falls exactly on bin 100, so every window shows amplitude 1 there. For 201
            // Hz, bin 100 shows only the window's fraction; for the rectangular window that is 2/π
            // ≈ 0.637.
            Assert.Equal(1, Evaluate(window, Signal(0, 200, 1)).MagnitudeData[100], 6);
            Assert.Equal(halfBinPeak, Evaluate(window, Signal(0, 201, 1)).MagnitudeData[100], 2);
        }
    }
}
