using System;
using System.IO;
using System.Linq;
using FolderExplorer;
using Xunit;

namespace FolderExplorer.Tests
{
    public class FolderExplorerVMTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "FolderExplorerTests_" + Guid.NewGuid().ToString("N"));

        public FolderExplorerVMTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "b"));
            Directory.CreateDirectory(Path.Combine(root, "A"));
            File.WriteAllText(Path.Combine(root, "rec.is"), string.Empty);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void StartsWithTheReadyDrives()
        {
            FolderExplorerVM explorer = new FolderExplorerVM();

            Assert.Contains(explorer.MyFolders, f => f.FullPath == Path.GetPathRoot(root));
        }

        [Fact]
        public void ListsSubfoldersAndSelectingOneRaisesSelectionChangedWithItsPath()
        {
            FolderExplorerVM explorer = new FolderExplorerVM();
            int raised = 0;
            explorer.SelectionChanged += (s, e) => raised++;
            FolderItem folder = new FolderItem(explorer, root);

            Assert.Equal(new[] { "A", "b" }, folder.SubFolders.Select(f => f.Name));

            folder.SubFolders[1].IsSelected = true;
            folder.SubFolders[1].IsSelected = true;
            folder.SubFolders[1].IsSelected = false;

            Assert.Equal(1, raised);
            Assert.Equal(Path.Combine(root, "b"), explorer.SelectedPath);
        }

        [Fact]
        public void FolderThatCannotBeReadShowsNoSubfolders()
        {
            FolderItem folder = new FolderItem(new FolderExplorerVM(), Path.Combine(root, "gone"));

            Assert.Empty(folder.SubFolders);
        }
    }
}
