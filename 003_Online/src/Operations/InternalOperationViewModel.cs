/*
 * Keeps an internal operation in step with a HistoryOperationViewModel: the identifier's
 * OperationModified event copies each new operation into MyOperation, and changing IsRequired asks
 * the main view model's operation manager to add or remove it from the current operations.
 * wasPreviouslyNull is set only by the constructor, so the first non-null operation received is
 * renamed "3rd Phase" unless Deserialize finds a saved name first. Deserialize writes through
 * HistoryIdentifier, so the identifier must be assigned before it is called; otherwise the
 * exception is caught and logged.
 */
using GeneralItems.Classes;
using GeneralItems.EventArguments;
using Online.ApplicationWide;
using System;

namespace Online.Operations
{
    [Serializable]
    public class InternalOperationViewModel : BindableBase
    {
        /// <summary>
        /// NonSerialized, so an instance rebuilt by the binary formatter (which skips the
        /// constructor) starts with false and never renames its operation.
        /// </summary>
        [NonSerialized] bool wasPreviouslyNull = false;

        public InternalOperationViewModel()
        {
            wasPreviouslyNull = true;
        }

        [NonSerialized]
        HistoryOperationViewModel _HistoryIdentifier;
        public HistoryOperationViewModel HistoryIdentifier
        {
            set
            {
                if (_HistoryIdentifier == value) return;

                // Unhooks the old identifier before replacing it so its later events no longer
                // change this object.
                if (HistoryIdentifier != null)
                    HistoryIdentifier.OperationModified -= HistoryIdentifier_OperationModified;

                _HistoryIdentifier = value;

                if (HistoryIdentifier != null)
                    HistoryIdentifier.OperationModified += HistoryIdentifier_OperationModified;

                OnPropertyChanged("HistoryIdentifier");
            }
            get { return _HistoryIdentifier; }
        }

        Operation _MyOperation;
        public Operation MyOperation
        {
            get { return _MyOperation; }
            set
            {
                if (_MyOperation == value) return;

                _MyOperation = value;
                OnPropertyChanged("MyOperation");
            }
        }

        bool _IsRequired;
        public bool IsRequired
        {
            set
            {
                if (_IsRequired == value) return;

                _IsRequired = value;
                
                // Adding passes the identifier, while removal passes the operation and is skipped
                // when there is none; neither call is awaited, so the setter returns at once.
                if (_IsRequired)
                    AppResources.MyMainViewModel.MyOperationManager.AddInternalOperationAsync(HistoryIdentifier);
                else
                {
                    if (MyOperation != null) 
                        AppResources.MyMainViewModel.MyOperationManager.RemoveOperationFromCurrentAsync(MyOperation);
                }

                OnPropertyChanged("IsRequired");
            }
            get { return _IsRequired; }
        }

        void HistoryIdentifier_OperationModified(object sender, SingleObjectEventArgs e)
        {
            // A non-Operation value makes the cast throw, because nothing here catches it.
            if (e.Value == null) MyOperation = null;
            else
            {
                MyOperation = (Operation)e.Value;
                // Renames only the first operation received, then clears the flag.
                if (wasPreviouslyNull)
                {
                    MyOperation.MyName = "3rd Phase";
                    wasPreviouslyNull = false;
                }
            }

            // Goes through the IsRequired setter, but MyOperation is already null, so no removal
            // request is sent.
            if (MyOperation == null) IsRequired = false;
        }

        public void Deserialize(InternalOperationViewModel source)
        {
            try
            {
                if (source != null)
                {
                    HistoryIdentifier.SerializedForm = source.MyOperation;

                    // A non-empty saved name clears the flag so the restored operation keeps its
                    // name.
                    if (HistoryIdentifier.SerializedForm != null)
                        if (HistoryIdentifier.SerializedForm.MyName != string.Empty && HistoryIdentifier.SerializedForm.MyName != null)
                            wasPreviouslyNull = false;

                    // Restored last, after the operation has been handed to the identifier; an
                    // unchanged value makes the setter return without side effects.
                    IsRequired = source.IsRequired;
                }
            }
            catch (Exception ex)
            {
                GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
    }
}
