/*
 * Each test writes a one-channel log into its own temp folder with OnlineLog.WriteIs, opens it
 * with FileLoader and asks GetEdgePoint for the trigger sample. TriggerAt sets a window of samples
 * 0 to 99 with a hysteresis band from -0.5 to 0.5 around level 0. It reads TriggerSample only
 * after both the result and IsPossible report success. The cases are a square wave, a ramp and a
 * window past the channel's end.
 */
using System.IO;
using norleZo.Player;
using norleZo.Trigger;
using SharedOnlineAndViewer.Helpers;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// The oscilloscope trigger: a backward search from EndSample for the last edge of the chosen
    /// type, with LevelLow/LevelHigh as hysteresis.
    /// </summary>
    public class TriggerSearchTests : TempFolderTests
    {
        /// <summary>
        /// The channel needs at least 100 samples, because EndSample is 99.
        /// </summary>
        private long TriggerAt(FileLoader loader, TriggerEdgeType edge)
        {
            var t = new TriggerStructure
            {
                Source = loader.Sources[0], StartSample = 0, EndSample = 99, EdgeType = edge,
                Level = 0, LevelHigh = 0.5, LevelLow = -0.5, Extrapolation = 1,
            };
            Assert.True(loader.GetEdgePoint(t).IsValid);
            Assert.True(t.IsPossible);
            return t.TriggerSample;
        }

        [Fact]
        public void FindsTheLastEdgeOfTheChosenType()
        {
            // Low up to 29, high from 30 to 69, low again from 70.
            var samples = new double[100];
            // The rising edge falls between samples 29 and 30 and the falling edge between 69 and
            // 70, so each InRange allows one sample either side.
            for (int i = 0; i < samples.Length; i++) samples[i] = i >= 30 && i < 70 ? 1 : -1;
            var loader = new FileLoader();
            Assert.True(loader.OpenFile(OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, samples))).IsValid);

            Assert.InRange(TriggerAt(loader, TriggerEdgeType.Rising), 29, 31);
            Assert.InRange(TriggerAt(loader, TriggerEdgeType.Falling), 69, 71);
        }

        [Fact]
        public void ARisingRampTriggersWhereItCrossesTheLevel()
        {
            // -1 up to 30, a ramp crossing 0 at 50, 1 from 70: the smoothed search runs.
            var samples = new double[100];
            // At 40 the value is -0.5, at 50 it is 0 and at 60 it is 0.5, so the band is crossed
            // gradually around 50.
            for (int i = 0; i < samples.Length; i++) samples[i] = i < 30 ? -1 : i > 70 ? 1 : (i - 50) / 20.0;
            var loader = new FileLoader();
            Assert.True(loader.OpenFile(OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, samples))).IsValid);

            Assert.InRange(TriggerAt(loader, TriggerEdgeType.Rising), 49, 51);
        }

        [Fact]
        public void RefusesAWindowOutsideTheChannel()
        {
            var loader = new FileLoader();
            loader.OpenFile(OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, new double[] { -1, 1, -1, 1 })));
            // The channel holds indices 0 to 3, so EndSample 4 lies outside it.
            var t = new TriggerStructure { Source = loader.Sources[0], StartSample = 0, EndSample = 4, Level = 0, Extrapolation = 1 };

            Assert.Equal("Invalid sample length", loader.GetEdgePoint(t).Error);
        }
    }
}
