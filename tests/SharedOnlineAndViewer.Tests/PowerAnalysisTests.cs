/*
 * Drives the power-analysis base class through a test subclass. The subclass fills every signal of
 * the acquired data model with the given voltage or current array at 1 ms spacing, then computes.
 * The tests check the per-phase results and the acquisition order chosen for a sampling rate.
 */
using System;
using System.Collections.ObjectModel;
using PowerAnalysis.Helpers;
using SharedOnlineAndViewer.PowerAnalysis;
using Xunit;

namespace SharedOnlineAndViewer.Tests
{
    public class PowerAnalysisTests
    {
        class Manager : PowerAnalysisManager_BaseExtension<string>
        {
            public Manager(ObservableCollection<string> sources) : base(sources) { }

            public double[] Voltage, Current;

            /// <summary>
            /// Exposes the protected order calculation, passing 21 as the upper bound.
            /// </summary>
            public uint Order(decimal rate) { return AcquireNewOrder(rate, 21u); }

            protected override void AcquireAndComputeSynched()
            {
                PowerComputerDataModel model = AcquireDataModel();
                foreach (PowerSignal signal in model.PhaseInfo)
                {
                    signal.Data = signal.Kind == PowerSignalKind.Voltage ? Voltage : Current;
                    signal.SampleInterval = 0.001;
                }
                Compute(model);
            }

            public void Run() { AcquireAndComputeSynched(); }
        }

        [Fact]
        public void ChosenPhaseIsComputedFromTheDataModel()
        {
            // 50 Hz at 1 kS/s over 10 periods: 230 V rms, 10 A rms, current 60 degrees behind.
            int n = 200;
            double[] v = new double[n], i = new double[n];
            for (int k = 0; k < n; k++)
            {
                // t is the 50 Hz phase angle at sample k, with samples 1 ms apart, so 200 samples
                // cover ten periods.
                double t = k * 0.001 * 2 * Math.PI * 50;
                v[k] = 230 * Math.Sqrt(2) * Math.Sin(t);
                i[k] = 10 * Math.Sqrt(2) * Math.Sin(t - Math.PI / 3);
            }
            Manager manager = new Manager(new ObservableCollection<string> { "u", "unused", "i" }) { Voltage = v, Current = i };
            // Phase 1 pairs source 0 with source 2, while phase 2 gets only a voltage; the single
            // expected result shows that a phase without a current yields no result.
            manager.MyPhases[0].MyVoltageIndex = 0;
            manager.MyPhases[0].MyCurrentIndex = 2;
            manager.MyPhases[1].MyVoltageIndex = 1;

            manager.Run();

            PhasePowerResult result = Assert.Single(manager.MyResults);
            Assert.Equal(1, result.Phase);
            Assert.Equal(230, result.VoltageRms, 6);
            Assert.Equal(10, result.CurrentRms, 6);
            // P = 230 × 10 × cos 60° = 1150 W, and Q = 2300 × sin 60°, with the power factor at
            // cos 60° = 0.5.
            Assert.Equal(1150, result.ActivePower, 6);
            Assert.Equal(0.5, result.PowerFactor, 6);
            Assert.Equal(2300 * Math.Sqrt(3) / 2, result.ReactivePower, 6);
        }

        [Fact]
        public void OrderCoversTheAnalysisDurationUpToTheMaximum()
        {
            Manager manager = new Manager(new ObservableCollection<string>());
            // At 100000 per second the expected order is 15, below the cap; at 1e9 per second it
            // is held at the maximum of 21.
            Assert.Equal(15u, manager.Order(100000m));
            Assert.Equal(21u, manager.Order(1000000000m));
        }
    }
}
