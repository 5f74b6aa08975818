using System;
using FourierTransformLibrary.WindowFunctions;

namespace FourierTransformLibrary
{
    /// <summary>
    /// Holds the evaluator for blocks of 2^order samples.
    /// </summary>
    public class SpectrumComputerVM : IDisposable
    {
        /// <param name="windowType">Window applied before the transform.</param>
        /// <param name="scale">Factor applied to every magnitude.</param>
        /// <param name="order">The block holds 2^order samples.</param>
        /// <param name="harmonics">Highest harmonic order evaluated.</param>
        /// <param name="sampleRate">Samples per second.</param>
        public SpectrumComputerVM(WindowFunctionTypes windowType, double scale, uint order, int harmonics, double sampleRate)
        {
            Evaluator = new SpectrumBasedEvaluator(windowType, scale, 1 << (int)order, harmonics, sampleRate);
        }

        /// <summary>
        /// A computer for the magnitude spectrum alone: no window, bins counted in samples.
        /// </summary>
        public SpectrumComputerVM(uint order, double scale)
            : this(WindowFunctionTypes.Rectangular, scale, order, 0, 1)
        {
        }

        public SpectrumBasedEvaluator Evaluator { get; private set; }

        /// <summary>
        /// Nothing is held outside managed memory.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
