using System;
using System.IO;
using System.Linq;
using FolderExplorer;
using norleZo.FolderExplorer;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// Opening a file by the folder browser: picking a folder in the tree lists its recordings,
    /// whose paths the connect command then opens.
    /// </summary>
    public class FolderBrowserTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "nzt_" + Guid.NewGuid().ToString("N"));

        public FolderBrowserTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PickingAFolderListsItsRecordings()
        {
            File.WriteAllText(Path.Combine(dir, "run.is"), string.Empty);
            File.WriteAllText(Path.Combine(dir, "notes.txt"), string.Empty);
            var selector = new PathSelector();

            new FolderItem((FolderExplorerVM)selector.MyFolderExplorer, dir).IsSelected = true;

            Assert.Equal(new[] { Path.Combine(dir, "run.is") }, selector.FileCollection.Files.Select(f => f.FullPath));
            Assert.Equal("run.is", selector.FileCollection.Files[0].Name);
        }
    }
}
