using System;
using System.Collections.ObjectModel;
using System.IO;
using GeneralItems.Classes;

namespace FolderExplorer
{
    /// <summary>
    /// Folder tree of the machine's ready drives. Selecting a folder makes it the SelectedPath and
    /// raises SelectionChanged.
    /// </summary>
    public class FolderExplorerVM : BindableBase, IFolderExplorerVM
    {
        public event EventHandler SelectionChanged;

        private ObservableCollection<FolderItem> _MyFolders;
        public ObservableCollection<FolderItem> MyFolders
        {
            get { return _MyFolders; }
        }

        private string _SelectedPath;
        public string SelectedPath
        {
            get { return _SelectedPath; }
            private set
            {
                _SelectedPath = value;
                OnPropertyChanged("SelectedPath");
            }
        }

        public FolderExplorerVM()
        {
            _MyFolders = new ObservableCollection<FolderItem>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // A drive without a medium (an empty card reader) cannot be listed.
                if (drive.IsReady)
                {
                    _MyFolders.Add(new FolderItem(this, drive.RootDirectory.FullName));
                }
            }
        }

        internal void Select(FolderItem folder)
        {
            SelectedPath = folder.FullPath;
            EventHandler ev = SelectionChanged;
            if (ev != null)
                ev(this, EventArgs.Empty);
        }
    }
}
