/*
 * Lists the files of a folder whose path contains ".is" as bindable FileForLocation entries.
 * GetFolderFiles clears and refills the single Files collection in place, so views bound to it see
 * each change. It records the folder in MyPath only after the listing finishes. An exception while
 * reading is written to the error file stream.
 */
using GeneralItems.Classes;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace norleZo.FolderExplorer
{
    public class FolderFiles : BindableBase
    {
        string _Path;
        System.Collections.ObjectModel.ObservableCollection<FileForLocation> _Files;
        /// <summary>
        /// Unlike the other properties, setting MyPath raises no change notification.
        /// </summary>
        public string MyPath
        {
            get
            {
                return _Path;
            }
            set
            {
                _Path = value;
            }
        }
        public ObservableCollection<FileForLocation> Files
        {
            get
            {
                return _Files;
            }
            set
            {
                _Files = value;
                OnPropertyChanged("Files");
            }
        }
        public FolderFiles()
        {
            Files = new ObservableCollection<FileForLocation>();
        }
        public void GetFolderFiles(string path)
        {
            // A null or empty path, or one that is not an existing directory, leaves both Files
            // and MyPath as they were.
            if (path != null && path != string.Empty)
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Files.Clear();
                        string[] files = Directory.GetFiles(path);
                        foreach (var file in files)
                        {
                            // This is a substring test on the whole path, not on the extension.
                            // For example, every file under a folder named C:\x.isdata passes it.
                            if (file.Contains(".is"))
                            {
                                FileForLocation location = new FileForLocation()
                                {
                                    Name = Path.GetFileName(file),
                                    FullPath = file
                                };
                                Files.Add(location);
                            }                            
                        }
                        MyPath = path;
                    }
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }
    }
}
