using System;
using System.IO;
using norleZo.Player;
using SharedOnlineAndViewer.Helpers;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// The viewer keeps a file's settings after its samples, from SerializationStartLocation on;
    /// a file carrying them opens with the same channels, and they are found at the same place.
    /// </summary>
    public class SettingsTrailerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "nzt_" + Guid.NewGuid().ToString("N"));

        public SettingsTrailerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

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
