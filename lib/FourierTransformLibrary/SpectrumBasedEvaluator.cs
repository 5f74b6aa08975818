using System;
using System.Collections.Generic;
using FourierTransformLibrary.WindowFunctions;
using MathNet.Numerics.IntegralTransforms;

namespace FourierTransformLibrary
{
    /// <summary>
    /// Transforms a block of samples and evaluates its spectrum: the magnitude of each bin, and on
    /// request the fundamental, its harmonics and the distortion and noise figures.
    /// </summary>
    public class SpectrumBasedEvaluator
    {
        private readonly double scale;
        private readonly int size;
        private readonly int harmonics;
        private readonly double sampleRate;
        private readonly int lobe;
        private readonly double[] window;
        private readonly double windowSum;
        /// <summary>Equivalent noise bandwidth of the window, in bins.</summary>
        private readonly double enbw;
        private readonly double[] re;
        private readonly double[] im;

        /// <param name="windowType">Window applied before the transform.</param>
        /// <param name="scale">Factor applied to every magnitude.</param>
        /// <param name="size">Samples transformed per block.</param>
        /// <param name="harmonics">Highest harmonic order evaluated, the fundamental being 1.</param>
        /// <param name="sampleRate">Samples per second.</param>
        public SpectrumBasedEvaluator(WindowFunctionTypes windowType, double scale, int size, int harmonics, double sampleRate)
        {
            this.scale = scale;
            this.size = size;
            this.harmonics = harmonics;
            this.sampleRate = sampleRate;
            lobe = WindowFunction.LobeHalfWidth(windowType);
            window = WindowFunction.Create(windowType, size);
            double sumOfSquares = 0;
            for (int n = 0; n < size; n++)
            {
                windowSum += window[n];
                sumOfSquares += window[n] * window[n];
            }
            enbw = size * sumOfSquares / (windowSum * windowSum);
            re = new double[size];
            im = new double[size];
            MagnitudeData = new double[0];
            HarmonicsAmplitudes = new double[0];
        }

        public FundamentalSelectionModeTypes FundamentalSelectionMode { get; set; }

        /// <summary>Lower end, in Hz, of the search for the fundamental in RangeBased mode.</summary>
        public double MinFrequency { get; set; }

        /// <summary>Upper end, in Hz, of the search for the fundamental in RangeBased mode.</summary>
        public double MaxFrequency { get; set; }

        /// <summary>
        /// Peak amplitude per bin, bins 0 to size/2 - 1: a tone centred on a bin shows its own
        /// amplitude there, whatever the window. A new array at each Compute.
        /// </summary>
        public double[] MagnitudeData { get; private set; }

        /// <summary>Hz; 0 when no fundamental was found.</summary>
        public double FundamentalFrequency { get; private set; }

        /// <summary>Peak amplitude of each harmonic, the fundamental first, up to the Nyquist frequency.</summary>
        public double[] HarmonicsAmplitudes { get; private set; }

        /// <summary>Total harmonic distortion, percent of the fundamental.</summary>
        public double THD { get; private set; }

        /// <summary>Harmonic distortion plus noise, percent of the fundamental.</summary>
        public double THDPN { get; private set; }

        /// <summary>Fundamental over harmonics plus noise, dB.</summary>
        public double SINAD { get; private set; }

        /// <summary>Fundamental over noise (harmonics left out), dB.</summary>
        public double SNR { get; private set; }

        /// <param name="data">Samples; a shorter array is padded with zeros.</param>
        /// <param name="evaluateHarmonics">Also find the fundamental, harmonics and distortion figures.</param>
        /// <param name="removeMean">Take the mean off the samples before the transform.</param>
        public void Compute(double[] data, bool evaluateHarmonics, bool removeMean)
        {
            int count = Math.Min(data.Length, size);
            double mean = 0;
            if (removeMean && count > 0)
            {
                for (int n = 0; n < count; n++)
                    mean += data[n];
                mean /= count;
            }
            for (int n = 0; n < size; n++)
            {
                re[n] = n < count ? (data[n] - mean) * window[n] : 0;
                im[n] = 0;
            }
            Fourier.Forward(re, im, FourierOptions.NoScaling);

            int half = size / 2;
            double[] magnitude = new double[half];
            for (int k = 0; k < half; k++)
                magnitude[k] = (k == 0 ? 1 : 2) * scale * Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / windowSum;
            MagnitudeData = magnitude;

            if (evaluateHarmonics)
                EvaluateHarmonics(magnitude);
        }

        private void EvaluateHarmonics(double[] magnitude)
        {
            int half = magnitude.Length;
            double binWidth = sampleRate / size;
            // Bins 0..lobe hold the leakage of the mean, so no tone is looked for there.
            int first = lobe + 1;
            int from = first, to = half - 1;
            if (FundamentalSelectionMode == FundamentalSelectionModeTypes.RangeBased)
            {
                from = Math.Max(first, (int)Math.Ceiling(MinFrequency / binWidth));
                to = Math.Min(half - 1, (int)Math.Floor(MaxFrequency / binWidth));
            }

            int peak = -1;
            for (int k = from; k <= to; k++)
                if (peak < 0 || magnitude[k] > magnitude[peak])
                    peak = k;

            FundamentalFrequency = 0;
            THD = THDPN = SINAD = SNR = 0;
            HarmonicsAmplitudes = new double[0];
            if (peak < 0 || magnitude[peak] == 0)
                return;

            // The centre of the fundamental's lobe, weighted by power, lies between bins.
            double weighted = 0, total = 0;
            for (int k = Math.Max(first, peak - lobe); k <= Math.Min(half - 1, peak + lobe); k++)
            {
                weighted += k * magnitude[k] * magnitude[k];
                total += magnitude[k] * magnitude[k];
            }
            double centre = weighted / total;
            FundamentalFrequency = centre * binWidth;

            bool[] used = new bool[half];
            List<double> amplitudes = new List<double>();
            double fundamentalPower = 0, harmonicPower = 0;
            for (int order = 1; order <= harmonics; order++)
            {
                int bin = (int)Math.Round(order * centre);
                if (bin + lobe > half - 1)
                    break;
                double power = 0;
                for (int k = Math.Max(first, bin - lobe); k <= bin + lobe; k++)
                {
                    if (used[k])
                        continue;
                    used[k] = true;
                    power += magnitude[k] * magnitude[k] / enbw;
                }
                amplitudes.Add(Math.Sqrt(power));
                if (order == 1)
                    fundamentalPower = power;
                else
                    harmonicPower += power;
            }
            HarmonicsAmplitudes = amplitudes.ToArray();

            // The noise in the bins of the tones is taken as the mean noise of the other bins.
            double noisePower = 0;
            int noiseBins = 0;
            for (int k = first; k < half; k++)
            {
                if (used[k])
                    continue;
                noisePower += magnitude[k] * magnitude[k] / enbw;
                noiseBins++;
            }
            if (noiseBins > 0)
                noisePower *= (double)(half - first) / noiseBins;

            THD = 100 * Math.Sqrt(harmonicPower / fundamentalPower);
            THDPN = 100 * Math.Sqrt((harmonicPower + noisePower) / fundamentalPower);
            SINAD = 10 * Math.Log10(fundamentalPower / (harmonicPower + noisePower));
            SNR = 10 * Math.Log10(fundamentalPower / noisePower);
        }
    }
}
