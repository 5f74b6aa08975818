using System.IO;
using System.Linq;
using norleZo.Player;
using SharedOnlineAndViewer.Helpers;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// A ".is" file written by Online's logging code is read back by the viewer's loader.
    /// </summary>
    public class IsFileRoundTripTests : TempFolderTests
    {
        [Fact]
        public void ViewerReadsWhatOnlineLogged()
        {
            double[] a = { 1.5, -2.25, 3.0, 4.125, -5.5 };
            double[] b = { 10, 20, 30 };
            // The bridge channel carries the extra range fields in its header, so it must come
            // first for a misread to shift the channel after it.
            string path = OnlineLog.WriteIs(dir, ("Bridge", DeviceType.INTBridge, 50000m, a), ("Probe", DeviceType.INTi2_A1, 1000.5m, b));

            var loader = new FileLoader();
            var result = loader.OpenFile(path);

            Assert.True(result.IsValid, result.Error);
            Assert.Equal(2, loader.Sources.Count);
            Assert.Equal("Bridge", loader.Sources[0].Name);
            Assert.Equal("Probe", loader.Sources[1].Name);
            Assert.Equal(50000m, loader.Sources[0].SampleRateDecimal);
            Assert.Equal(1000.5m, loader.Sources[1].SampleRateDecimal);
            // The coarse spectrum has 2^17 bins, so each is the rate divided by 2^17 wide.
            Assert.Equal(50000.0 / 131072, loader.Sources[0].HzPerBin, 12);
            Assert.Equal(20, loader.Sources[0].MyRange);
            Assert.Equal(0.5, loader.Sources[1].MyDataMultiplier);
            Assert.Equal("V", loader.Sources[1].MyUnit);
            Assert.Equal(a, loader.Sources[0].MyDataDouble);
            Assert.Equal(b, loader.Sources[1].MyDataDouble);
        }

        /// <summary>
        /// A foreign file and a logged file cut short inside its data are both refused, and the
        /// loader is left without sources.
        /// </summary>
        [Fact]
        public void ViewerRefusesForeignAndTruncatedFiles()
        {
            string foreign = Path.Combine(dir, "foreign.is");
            File.WriteAllBytes(foreign, new byte[] { 3, (byte)'a', (byte)'b', (byte)'c', 0, 0, 0, 0 });
            string cut = OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, new double[] { 1, 2, 3, 4 }));
            using (var s = File.Open(cut, FileMode.Open)) s.SetLength(s.Length - 8);

            var loader = new FileLoader();
            Assert.Equal("Illegal Format", loader.OpenFile(foreign).Error);
            Assert.Equal("Invalid File Length", loader.OpenFile(cut).Error);
            Assert.Empty(loader.Sources);
        }

        /// <summary>
        /// A channel longer than the overview's 1000 points is drawn from every stride-th sample,
        /// starting at its first.
        /// </summary>
        [Fact]
        public void OverviewStartsAtTheChannelsFirstSample()
        {
            var samples = new double[1001];
            samples[0] = samples[2] = 1;
            var loader = new FileLoader();
            loader.OpenFile(OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, samples)));

            Assert.Equal(new double[] { 100, 100, 0 }, loader.Sources[0].DataDiagram.Take(3));
        }

        /// <summary>
        /// Playback reads every extrapolation-th sample from a start sample, and refuses a request
        /// running past the channel's end.
        /// </summary>
        [Fact]
        public void PlayerReadsDecimatedSamplesWithinTheChannel()
        {
            var loader = new FileLoader();
            loader.OpenFile(OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, new double[] { 0, 1, 2, 3, 4, 5, 6 })));
            var data = new double[3];

            Assert.True(loader.ReadFile(1, 3, 2, loader.Sources[0], ref data).IsValid);
            Assert.Equal(new double[] { 1, 3, 5 }, data);
            Assert.Equal("Invalid start of data requested", loader.ReadFile(5, 3, 1, loader.Sources[0], ref data).Error);
        }

        /// <summary>
        /// The viewer keeps a file's settings after its samples, from SerializationStartLocation on;
        /// a file carrying them opens with the same channels, and they are found at the same place.
        /// </summary>
        [Fact]
        public void AFileWithSavedSettingsOpensAsBefore()
        {
            string path = OnlineLog.WriteIs(dir, ("A", DeviceType.INTi2_A1, 1000m, new double[] { 1, 2, 3 }));
            long dataEnd = new FileInfo(path).Length;
            using (var s = File.Open(path, FileMode.Append)) s.Write(new byte[] { 1, 2, 3, 4, 5 }, 0, 5);

            var loader = new FileLoader();

            Assert.True(loader.OpenFile(path).IsValid);
            Assert.Equal(dataEnd, loader.SerializationStartLocation);
            Assert.Equal(new double[] { 1, 2, 3 }, loader.Sources[0].MyDataDouble);
        }
    }
}
