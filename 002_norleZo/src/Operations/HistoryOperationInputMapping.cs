/*
 * Links one named input slot of a recorded operation to the identifier of the input it came from,
 * and tracks whether that input is still present. The two ObserveConnectivity methods search a
 * list of available identifiers. The first compares identifiers with ==, the second compares their
 * MyName values, and both store the result in IsConnected and return it.
 */
using System;

using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;
using System.Collections.Generic;

namespace norleZo.Operations
{
    [Serializable]
    public class HistoryOperationInputMapping : BindableBase
    {
        #region MyRegion
        private string _InputName;
        public string InputName
        {
            get { return _InputName; }
            set
            {
                if (_InputName != value)
                {
                    _InputName = value;
                    OnPropertyChanged("InputName");
                }
            }
        }

        private InputIdentifier _DesignatedInputIdentifier;
        public InputIdentifier DesignatedInputIdentifier
        {
            get { return _DesignatedInputIdentifier; }
            set
            {
                if (_DesignatedInputIdentifier != value)
                {
                    _DesignatedInputIdentifier = value;
                    OnPropertyChanged("DesignatedInputIdentifier");
                }
            }
        }

        /// <summary>
        /// Not serialized, so a copy read back from storage reports false until connectivity is
        /// observed again.
        /// </summary>
        [NonSerialized]
        private bool _IsConnected;
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    OnPropertyChanged("IsConnected");
                }
            }
        }

        public bool ObserveConnectivity(List<InputIdentifier> availableIdentifiers)
        {
            // An empty list leaves the mapping disconnected; the first match ends the search.
            for (int i = 0; i < availableIdentifiers.Count; i++)
            {
                if (availableIdentifiers[i] == this.DesignatedInputIdentifier)
                {
                    this.IsConnected = true;
                    return true;
                }
            }
            this.IsConnected = false;
            return false;
        }

        public bool ObserveConnectivity2(List<InputIdentifier> availableIdentifiers)
        {
            for (int i = 0; i < availableIdentifiers.Count; i++)
            {
                // Matching by name counts an input as connected even where == on the identifiers
                // would fail, as long as the names agree.
                if (availableIdentifiers[i].MyName == this.DesignatedInputIdentifier.MyName)
                {
                    this.IsConnected = true;
                    return true;
                }
            }
            this.IsConnected = false;
            return false;
        } 
        #endregion

        /// <summary>
        /// Copies the name and identifier only; IsConnected is left for a later ObserveConnectivity
        /// call. A null source returns false.
        /// </summary>
        public bool DeSerialize(HistoryOperationInputMapping source)
        {
            try
            {
                if (source == null)
                    return false;

                this.InputName = source.InputName;
                this.DesignatedInputIdentifier = source.DesignatedInputIdentifier;
                return true;
            }
            catch { }
            return false;
        }
    }
}
