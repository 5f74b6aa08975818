/*
 * Keeps the list of history records shown to the user with one selected entry, and exposes clear
 * and remove commands whose availability depends on that selection. Other code adds records with
 * AddtoHistory, refreshes each record's usability with ComputeAvailability, and restores a saved
 * list with DeSerialize. Changing the selection re-evaluates the commands and runs EditSelection.
 * EditSelection selects the first record when none is selected and attaches the collection handler
 * that keeps doing so after later changes.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;



namespace Online.Operations
{
    [Serializable]
    public class AllHistoryOperationsViewModel : BindableBase
    {
        /// <summary>
        /// Not serialized; the clear and remove commands are created in the constructor.
        /// </summary>
        [field: NonSerialized]
        private HistoryOperationViewModel _SelectedOperation;
        [field: NonSerialized]
        private DelegateCommandManual<object> _AddOperation;
        [field: NonSerialized]
        private DelegateCommandManual<object> _ClearHistory;
        [field: NonSerialized]
        private DelegateCommandManual<object> _RemoveOperation;

        ObservableCollection<HistoryOperationViewModel> _History = new ObservableCollection<HistoryOperationViewModel>();
        public ObservableCollection<HistoryOperationViewModel> History
        {
            get { return _History; }
            set
            {
                if (!(_History == value))
                {
                    _History = value;
                    OnPropertyChanged("History");
                }
            }
        }

        public HistoryOperationViewModel SelectedOperation
        {
            get { return _SelectedOperation; }
            set
            {
                if (!(_SelectedOperation == value))
                {
                    _SelectedOperation = value;
                    EditSelection();
                    // Both commands are enabled only while a record is selected, so listeners are
                    // told to re-query after each change; the commands must already exist, as the
                    // constructor creates them, before the selection is set.
                    RemoveOperation.OnCanExecuteChanged();
                    ClearHistory.OnCanExecuteChanged();
                    OnPropertyChanged("SelectedOperation");
                }
            }
        }

        public DelegateCommandManual<object> AddOperation
        {
            get { return _AddOperation; }
            set { _AddOperation = value; }
        }
        void AddOperation_Execute(object obj)
        {
        }
        bool AddOperation_CanExecute(object obj)
        {
            // Enabled only when a record is selected and that record is currently usable.
            return SelectedOperation != null && SelectedOperation.CanBeUsed;
        }

        public DelegateCommandManual<object> ClearHistory
        {
            get { return _ClearHistory; }
            set { _ClearHistory = value; }
        }
        void ClearHistory_Execute(object obj)
        {
            RemoveAllOperations();
        }
        bool ClearHistory_CanExecute(object obj)
        {
            // Enabled whenever a record is selected, however many records the list holds.
            return SelectedOperation != null;
        }

        public DelegateCommandManual<object> RemoveOperation
        {
            get { return _RemoveOperation; }
            set { _RemoveOperation = value; }
        }
        void RemoveOperation_Execute(object obj)
        {
            RemoveOperationFromCollection(SelectedOperation);
        }
        bool RemoveOperation_CanExecute(object obj)
        {
            return SelectedOperation != null;
        }

        public AllHistoryOperationsViewModel()
        {
            ClearHistory = new DelegateCommandManual<object>(ClearHistory_Execute, ClearHistory_CanExecute);
            RemoveOperation = new DelegateCommandManual<object>(RemoveOperation_Execute, RemoveOperation_CanExecute);
        }

        /// <summary>
        /// recompute which history operations are available based on the available input channels
        /// </summary>
        public void ComputeAvailability(List<InputIdentifier> availableIdentifiers)
        {
            // Each record updates its own usability flag; the boolean result is not collected
            // here.
            for (int i = 0; i < this.History.Count; i++)
                this.History[i].ComputeUsability(availableIdentifiers);
        }

        /// <summary>
        /// restore the history
        /// </summary>
        public void DeSerialize(AllHistoryOperationsViewModel source)
        {
            // One try covers the whole loop, so the first entry that throws ends the restore
            // silently while keeping the records added before it; entries whose DeSerialize
            // returns false are skipped.
            try
            {
                if (source == null) return;
                for (int i = 0; i < source.History.Count; i++)
                {
                    HistoryOperationViewModel hist = new HistoryOperationViewModel();
                    if (hist.DeSerialize(source.History[i]))
                        this.History.Add(hist);
                }
            }
             catch (Exception)
            {
                ;
            }
        }

        #region helpers
        private void History_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            EditSelection();
        }

        private void EditSelection()
        {
            // History_CollectionChanged is attached only here, so automatic reselection on
            // collection changes starts after the selection is first assigned.
            History.CollectionChanged -= History_CollectionChanged;
            if (SelectedOperation == null && History.Count > 0) SelectedOperation = History[0];
            History.CollectionChanged += History_CollectionChanged;
        }

        void RemoveAllOperations()
        {
            History.Clear();
        }

        public void RemoveOperationFromCollection(HistoryOperationViewModel operation)
        {
            // Removes the first matching reference; a record not in the list leaves it unchanged.
            History.Remove(operation);
        }

        public void AddtoHistory(HistoryOperationViewModel operation)
        {
            History.Add(operation);
        }


        #endregion

    }
}
