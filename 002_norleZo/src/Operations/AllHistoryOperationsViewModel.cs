/*
 * Holds the history of recorded operations as an observable list with a selected entry and two
 * commands: one clears the whole list and one removes the selected entry. Both commands can run
 * only while something is selected, and the selection setter refreshes their availability on every
 * change. ComputeAvailability refreshes each entry's CanBeUsed flag against the inputs currently
 * present. DeSerialize copies entries from another instance, keeping only those that pass
 * validation.
 */
using System;
using System.Collections.Generic;

using System.Collections.ObjectModel;

using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;


namespace norleZo.Operations
{
    [Serializable]
    public class AllHistoryOperationsViewModel : BindableBase
    {
        public AllHistoryOperationsViewModel()
        {
            this.ClearHistory = new DelegateCommandManual<object>(ClearHistory_Execute, ClearHistory_CanExecute);
            this.RemoveOperation = new DelegateCommandManual<object>(RemoveOperation_Execute, RemoveOperation_CanExecute);
        }

        private ObservableCollection<HistoryOperationViewModel> _History = new ObservableCollection<HistoryOperationViewModel>();
        public ObservableCollection<HistoryOperationViewModel> History
        {
            get { return _History; }
            set
            {
                if (_History != value)
                {
                    _History = value;
                    OnPropertyChanged("History");
                }
            }
        }

        /// <summary>
        /// Not serialized, so a deserialized instance starts with no selection.
        /// </summary>
        [NonSerialized]
        private HistoryOperationViewModel _SelectedOperation;
        public HistoryOperationViewModel SelectedOperation
        {
            get { return _SelectedOperation; }
            set
            {
                if (_SelectedOperation != value)
                {
                    _SelectedOperation = value;
                    EditSelection();
                    // Refreshing both commands here is what enables or disables them, since their
                    // CanExecute checks depend only on the selection.
                    this.RemoveOperation.OnCanExecuteChanged();
                    this.ClearHistory.OnCanExecuteChanged();
                    OnPropertyChanged("SelectedOperation");
                }
            }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _AddOperation;
        public DelegateCommandManual<object> AddOperation
        {
            get { return _AddOperation; }
            set { _AddOperation = value; }
        }
        private void AddOperation_Execute(Object obj)
        {
            // no implementation
        }
        /// <summary>
        /// Allows adding only when the selected entry's inputs were all found connected at its last
        /// usability check.
        /// </summary>
        private Boolean AddOperation_CanExecute(Object obj)
        {
            return (SelectedOperation != null && SelectedOperation.CanBeUsed);
        }

        [NonSerialized]
        private DelegateCommandManual<object> _ClearHistory;
        public DelegateCommandManual<object> ClearHistory
        {
            get { return _ClearHistory; }
            set { _ClearHistory = value; }
        }
        private void ClearHistory_Execute(object obj)
        {
            RemoveAllOperations();
        }
        /// <summary>
        /// Clearing is enabled by having a selection, not by the list being non-empty.
        /// </summary>
        private Boolean ClearHistory_CanExecute(Object obj)
        {
            return SelectedOperation != null;
        }

        [NonSerialized]
        private DelegateCommandManual<object> _RemoveOperation;
        public DelegateCommandManual<object> RemoveOperation
        {
            get { return _RemoveOperation; }
            set { _RemoveOperation = value; }
        }
        private void RemoveOperation_Execute(object obj)
        {

            RemoveOperationFromCollection(SelectedOperation);
        }
        private Boolean RemoveOperation_CanExecute(Object obj)
        {
            return SelectedOperation != null;
        }

        /// <summary>
        /// Each entry updates its own CanBeUsed flag; nothing is removed or returned here.
        /// </summary>
        public void ComputeAvailability(List<InputIdentifier> availableIdentifiers)
        {
            for (int i = 0; i < History.Count; i++)
            {
                History[i].ComputeUsability(availableIdentifiers);
            }
        }

        public void DeSerialize(AllHistoryOperationsViewModel source)
        {
            try
            {
                if (source == null)
                    return;

                // Each source entry is copied into a fresh record and kept only if its DeSerialize
                // succeeds; an exception ends the copy and leaves the entries added so far in
                // place.
                for (int i = 0; i < source.History.Count; i++)
                {
                    HistoryOperationViewModel operationModel = new HistoryOperationViewModel();
                    if (operationModel.DeSerialize(source.History[i]))
                        History.Add(operationModel);
                }
            }
            catch { }
        }

        #region MyRegion
        private void History_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EditSelection();
        }

        private void EditSelection()
        {
            // History_CollectionChanged is attached only here, so collection changes start driving
            // the selection only after a selection has been set once. Detaching first keeps the
            // handler from running while the first entry is being selected.
            this.History.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(History_CollectionChanged);
            if (SelectedOperation == null && History.Count > 0)
                SelectedOperation = History[0];

            this.History.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(History_CollectionChanged);
        }

        private void RemoveAllOperations()
        {
            // Clear raises the collection event, but EditSelection acts only when nothing is
            // selected, so SelectedOperation keeps the old entry.
            History.Clear();
        }

        public void RemoveOperationFromCollection(HistoryOperationViewModel operation)
        {
            // Removing an entry that is not in the list changes nothing.
            History.Remove(operation);
        }

        public void AddtoHistory(HistoryOperationViewModel operation)
        {
            History.Add(operation);
        } 
        #endregion
    }
}
