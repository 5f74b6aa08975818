/*
 * Keeps the list of applied operations, plus a selected one that falls back to the first entry
 * whenever nothing is selected. ComputeAvailability finds operations whose history record can no
 * longer be used with the given inputs. AuthorizeRemove takes those out through
 * RemoveOperationFromCollection, which stores a serialized copy of each operation in its history
 * record before disposing it. AddOperation and Deserialize go the other way, rebuilding live
 * operations from history records. The collection's change handler and the selection setter both
 * run EditSelection, so adding to an empty list selects its first item.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.IO;

using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;
using System.Reflection;

namespace norleZo.Operations
{
    [Serializable]
    public class AllAppliedOperations : BindableBase
    {
        /// <summary>
        /// Not serialized, so a deserialized instance has no resources until the constructor
        /// supplies them; Deserialize passes this field to every operation it rebuilds.
        /// </summary>
        [NonSerialized]
        private AppResources myAppResources;
        public AllAppliedOperations(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // Detaching before attaching means running this step twice still leaves a single
            // subscription.
            this.PresentOperations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PresentOperations_CollectionChanged);
            this.PresentOperations.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PresentOperations_CollectionChanged);
        }
        private ObservableCollection<Operation> _PresentOperations = new ObservableCollection<Operation>();
        public ObservableCollection<Operation> PresentOperations
        {
            get { return _PresentOperations; }
            set
            {
                if (_PresentOperations != value)
                {
                    _PresentOperations = value;
                    OnPropertyChanged("PresentOperations");
                }
            }
        }

        [NonSerialized]
        private Operation _SelectedOperation;
        public Operation SelectedOperation
        {
            get { return _SelectedOperation; }
            set
            {
                if (_SelectedOperation != value)
                {
                    _SelectedOperation = value;
                    // EditSelection runs before the change is announced, so assigning null while
                    // operations remain selects the first one at once.
                    EditSelection();
                    OnPropertyChanged("SelectedOperation");
                }
            }
        }

        public List<int> ComputeAvailability(List<InputIdentifier> availableIdentifiers)
        {
            List<int> notAvailableOperationsIndices = new List<int>();
            // Walks backwards so the indices come out in descending order; AuthorizeRemove removes
            // in list order, and taking the highest index first keeps the lower indices pointing
            // at the same operations. Example: five operations with 1 and 3 unusable give [3, 1].
            for (int i = this.PresentOperations.Count - 1; i >= 0; i--)
            {
                bool opIsAvailable = this.PresentOperations[i].HistoryIdentifier.ComputeUsability(availableIdentifiers);
                if (!opIsAvailable)
                    notAvailableOperationsIndices.Add(i);

            }

            return notAvailableOperationsIndices;
        }

        

        public HistoryOperationViewModel RemoveOperationFromCollection(Operation operation)
        {
            PresentOperations.Remove(operation);
            // The removal above already ran EditSelection while the removed operation was still
            // selected, so the selection is reset here; the setter then picks the first remaining
            // operation, or stays null when the list is empty.
            if (SelectedOperation == operation)
                SelectedOperation = null;
            HistoryOperationViewModel outputOperation = operation.HistoryIdentifier;
            try
            {
                // A round trip through a memory stream gives the history record its own copy of
                // the operation, made before Dispose runs on the original. Assigning
                // SerializedForm raises OperationModified with a null value.
                IFormatter binaryFormatter = new BinaryFormatter();
                Stream tempStream = new MemoryStream();

                using (tempStream)
                {
                    binaryFormatter.Serialize(tempStream, operation);

                    tempStream.Seek(0, SeekOrigin.Begin);
                    outputOperation.SerializedForm = (Operation)binaryFormatter.Deserialize(tempStream);
                }
                
            }
            catch (Exception ex)
            {
                // A failed copy is only logged; the history record is still returned, without a
                // new SerializedForm.
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            try
            {
                operation.Dispose();
            }
            catch (Exception ex)
            { 
                // Dispose failures are logged as well, so once the operation is out of the
                // collection the caller gets its history record back.
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }

            return outputOperation;
        }

        public List<HistoryOperationViewModel> AuthorizeRemove(List<int> notAvailableOperationIndices)
        {
            List<HistoryOperationViewModel> removedHistoryOperations = new List<HistoryOperationViewModel>();
            // Each index is read against the collection as it stands after earlier removals, which
            // is why the descending order from ComputeAvailability matters; an index that throws
            // is skipped silently and the rest still run.
            for (int i = 0; i < notAvailableOperationIndices.Count; i++)
            {
                try
                {
                    var removedOperationModel = RemoveOperationFromCollection(PresentOperations[notAvailableOperationIndices[i]]);
                    if (removedOperationModel != null)
                        removedHistoryOperations.Add(removedOperationModel);
                }
                catch { }
            }
            return removedHistoryOperations;
        }

        public bool AddOperation(HistoryOperationViewModel operation, string name, AppResources myAppResources)
        {
            try
            {
                // The operation is built from the history record, and then its state is restored
                // from the stored copy in SerializedForm. If validation throws, the new operation
                // has already been added, but false is returned.
                Operation newOperation = new Operation(operation, string.Empty, myAppResources);
                newOperation.DeSerialize(operation.SerializedForm);
                PresentOperations.Add(newOperation);
                newOperation.BulkValidateAll();
                return true;
            }
            catch { }
            return false;
        }

        public void Deserialize(AllAppliedOperations source)
        {
            // Null or empty sources add nothing; entries are appended to whatever this collection
            // already holds.
            if (source == null)
                return;

            if (source.PresentOperations == null || source.PresentOperations.Count == 0)
                return;

            for (int index = 0; index < source.PresentOperations.Count; index++)
            {
                if (source.PresentOperations[index] == null)
                    continue;
                if (source.PresentOperations[index].HistoryIdentifier == null)
                    continue;
                // Entries that are null, lack a history record or are marked internal are skipped.
                if (source.PresentOperations[index].HistoryIdentifier.IsInternal)
                    continue;
                try
                {
                    HistoryOperationViewModel hov = new HistoryOperationViewModel();
                    // A fresh history record is filled from the source's record and must pass its
                    // validity check; only then is a live operation created and its state copied
                    // from the source operation. A failure for one entry is logged, and the loop
                    // moves on.
                    if (hov.DeSerialize(source.PresentOperations[index].HistoryIdentifier))
                    {
                        this.PresentOperations.Add(new Operation(hov, string.Empty, myAppResources));
                        this.PresentOperations[this.PresentOperations.Count - 1].DeSerialize(source.PresentOperations[index]);
                    }
                }
                catch (Exception ex)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }

        private void PresentOperations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            EditSelection();
        }

        private void EditSelection()
        {
            // The handler is detached while the selection changes, then detached again and
            // reattached, so the nested call made by the selection setter still leaves exactly one
            // subscription.
            this.PresentOperations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PresentOperations_CollectionChanged);
            if (SelectedOperation == null && PresentOperations.Count > 0)
                SelectedOperation = PresentOperations[0];
            this.PresentOperations.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PresentOperations_CollectionChanged);
            this.PresentOperations.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(PresentOperations_CollectionChanged);
        }

    }
}
