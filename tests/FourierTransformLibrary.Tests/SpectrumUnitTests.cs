using System;
using System.Linq;
using GeneralItems.Enums;
using GeneralItems.IxvotixWrappers;
using Xunit;

namespace FourierTransformLibrary.Tests
{
    /// <summary>
    /// O6 spectrum: what the spectrum computer gives, converted to the unit chosen, as the
    /// spectrum scope shows it.
    /// </summary>
    public class SpectrumUnitTests
    {
        [Fact]
        public void AOneVoltPeakSineReadsItsRmsInTheRmsUnit()
        {
            SpectrumComputerVM computer = new SpectrumComputerVM(12, 1);
            computer.Evaluator.Compute(Enumerable.Range(0, 4096).Select(n => Math.Sin(2 * Math.PI * 1000 * n / 8192)).ToArray(), false, false);
            double[] magnitude = computer.Evaluator.MagnitudeData;
            double[] shown = new double[0];

            UnitConverter.ConvertNSByRef(ref magnitude, FFTUnitType.RMS, ref shown, magnitude.Max());
            Assert.Equal(0.7071, shown.Max(), 4);
        }
    }
}
