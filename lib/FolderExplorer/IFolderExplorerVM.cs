using System;

namespace FolderExplorer
{
    /// <summary>
    /// The folder browser as its users see it: the folder picked last and the event that tells of it.
    /// </summary>
    public interface IFolderExplorerVM
    {
        string SelectedPath { get; }

        event EventHandler SelectionChanged;
    }
}
