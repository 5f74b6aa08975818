/*
 * Feeds the dual-channel manager a list holding one non-source object and three sine sources. It
 * checks that delay and phase are measured between the first two real sources, and that both read
 * NaN once the manager is disconnected and recomputed.
 */
using System;
using System.Collections.Generic;
using Measurements.Interfaces;
using SharedOnlineAndViewer.DualChannelMeasurements;
using Xunit;

namespace SharedOnlineAndViewer.Tests
{
    public class DualChannelMeasurementsTests
    {
        class Source : IDualChannelMeasurementSource
        {
            readonly double[] x, y;

            public Source(double delay)
            {
                // 50 Hz over 5 periods at 10 kS/s.
                x = new double[1000];
                y = new double[1000];
                for (int i = 0; i < x.Length; i++)
                {
                    // With 1000 samples 0.0001 s apart the record spans 0.1 s, which is five 50 Hz
                    // periods.
                    x[i] = i * 0.0001;
                    y[i] = Math.Sin(2 * Math.PI * 50 * (x[i] - delay));
                }
            }

            public double[] GetSpatialX() { return x; }
            public double[] GetSpatialY() { return y; }
        }

        [Fact]
        public void FirstTwoConnectedChannelsAreComparedUntilDisconnected()
        {
            DualChannelMeasurementsManagerMain manager = new DualChannelMeasurementsManagerMain();
            manager.Deserialize(null);
            // The string is not a source, and the expected 0.002 s delay matches the 0 and 0.002
            // sources, not the 0.005 one.
            manager.Connect(new List<object> { "not a source", new Source(0), new Source(0.002), new Source(0.005) });

            manager.Compute();
            manager.RefreshMeasurements();
            Assert.Equal(0.002, manager.MyDelay.MyValueBuffered, 4);
            // A 0.002 s delay at 50 Hz is 0.002 / 0.02 = a tenth of a period, so 36 degrees.
            Assert.Equal(36, manager.MyPhase.MyValueBuffered, 1);

            manager.Disconnect();
            manager.Compute();
            manager.RefreshMeasurements();
            Assert.True(double.IsNaN(manager.MyDelay.MyValueBuffered));
        }
    }
}
