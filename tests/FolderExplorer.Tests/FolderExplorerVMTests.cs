/*
 * Checks that a FolderItem built on a path that does not exist lists no subfolders, so the failed
 * read leaves SubFolders empty.
 */
using System;
using System.IO;
using Xunit;

namespace FolderExplorer.Tests
{
    public class FolderExplorerVMTests
    {
        [Fact]
        public void FolderThatCannotBeReadShowsNoSubfolders()
        {
            FolderItem folder = new FolderItem(new FolderExplorerVM(), Path.Combine(Path.GetTempPath(), "gone_" + Guid.NewGuid().ToString("N")));

            Assert.Empty(folder.SubFolders);
        }
    }
}
