using System;
using System.Collections.Generic;
using System.IO;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.SingleInstance
{
    /// <summary>
    /// The identifiers of every input the program has met, each with a text of its own, kept in a
    /// file under the data folder so that operations can name their inputs across restarts.
    /// </summary>
    public class DictionaryForOperationIdentifiers
    {
        private static DictionaryForOperationIdentifiers _Instance;

        private readonly object lockEntries = new object();
        private readonly Dictionary<string, string> entries = new Dictionary<string, string>();
        private readonly string fileName;

        private DictionaryForOperationIdentifiers(string fileName)
        {
            this.fileName = fileName;
            Load();
        }

        public static DictionaryForOperationIdentifiers Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Reads the entries kept in the data folder; a missing or unreadable file gives none.
        /// </summary>
        public static void MakeNewInstance(string fileLocations, string mainDirectoryName)
        {
            _Instance = new DictionaryForOperationIdentifiers(Path.Combine(fileLocations, mainDirectoryName + " Operation Identifiers.txt"));
        }

        /// <summary>
        /// The text that names an input by its device, serial number and channel.
        /// </summary>
        public string GetIdentifierString(InputIdentifier identifier)
        {
            return identifier.MyDeviceName + "_" + identifier.MySNo + "_" + identifier.MyChannelIndex;
        }

        /// <summary>
        /// Adds an identifier that is not yet known and writes the file again; a known identifier
        /// keeps its text.
        /// </summary>
        public void AddIdentifiers(string identifier, string text)
        {
            lock (lockEntries)
            {
                if (entries.ContainsKey(identifier))
                    return;
                entries.Add(identifier, text ?? string.Empty);
                Save();
            }
        }

        private void Load()
        {
            try
            {
                if (!File.Exists(fileName))
                    return;
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int tab = line.IndexOf('\t');
                    if (tab > 0)
                        entries[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
            catch (Exception)
            {
            }
        }

        private void Save()
        {
            try
            {
                List<string> lines = new List<string>();
                foreach (KeyValuePair<string, string> entry in entries)
                    lines.Add(entry.Key + "\t" + entry.Value);
                File.WriteAllLines(fileName, lines);
            }
            catch (Exception)
            {
            }
        }
    }
}
