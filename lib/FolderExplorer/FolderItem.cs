using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GeneralItems.Classes;

namespace FolderExplorer
{
    /// <summary>
    /// One folder of the tree. Its subfolders are read from disk the first time they are asked for.
    /// </summary>
    public class FolderItem : BindableBase
    {
        private readonly FolderExplorerVM myExplorer;

        private readonly string _FullPath;
        public string FullPath
        {
            get { return _FullPath; }
        }

        private readonly string _Name;
        public string Name
        {
            get { return _Name; }
        }

        private ObservableCollection<FolderItem> _SubFolders;
        public ObservableCollection<FolderItem> SubFolders
        {
            get
            {
                if (_SubFolders == null)
                {
                    _SubFolders = new ObservableCollection<FolderItem>(ReadSubFolders());
                }
                return _SubFolders;
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged("IsSelected");
                    if (value) myExplorer.Select(this);
                }
            }
        }

        public FolderItem(FolderExplorerVM explorer, string fullPath)
        {
            myExplorer = explorer;
            _FullPath = fullPath;
            // The name of a drive root is the root itself ("C:\").
            _Name = new DirectoryInfo(fullPath).Name;
        }

        /// <summary>
        /// A folder that cannot be read (no access, removed meanwhile) shows no subfolders.
        /// </summary>
        private FolderItem[] ReadSubFolders()
        {
            try
            {
                return Directory.GetDirectories(_FullPath)
                    .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
                    .Select(path => new FolderItem(myExplorer, path))
                    .ToArray();
            }
            catch (UnauthorizedAccessException)
            {
                return new FolderItem[0];
            }
            catch (IOException)
            {
                return new FolderItem[0];
            }
        }
    }
}
