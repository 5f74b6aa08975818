/*
 * Manages user-defined math operations on inputs through three view models: the history of earlier
 * operations, the operations currently applied, and the operation being composed. Commands for
 * adding from a typed expression, re-adding from history and removing each start a thread-pool
 * task that increments a shared queued-changes counter, takes LockChanges, then the spatial and
 * spectral display locks, and runs the collection changes on the UI dispatcher. Adding assigns a
 * free theme colour and registers a channel; removing frees the colour, drops the channel and
 * returns the history item to history or to its third-phase slot. Both paths raise flags asking
 * for new spatial and spectral views.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.FlagsAndLocks;
using norleZo.ApplicationWide;
using norleZo.Inputs;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reflection;
using Themes.Managers;
namespace norleZo.Operations
{
    /// <summary>
    /// The application resources and the three commands are marked NonSerialized, so a deserialized
    /// instance lacks them; DeSerialize copies the saved state from such an instance into a live
    /// manager that already has them.
    /// </summary>
    [Serializable]
    public class OperationsManager : BindableBase
    {
        //use this variable for all norleZo based objects operations
        [NonSerialized]
        private AppResources myAppResources;
        #region Fields
        private AllHistoryOperationsViewModel _HistoryItems;
        private AllAppliedOperations _AppliedOperationItems;
        private NewOperationViewModel _NewOperation;
        [NonSerialized]
        private DelegateCommandManual<object> _AddNewOperation;
        [NonSerialized]
        private DelegateCommandManual<object> _AddOperationFromHistory;
        [NonSerialized]
        private DelegateCommandManual<object> _RemoveFromCurrentOperation;
        #endregion
        #region Properties
        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old instance to the new one,
        /// so only the current history list can refresh AddOperationFromHistory's enabled state.
        /// </summary>
        public AllHistoryOperationsViewModel HistoryItems
        {
            get { return _HistoryItems; }
            set
            {
                if (_HistoryItems != value)
                {
                    if (_HistoryItems != null)
                        HistoryItems.PropertyChanged -= HistoryItems_PropertyChanged;
                    _HistoryItems = value;
                    if (_HistoryItems != null)
                        HistoryItems.PropertyChanged += HistoryItems_PropertyChanged;
                    OnPropertyChanged("HistoryItems");
                }
            }
        }
        /// <summary>
        /// Same subscription swap as HistoryItems, here driving the enabled state of
        /// RemoveFromCurrentOperation.
        /// </summary>
        public AllAppliedOperations AppliedOperationItems
        {
            get { return _AppliedOperationItems; }
            set
            {
                if (_AppliedOperationItems != value)
                {
                    if (_AppliedOperationItems != null)
                        AppliedOperationItems.PropertyChanged -= AppliedOperationItems_PropertyChanged;
                    _AppliedOperationItems = value;
                    if (_AppliedOperationItems != null)
                        AppliedOperationItems.PropertyChanged += AppliedOperationItems_PropertyChanged;
                    OnPropertyChanged("AppliedOperationItems");
                }
            }
        }
        public NewOperationViewModel NewOperation
        {
            get { return _NewOperation; }
            set
            {
                if (_NewOperation != value)
                {
                    _NewOperation = value;
                    OnPropertyChanged("NewOperation");
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// The permitted function and symbol lists are filled before the view models are built,
        /// because the expression solver reads them from AppConstants when an operation is added.
        /// The commands are assigned last, after the handlers that call them have been subscribed.
        /// </summary>
        public OperationsManager(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            //load operation predicates
            InitializeOperationPrerequisites();

            HistoryItems = new AllHistoryOperationsViewModel();
            AppliedOperationItems = new AllAppliedOperations(myAppResources);
            NewOperation = new NewOperationViewModel();
            AddNewOperation = new DelegateCommandManual<object>(AddNewOperation_Execute,
                AddNewOperation_CanExecute);
            RemoveFromCurrentOperation = new DelegateCommandManual<object>(RemoveFromCurrentOperation_Execute,
                RemoveFromCurrentOperation_CanExecute);
            AddOperationFromHistory = new DelegateCommandManual<object>(AddOperationFromHistory_Execute,
                AddOperationFromHistory_CanExecute);


        }
        /// <summary>
        /// A change of selection in the history list only refreshes the command's enabled state;
        /// AddOperationFromHistory_CanExecute decides the new value.
        /// </summary>
        void HistoryItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOperation")
            {
                AddOperationFromHistory.OnCanExecuteChanged();
            }
        }
        void AppliedOperationItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOperation")
            {
                RemoveFromCurrentOperation.OnCanExecuteChanged();
            }
        }
        /// <summary>
        /// Restores the applied list first, then history, then the draft operation. A null source
        /// is ignored, and an exception is logged and skips the steps that follow it.
        /// </summary>
        public void DeSerialize(OperationsManager source)
        {
            try
            {
                if (source == null) return;
                AppliedOperationItems.Deserialize(source.AppliedOperationItems);
                HistoryItems.DeSerialize(source.HistoryItems);
                NewOperation.DeSerialize(source.NewOperation);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// Validates and registers a channel on every call, but appends to PresentOperations only
        /// when the operation is not already in it, so repeat calls add no second list entry.
        /// </summary>
        public void AddOperationEverywhere(Operation operation)
        {
            operation.BulkValidateAll();
            AppResources.MyMainViewModel.MyChannelManager.AddChannel(operation);
            if (!AppliedOperationItems.PresentOperations.Contains(operation))
                AppliedOperationItems.PresentOperations.Add(operation);
        }
        /// <summary>
        /// Walks from the end so that removing an item does not shift the items still to be
        /// visited. It calls the UI-level removal directly, without the locks or dispatcher hop
        /// that the command path uses.
        /// </summary>
        public void RemoveUnComputables()
        {
            for (int i = AppliedOperationItems.PresentOperations.Count - 1; i >= 0; i--)
            {
                if (!AppliedOperationItems.PresentOperations[i].HistoryIdentifier.CanBeUsed)
                    RemoveOperationFromCurrentRunOnUI(AppliedOperationItems.PresentOperations[i]);
            }
        }
        /// <summary>
        /// Asks every applied operation, in list order, to evaluate its spatial data.
        /// </summary>
        public void CollectSpatialData()
        {
            for (int i = 0; i < AppliedOperationItems.PresentOperations.Count; i++)
            {
                AppliedOperationItems.PresentOperations[i].EvaluateSpatial();
            }
        }
        /// <summary>
        /// Spectral counterpart of CollectSpatialData, with the same list order.
        /// </summary>
        public void CollectSpectrumData()
        {
            for (int i = 0; i < AppliedOperationItems.PresentOperations.Count; i++)
            {
                AppliedOperationItems.PresentOperations[i].EvaluateSpectral();
            }
        }
        /// <summary>
        /// Builds fresh lists on every call, so repeated construction replaces the shared static
        /// lists instead of adding duplicates to them.
        /// </summary>
        public void InitializeOperationPrerequisites()
        {
            try
            {
                AppConstants.MyPermittedFuncs = new List<string>();
                AppConstants.MyPermittedSymbols = new List<string>();
                AppConstants.MyPermittedFuncs.Add("SIN");
                AppConstants.MyPermittedFuncs.Add("ABS");
                AppConstants.MyPermittedFuncs.Add("COS");
                AppConstants.MyPermittedFuncs.Add("INVERT");
                AppConstants.MyPermittedFuncs.Add("TAN");
                AppConstants.MyPermittedFuncs.Add("LOG10");
                AppConstants.MyPermittedFuncs.Add("LOGE");
                AppConstants.MyPermittedFuncs.Add("CUBE");
                AppConstants.MyPermittedFuncs.Add("SQR");
                AppConstants.MyPermittedFuncs.Add("SQRT");
                // Operators and parentheses the expression solver accepts besides function names
                // and input names.
                AppConstants.MyPermittedSymbols.Add("+");
                AppConstants.MyPermittedSymbols.Add("-");
                AppConstants.MyPermittedSymbols.Add("/");
                AppConstants.MyPermittedSymbols.Add("*");
                AppConstants.MyPermittedSymbols.Add("^");
                AppConstants.MyPermittedSymbols.Add(")");
                AppConstants.MyPermittedSymbols.Add("(");
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Removes the first item until none remain; the loop only ends because each removal takes
        /// the operation out of PresentOperations.
        /// </summary>
        public void Disconnect()
        {
            while (AppliedOperationItems.PresentOperations.Count > 0)
            {
                RemoveOperationFromCurrentRunOnUI(AppliedOperationItems.PresentOperations[0]);
            }

            // Third-phase entries are cleared after the operations, since removing an internal
            // operation first resets its matching third-phase entry.
            ThirdPhases.Clear();
        }

        #region new member stuffs (not yet implemented in serialized logging)

        #region ThirdPhases
        /// <summary>
        /// Initialised at declaration, so the collection exists before the constructor body runs.
        /// </summary>
        private ObservableCollection<InternalOperationViewModel> _ThirdPhases =
                    new ObservableCollection<InternalOperationViewModel>(); 
        public ObservableCollection<InternalOperationViewModel> ThirdPhases
        {
            get { return _ThirdPhases; }
            // Raises the notification on every set, even when the same collection is assigned
            // again.
            set
            {
                _ThirdPhases = value;
                OnPropertyChanged("ThirdPhases");
            }
        }
        /// <summary>
        /// Groups the input manager's EIS inputs by serial number and creates one internal
        /// third-phase operation for each serial that has exactly two inputs. For example, serials
        /// A, A, B give a single entry for A; B (one input) and any serial with three inputs get
        /// none. New entries are appended to those already present.
        /// </summary>
        public void ConnectThirdPhases()
        {
            Dictionary<string, List<Input>> inputsIdGroups =
                new Dictionary<string, List<Input>>();

            for (int i = 0; i < AppResources.MyMainViewModel.MyInputManager.MyInputs.Count; i++)
            {
                var element = AppResources.MyMainViewModel.MyInputManager.MyInputs[i];
                if (element.Info.DeviceTypeIndex == (int)DeviceTypes.EIS)
                {
                    if (inputsIdGroups.ContainsKey(element.MyIdentifier.MySNo))
                    {
                        inputsIdGroups[element.MyIdentifier.MySNo].Add(element);
                    }
                    else
                    {
                        // The first input with a given serial creates its list, and later inputs
                        // with that serial join it.
                        inputsIdGroups.Add(element.MyIdentifier.MySNo, new List<Input>());
                        inputsIdGroups[element.MyIdentifier.MySNo].Add(element);
                    }
                }
            }

            // DeserializeThirdPhases matches entries by position, so restoring saved state relies
            // on these groups being produced in the same order.
            foreach (var element in inputsIdGroups)
            {
                if (element.Value.Count == 2)
                {
                    ThirdPhases.Add(new InternalOperationViewModel());
                    // The last element is the view model created just above.
                    ThirdPhases[ThirdPhases.Count - 1].MakeHistoryIdentifierThirdPhase(element.Value);
                }
            }
        }
        /// <summary>
        /// Copies saved third-phase state only when the saved and current lists have the same
        /// length, pairing entries by index; otherwise nothing is restored.
        /// </summary>
        public void DeserializeThirdPhases(OperationsManager source)
        {
            try
            {
                if (source == null) return;
                if (source.ThirdPhases == null) return;
                if (source.ThirdPhases.Count != ThirdPhases.Count) return;

                for (int i = 0; i < ThirdPhases.Count; i++)
                    ThirdPhases[i].Deserialize(source.ThirdPhases[i]);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region AddNewOperation
        public DelegateCommandManual<object> AddNewOperation
        {
            get { return _AddNewOperation; }
            set
            {
                _AddNewOperation = value;
            }
        }
        private void AddNewOperation_Execute(object obj)
        {
            AddNewOperationAsync();
        }
        /// <summary>
        /// Always enabled; name and expression are checked inside the background task, and any
        /// problem is reported there.
        /// </summary>
        private bool AddNewOperation_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Fire-and-forget: the task is not awaited. The counter increment and the decrement in
        /// finally run under LockWorkerCounter, so they always balance, even when validation or the
        /// add throws.
        /// </summary>
        private void AddNewOperationAsync()
        {
            var task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    string nameValidation = NewOperation.ValidateName();
                    string expressionValidation = NewOperation.ValidateExpression();
                    // Both checks run before either message is shown; the operation is added only
                    // when both return empty strings.
                    if (nameValidation == String.Empty && expressionValidation == String.Empty)
                    {
                        AddNewOperationRunOnAsync();
                    }
                    // Only one message is shown, and the name error takes precedence: with a bad
                    // name and a bad expression the user sees only "Invalid Name!".
                    if (nameValidation != String.Empty)
                        UIResponseBasic.DisplayModalMessage(
                            new WPFMessageBoxViewModel("Invalid Name!", nameValidation, MessageBoxButton.OK));
                    else if (expressionValidation != String.Empty)
                        UIResponseBasic.DisplayModalMessage(
                            new WPFMessageBoxViewModel("Invalid Expression!", expressionValidation, MessageBoxButton.OK));
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        /// <summary>
        /// Locks are taken in the order changes, spatial display, spectral display, the same order
        /// used by every other add and remove path here. Dispatcher.Invoke waits for the UI thread
        /// while these locks are held, so code running on the UI thread must not wait on them.
        /// </summary>
        private void AddNewOperationRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        try
                        {
                            AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Verifying operation";

                            //get the expression & function string names
                            //split the FUNCTIONS(VARIABLE/constant) 
                            //and generate separate operations
                            string expressionRaw = NewOperation.MyExpression;
                            // The proper names of all current inputs are handed to the solver as
                            // the only variable names an expression may use.
                            List<string> inputNames = new List<string>();
                            for (int i = 0;
                                i < AppResources.MyMainViewModel.MyInputManager.MyInputs.Count;
                                i++)
                                inputNames.Add(AppResources.MyMainViewModel.MyInputManager.MyInputs[i].MyProperName);
                            List<Operator> resolvedOperations = new List<Operator>();
                            string resolvedEquation = expressionRaw;
                            // This empty array, the operator list, the equation and msg are passed
                            // by ref, so Solve can replace them with the resolved results or an
                            // error text.
                            bool[] dependecies = new bool[] { };
                            string msg = null;
                            if (EquationSolver.EquationSolver.Solve(ref resolvedEquation, ref resolvedOperations,
                                                            AppConstants.MyPermittedFuncs,
                                                            AppConstants.MyPermittedSymbols, inputNames,
                                                            ref dependecies, ref msg))
                            {
                                // The collections and channels bound to the UI are changed only on
                                // the dispatcher thread; this background thread waits until that
                                // work finishes.
                                AppResources.MyDispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        AddNewOperationRunOnUI(
                                            resolvedEquation, resolvedOperations, dependecies);
                                    }
                                    catch (Exception e)
                                    {

                                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                                    }
                                });
                            }
                            else
                            {
                                // On failure msg holds the solver's error text shown to the user.
                                UIResponseBasic.DisplayModalMessage(
                                    new WPFMessageBoxViewModel("Invalid Expression!",
                                        msg, MessageBoxButton.OK));
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the history record from the solved expression, wraps it in a new Operation named
        /// after the draft, gives it a free theme colour and adds it to channels and the applied
        /// list.
        /// </summary>
        private void AddNewOperationRunOnUI(string expression, List<Operator> operations,
            bool[] dependencies)
        {
            HistoryOperationViewModel historyItem = new HistoryOperationViewModel(
                expression, operations, dependencies);
            Operation operation = new Operation(historyItem, NewOperation.MyName, myAppResources);

            //assign a color and add the operation everywhere
            System.Windows.Media.SolidColorBrush brush = null;
            System.Drawing.Color wfColor = default(System.Drawing.Color);
            int _freeindex = 0;
            // The returned index is stored on the operation so that removal can hand exactly this
            // colour back to the theme manager.
            int myIndex = ThemeManager.Instance.GetFreeColor(out brush, out wfColor, out _freeindex);
            operation.ColorIndex = myIndex;
            operation.AssignedBrush = brush;
            operation.MyColorForWF = wfColor;
            AddOperationEverywhere(operation);

            // Both views must be rebuilt because the set of displayed operations changed.
            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
            AppFlagsAndLocks.IsNewSpectralViewRequired = true;
        }
        #endregion

        #region AddOperationFromHistory
        public DelegateCommandManual<object> AddOperationFromHistory
        {
            get { return _AddOperationFromHistory; }
            set
            {
                _AddOperationFromHistory = value;
            }
        }
        private void AddOperationFromHistory_Execute(object obj)
        {
            AddOperationFromHistoryAsync();
        }
        /// <summary>
        /// Enabled only when a history entry is selected and that entry reports it can be used;
        /// re-evaluated each time the history list reports a new SelectedOperation.
        /// </summary>
        private bool AddOperationFromHistory_CanExecute(object obj)
        {
            return (HistoryItems.SelectedOperation != null &&
                HistoryItems.SelectedOperation.CanBeUsed);
        }

        /// <summary>
        /// Uses the same balanced counter pattern as AddNewOperationAsync.
        /// </summary>
        private void AddOperationFromHistoryAsync()
        {
            var task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    // The selection is checked again because it may have changed between the
                    // command firing and this task running.
                    if (HistoryItems.SelectedOperation != null)
                        AddOperationFromHistoryRunOnAsync(HistoryItems.SelectedOperation);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        /// <summary>
        /// LockChanges is taken twice; a thread that already holds a lock can enter it again, so
        /// the lock order matches the other paths.
        /// </summary>
        private void AddOperationFromHistoryRunOnAsync(HistoryOperationViewModel operation)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockChanges)
                {
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        lock (BasicFlagsAndLocks.LockSpectralDisplay)
                        {
                            try
                            {
                                AppResources.MyDispatcher.Invoke(() =>
                                {
                                    try
                                    {
                                        AddOperationFromHistoryRunOnUI(operation);
                                    }
                                    catch (Exception e)
                                    {
                                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                                    }
                                });
                            }
                            catch (Exception e)
                            {
                                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// When AddOperation succeeds, the new Operation is read from the end of PresentOperations,
        /// so this relies on AddOperation appending it there.
        /// </summary>
        private void AddOperationFromHistoryRunOnUI(HistoryOperationViewModel operation)
        {
            if (AppliedOperationItems.AddOperation(
                operation, String.Empty, myAppResources))
            {
                var operationNew = AppliedOperationItems.PresentOperations[
                    AppliedOperationItems.PresentOperations.Count - 1];

                //assign a color and add the operation everywhere
                System.Windows.Media.SolidColorBrush brush = null;
                System.Drawing.Color wfColor = default(System.Drawing.Color);
                int _freeindex = 0;
                int myIndex = ThemeManager.Instance.GetFreeColor(out brush, out wfColor, out _freeindex);
                operationNew.ColorIndex = myIndex;
                operationNew.AssignedBrush = brush;
                operationNew.MyColorForWF = wfColor;

                // After the colour is set the operation gets a channel, and the history entry
                // leaves the history list because it is now applied.
                AppResources.MyMainViewModel.MyChannelManager.AddChannel(operationNew);

                HistoryItems.RemoveOperationFromCollection(operation);

                AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                AppFlagsAndLocks.IsNewSpectralViewRequired = true;
            }
        }

        /// <summary>
        /// Public entry point for internal operations, such as third-phase ones, with the same
        /// background task and counter handling as the command paths.
        /// </summary>
        public void AddInternalOperationAsync(HistoryOperationViewModel historyItem)
        {
            var task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    AddInternalOperationRunOnAsync(historyItem);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        /// <summary>
        /// Unlike the other background paths, the try here also covers taking the locks and the
        /// dispatcher call, so failures there are logged as well.
        /// </summary>
        private void AddInternalOperationRunOnAsync(HistoryOperationViewModel operation)
        {
            try
            {
                lock (BasicFlagsAndLocks.LockChanges)
                {
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        lock (BasicFlagsAndLocks.LockSpectralDisplay)
                        {
                            AppResources.MyDispatcher.Invoke(() =>
                            {
                                try
                                {
                                    AddInternalOperationRunOnUI(operation);
                                }
                                catch (Exception e)
                                {
                                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// A colour and a channel are given only when at least one channel is connected; otherwise
        /// the operation stays in the applied list without them. Either way the history item is
        /// told about the new Operation through OnOperationModified.
        /// </summary>
        private void AddInternalOperationRunOnUI(HistoryOperationViewModel operation)
        {
            if (AppliedOperationItems.AddOperation(
                operation, String.Empty, myAppResources))
            {
                var operationNew = AppliedOperationItems.PresentOperations[
                    AppliedOperationItems.PresentOperations.Count - 1];

                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count > 0)
                {
                    System.Windows.Media.SolidColorBrush brush = null;
                    System.Drawing.Color wfColor = default(System.Drawing.Color);
                    int _freeIndex = 0;
                    int myIndex = ThemeManager.Instance.GetFreeColor(out brush, out wfColor, out _freeIndex);
                    operationNew.ColorIndex = myIndex;
                    operationNew.AssignedBrush = brush;
                    operationNew.MyColorForWF = wfColor;
                    
                    AppResources.MyMainViewModel.MyChannelManager.AddChannel(operationNew);
                }
                operation.OnOperationModified(operationNew);


                AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                AppFlagsAndLocks.IsNewSpectralViewRequired = true;
            }
        }
        #endregion


        #region RemoveFromCurrentOperation
        public DelegateCommandManual<object> RemoveFromCurrentOperation
        {
            get { return _RemoveFromCurrentOperation; }
            set
            {
                _RemoveFromCurrentOperation = value;
            }
        }
        private void RemoveFromCurrentOperation_Execute(object obj)
        {
            RemoveOperationFromCurrentAsync();
        }
        /// <summary>
        /// Enabled while the applied list has a selection; re-evaluated each time that list reports
        /// a new SelectedOperation.
        /// </summary>
        private bool RemoveFromCurrentOperation_CanExecute(object obj)
        {
            return ( AppliedOperationItems.SelectedOperation != null );
        }

        /// <summary>
        /// Removes whatever is selected when the task runs; the overload below removes a given
        /// operation instead.
        /// </summary>
        public void RemoveOperationFromCurrentAsync()
        {
            var task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    if (AppliedOperationItems.SelectedOperation != null)
                        RemoveOperationFromCurrentRunOnAsync(AppliedOperationItems.SelectedOperation);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        /// <summary>
        /// Lock order and dispatcher hop match the add paths.
        /// </summary>
        private void RemoveOperationFromCurrentRunOnAsync(Operation operation)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        try
                        {
                            AppResources.MyDispatcher.Invoke(() =>
                            {
                                try
                                {
                                    RemoveOperationFromCurrentRunOnUI(operation);
                                }
                                catch (Exception e)
                                {
                                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                                }
                            });
                        }
                        catch (Exception e)
                        {
                            ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Drops the channel, returns the colour index to the theme manager and sets ColorIndex to
        /// -1 so the operation no longer claims a colour. It then removes the operation from the
        /// applied list and handles the returned history item.
        /// </summary>
        private void RemoveOperationFromCurrentRunOnUI(Operation operation)
        {
            AppResources.MyMainViewModel.MyChannelManager.RemoveChannel(operation);
            ThemeManager.Instance.FreeIndex(operation.ColorIndex);
            operation.ColorIndex = -1;
            var freedHistoryItem = AppliedOperationItems.RemoveOperationFromCollection(operation);
            
            // An internal item goes back to its third-phase entry, matched by reference, rather
            // than to history. The entry's operation is cleared and it is marked not required, and
            // the search stops at the first match.
            if (freedHistoryItem.IsInternal)
            {
                for (int i = 0; i < ThirdPhases.Count; i++)
                {
                    if (ThirdPhases[i].HistoryIdentifier == freedHistoryItem)
                    {
                        ThirdPhases[i].MyOperation = null;
                        ThirdPhases[i].IsRequired = false;
                        break;
                    }
                }
            }
            else
                HistoryItems.AddtoHistory(freedHistoryItem);


            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
            AppFlagsAndLocks.IsNewSpectralViewRequired = true;
        }


        /// <summary>
        /// Same as the parameterless overload, but removes the given operation and ignores null.
        /// </summary>
        public void RemoveOperationFromCurrentAsync(Operation operation)
        {
            var task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    if (operation != null)
                        RemoveOperationFromCurrentRunOnAsync(operation);
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        #endregion
        #endregion
        #endregion
    }
}
