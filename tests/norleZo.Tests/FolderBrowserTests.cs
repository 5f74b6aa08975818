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
    public class FolderBrowserTests : TempFolderTests
    {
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
