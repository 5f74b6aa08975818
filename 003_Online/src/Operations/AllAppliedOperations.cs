/*
 * Holds the operations currently applied, keeps one of them selected, and moves operations between
 * this list and history records. ComputeAvailability returns descending indices of operations
 * whose history record is no longer usable. AuthorizeRemove takes those indices, removes each
 * operation and returns its history record carrying a deep copy of it. AddOperation and
 * Deserialize go the other way, rebuilding operations from history records and appending them. Any
 * change to the collection or the selection runs EditSelection, which picks the first operation
 * whenever nothing is selected.
 */
using Online.ApplicationWide;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GeneralItems.Classes;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using SharedOnlineAndViewer.Helpers;

namespace Online.Operations
{
    [Serializable]
    public class AllAppliedOperations : BindableBase
    {
        /// <summary>
        /// Not serialized, so it is null on an instance produced by a formatter; Deserialize passes
        /// this field to every Operation it creates.
        /// </summary>
        [field:NonSerialized]
        private Online.ApplicationWide.AppResources myAppResources;


        ObservableCollection<Operation> _PresentOperations = new ObservableCollection<Operation>();
        public ObservableCollection<Operation> PresentOperations
        {
            get { return _PresentOperations; }
            set
            {
                // Compares by reference, so assigning the same collection again raises no change
                // notification.
                if (!(_PresentOperations == value))
                {
                    _PresentOperations = value;
                    OnPropertyChanged("PresentOperations");
                }
            }
        }

        [field: NonSerialized]
        private Operation _SelectedOperation;
        public Operation SelectedOperation
        {
            get { return _SelectedOperation; }
            set
            {
                if (!(_SelectedOperation == value))
                {
                    _SelectedOperation = value;
                    // EditSelection runs before the notification, so setting null immediately
                    // re-selects the first operation when any exist; a null selection only lasts
                    // while the list is empty.
                    EditSelection();
                    OnPropertyChanged("SelectedOperation");
                }
            }
        }

        public AllAppliedOperations(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // Removing before adding keeps exactly one subscription.
            PresentOperations.CollectionChanged -= PresentOperations_CollectionChanged;
            PresentOperations.CollectionChanged += PresentOperations_CollectionChanged;
        }

        /// <summary>
        /// From query in viewmodel, these history operations cannot be applied. So remove them
        /// </summary>
        /// <param name="operation"></param>
        public HistoryOperationViewModel RemoveOperationFromCollection(Operation operation)
        {
             // Removing raises CollectionChanged while the old selection is still set, so nothing
             // is reselected there; clearing the selection afterwards makes EditSelection select
             // the new first operation, if there is one.
             PresentOperations.Remove(operation);
             if (SelectedOperation == operation) SelectedOperation = null;

             HistoryOperationViewModel newHistoryOperation = operation.HistoryIdentifier;

             //deep copy of the operation
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, operation);
                stream.Seek(0, SeekOrigin.Begin);
                newHistoryOperation.SerializedForm = (Operation)formatter.Deserialize(stream);
            }

             operation.Dispose();
             return newHistoryOperation;
        }

        /// <summary>
        /// Expects indices ordered highest first, as ComputeAvailability returns them, so removing
        /// from the end keeps the lower indices pointing at the same items. A removal that throws,
        /// for example on an out-of-range index, is skipped silently, so the result can hold fewer
        /// records than indices given.
        /// </summary>
        public List<HistoryOperationViewModel> AuthorizeRemove(List<int> notAvailableOperationIndices)
        {
            List<HistoryOperationViewModel> operations = new List<HistoryOperationViewModel>();
            for (int i = 0; i < notAvailableOperationIndices.Count; i++)
            {
                try
                {
                    HistoryOperationViewModel opViewModel = RemoveOperationFromCollection(PresentOperations[notAvailableOperationIndices[i]]);
                    if (opViewModel != null)
                    {
                        operations.Add(opViewModel);
                    }
                }
                catch(Exception)
                {

                }
            }

            return operations;
        }

        /// <summary>
        /// Add a new operation to the tofix incoming operations, so that  it can be calculated.
        /// </summary>
        public bool AddOperation(HistoryOperationViewModel history, string name, AppResources myAppResources)
        {
            // The operation is appended before validation, and validation runs only when at least
            // one channel is connected; an exception from construction, state restoration or
            // validation makes the method return false.
            try
            {
                Operation newOperation = new Operation(history, string.Empty, myAppResources);
                newOperation.DeSerialize(history.SerializedForm);
                PresentOperations.Add(newOperation);
                //if all channels (the setups) based on which this change was made were valid, go ahead and process. otherwise, this is hte effort of OnConnect.
                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count > 0)
                    newOperation.BulkValidateAll();
                return true;
            }
            catch
            {
                ;
            }
            return false;
        }
        /// <summary>
        /// Calculate the availability of the operation list passed as parameter
        /// </summary>
        /// <param name="availableIdentifiers"></param>
        public List<int> ComputeAvailability(List<InputIdentifier> availableIdentifiers)
        {
            List<int> indicesNotAvailable = new List<int>();
            // Walks backwards so the indices come out in descending order: with five operations
            // where those at 1 and 4 are unusable, the result is [4, 1], and removing 4 first
            // leaves index 1 unchanged.
            for (int i = PresentOperations.Count - 1; i >= 0; i-- )
            {
                if(!PresentOperations[i].HistoryIdentifier.ComputeUsability(availableIdentifiers))
                    indicesNotAvailable.Add(i);
            }
            return indicesNotAvailable;
        }

        /// <summary>
        /// restore the history
        /// </summary>
        public void Deserialize(AllAppliedOperations source)
        {
            // A null source, a null list or an empty list leaves this instance unchanged.
            if (source == null) return;
            if (source.PresentOperations == null) return;
            if (source.PresentOperations.Count == 0) return;

            for (int i = 0; i < source.PresentOperations.Count; i++)
            {
                if (source.PresentOperations[i] == null) continue; //just in case
                // Internal history entries are not restored.
                if (source.PresentOperations[i].HistoryIdentifier.IsInternal) continue;
                try
                {
                    HistoryOperationViewModel hist = new HistoryOperationViewModel();
                    // The history record is rebuilt from the source's record, and the operation is
                    // added only when that succeeds; its state is then restored into the item just
                    // appended at the end.
                    if (hist.DeSerialize(source.PresentOperations[i].HistoryIdentifier))
                    {
                        this.PresentOperations.Add(new Operation(hist, string.Empty, myAppResources));
                        this.PresentOperations[this.PresentOperations.Count - 1].DeSerialize(source.PresentOperations[i]);
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged and only this entry is skipped; entries added before
                    // it remain.
                    ErrorFileStream.Write(base.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }

        #region helpers

        private void PresentOperations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            EditSelection();
        }

        private void EditSelection()
        {
            // The nested SelectedOperation setter calls EditSelection again and re-attaches the
            // handler, so the second removal before adding keeps a single subscription once
            // control returns here.
            PresentOperations.CollectionChanged -= PresentOperations_CollectionChanged;
            if (SelectedOperation == null && PresentOperations.Count > 0) SelectedOperation = PresentOperations[0];
            PresentOperations.CollectionChanged -= PresentOperations_CollectionChanged;
            PresentOperations.CollectionChanged += PresentOperations_CollectionChanged;
        }


        #endregion
    }
}
