using System;
using System.IO;

namespace norleZo.Tests
{
    /// <summary>
    /// Gives each test a folder of its own, deleted afterwards.
    /// </summary>
    public abstract class TempFolderTests : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "nzt_" + Guid.NewGuid().ToString("N"));

        protected TempFolderTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
