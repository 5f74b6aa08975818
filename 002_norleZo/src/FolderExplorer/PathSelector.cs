/*
 * Connects a folder explorer view model to a FolderFiles list. Whenever the explorer raises
 * SelectionChanged, the files of its selected path are reloaded into FileCollection. The
 * constructor creates both objects and subscribes the handler, so assigning a new explorer later
 * leaves the subscription on the first one.
 */
using GeneralItems.Classes;
using System;

namespace norleZo.FolderExplorer
{
    public class PathSelector : BindableBase
    {
        global::FolderExplorer.IFolderExplorerVM _MyFolderExplorer;
        public global::FolderExplorer.IFolderExplorerVM MyFolderExplorer
        {
            get
            {
                return _MyFolderExplorer;
            }
            set
            {
                _MyFolderExplorer = value;
                OnPropertyChanged("MyFolderExplorer");
            }
        }

        FolderFiles _FileCollection;
        public FolderFiles FileCollection
        {
            get
            {
                return _FileCollection;
            }
            set
            {
                _FileCollection = value;
                OnPropertyChanged("FileCollection");
            }
        }

        public PathSelector()
        {
            MyFolderExplorer = new global::FolderExplorer.FolderExplorerVM();
            FileCollection = new FolderFiles();
            MyFolderExplorer.SelectionChanged += MyFolderExplorer_SelectionChanged;
        }

        private void MyFolderExplorer_SelectionChanged(object sender, EventArgs e)
        {
            // Passes the selected path unchanged; GetFolderFiles ignores a null or empty path.
            FileCollection.GetFolderFiles(MyFolderExplorer.SelectedPath);
        }
    }
}
