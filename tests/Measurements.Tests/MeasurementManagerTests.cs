/*
 * Tests MeasurementManager.Compute on synthetic sines: frequency and period from a known signal,
 * which measurements are computed depending on AllApplicable and IsRequired, and no period when
 * the signal stays within the tolerance. A final test covers the resynch event raised when a
 * measurement is switched off and the buffered value that follows the latest one.
 */
using System;
using Measurements.EventArguments;
using Measurements.Managers;
using Xunit;

namespace Measurements.Tests
{
    public class MeasurementManagerTests
    {
        /// <summary>A sine of the given frequency, with its third harmonic and noise, at the given rate.</summary>
        private static double[] Sine(int count, double rate, double frequency, double third = 0, double noise = 0)
        {
            // Seed 1 makes the noise identical on every run, so the bounds below stay
            // reproducible.
            Random random = new Random(1);
            double[] data = new double[count];
            for (int n = 0; n < count; n++)
                data[n] = Math.Sin(2 * Math.PI * frequency * n / rate) + third * Math.Sin(6 * Math.PI * frequency * n / rate)
                    + noise * (random.NextDouble() - 0.5);
            return data;
        }

        private static MeasurementManager Applicable()
        {
            MeasurementManager manager = new MeasurementManager();
            manager.AllApplicable();
            return manager;
        }

        [Fact]
        public void KnownSineGivesItsFrequencyAndPeriod()
        {
            MeasurementManager manager = Applicable();
            // 2000 samples at 10 kS/s span 0.2 s, which is ten periods of 50 Hz; the noise stays
            // within ±0.1.
            double[] data = Sine(2000, 10000, 50, noise: 0.2);

            // 1e-4 s is the sample interval for 10 kS/s, and the last argument acts as the
            // tolerance, here 0.2, which is wider than the ±0.1 noise.
            manager.Compute(ref data, 1e-4, 0, 0.2);

            Assert.InRange(manager.MyFreq.MyValue, 49.9, 50.1);
            // The period is 1/50 = 0.02 s; the bounds are the reciprocals of 50.1 Hz and 49.9 Hz.
            Assert.InRange(manager.MyPeriod.MyValue, 0.01996, 0.02004);
        }

        [Fact]
        public void OnlyApplicableRequiredMeasurementsAreComputed()
        {
            MeasurementManager manager = new MeasurementManager();
            double[] data = Sine(2000, 10000, 50);
            // Without AllApplicable, the period is not computed.
            manager.Compute(ref data, 1e-4, 0, 0.1);
            Assert.False(manager.MyPeriod.IsComputed);

            manager.AllApplicable();
            manager.MyFreq.IsRequired = false;
            manager.Compute(ref data, 1e-4, 0, 0.1);
            Assert.False(manager.MyFreq.IsComputed);
            Assert.True(manager.MyPeriod.IsComputed);
        }

        [Fact]
        public void SignalWithinTheToleranceHasNoPeriod()
        {
            MeasurementManager manager = Applicable();
            double[] data = Sine(2000, 10000, 50);

            // A tolerance of 1.5 is larger than the sine's amplitude of 1, so neither period nor
            // frequency is computed.
            manager.Compute(ref data, 1e-4, 0, 1.5);

            Assert.False(manager.MyPeriod.IsComputed);
            Assert.False(manager.MyFreq.IsComputed);
        }

        [Fact]
        public void TurningAMeasurementOffAsksForResynchAndShownValueFollowsTheLatest()
        {
            MeasurementManager manager = Applicable();
            MeasurementRequirementChangedEventArgs raised = null;
            manager.MeasurementResynchRequest += (s, e) => raised = e;

            manager.MyTHD.IsRequired = false;
            Assert.False(raised.IsRequired);
            Assert.Equal(typeof(Measurements.Components.SingleChannel.THD), raised.MyType);

            // MyValueBuffered ignores the assigned 0 and returns the latest MyValue, 0.5.
            manager.MyPeriod.MyValue = 0.5;
            manager.MyPeriod.MyValueBuffered = 0;
            Assert.Equal(0.5, manager.MyPeriod.MyValueBuffered);
        }
    }
}
