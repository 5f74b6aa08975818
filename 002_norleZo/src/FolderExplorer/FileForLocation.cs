/*
 * Represents one file as a bindable pair of a display name and a full path. Each setter stores the
 * value and then raises a change notification with the property's name, so bound views refresh.
 */
using GeneralItems.Classes;

namespace norleZo.FolderExplorer
{
    public class FileForLocation : BindableBase
    {
        string _Name;
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }
        string _FullPath;
        public string FullPath
        {
            get
            {
                return _FullPath;
            }
            set
            {
                _FullPath = value;
                OnPropertyChanged("FullPath");
            }
        }
    }
}
