/*
 * Manages user-defined math operations: it validates and solves new expressions, moves operations
 * between a history list and an applied list, gives each applied operation a theme color and
 * registers it as a channel, and copies saved state back in. The command-driven and public async
 * adds and removes follow one chain: a Task.Run worker raises the shared MyQueuedChangesCounter,
 * takes LockChanges and calls DisableBoth, does the collection work synchronously on the
 * dispatcher thread, then calls EnableBoth. Command availability follows the SelectedOperation of
 * the two collections through PropertyChanged handlers. A small mapping class at the end tracks
 * whether a named input is among the available identifiers.
 */
using Online.ApplicationWide;
using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.FlagsAndLocks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Themes.Managers;

namespace Online.Operations
{
    /// <summary>
    /// Serializable so its state can be saved; the command fields and the AppResources reference
    /// are excluded, and DeSerialize copies a loaded instance's collections into a live one.
    /// </summary>
    [Serializable]
    public class OperationsManager : BindableBase
    {
        #region Fields
        /// <summary>
        /// This instance is handed to each new Operation and to AppliedOperationItems.AddOperation;
        /// static members such as MyDispatcher and MyMainViewModel are reached through the
        /// AppResources type instead.
        /// </summary>
        [NonSerialized]
        private AppResources myAppResources;

        /// <summary>
        /// Backing stores for the history list, the applied list and the new-operation form; they
        /// are assigned through the properties so event subscriptions stay correct.
        /// </summary>
        private AllHistoryOperationsViewModel _HistoryItems;
        private AllAppliedOperations _AppliedOperationItems;
        private NewOperationViewModel _NewOperation;
        #endregion

        #region Properties
        public AllHistoryOperationsViewModel HistoryItems
        {
            get { return _HistoryItems; }
            set
            {
                if (_HistoryItems != value)
                {
                    // Unsubscribes from the old collection before the swap and subscribes to the
                    // new one, so only the current collection can refresh AddOperationFromHistory
                    // and a replaced one stops raising it.
                    if (_HistoryItems != null) HistoryItems.PropertyChanged -= HistoryItems_PropertyChanged;
                    _HistoryItems = value;
                    if (_HistoryItems != null) HistoryItems.PropertyChanged += HistoryItems_PropertyChanged;
                    OnPropertyChanged("HistoryItems");
                }
            }
        }

        public AllAppliedOperations AppliedOperationItems
        {
            get { return _AppliedOperationItems; }
            set
            {
                if (_AppliedOperationItems != value)
                {
                    // Same hand-off as HistoryItems: the handler follows only the current applied
                    // list and refreshes RemoveFromCurrentOperation.
                    if (_AppliedOperationItems != null) AppliedOperationItems.PropertyChanged -= AppliedOperationItems_PropertyChanged;
                    _AppliedOperationItems = value;
                    if (_AppliedOperationItems != null) AppliedOperationItems.PropertyChanged += AppliedOperationItems_PropertyChanged;
                    OnPropertyChanged("AppliedOperationItems");
                }
            }
        }

        /// <summary>
        /// Holds the name and expression being typed; it is read, not observed, when
        /// AddNewOperation runs, so no event subscription is needed.
        /// </summary>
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

        #region Relay Commands

        #region A) Add new operation
        /// <summary>
        /// Command fields are NonSerialized and only the constructor creates them, so they exist
        /// only on instances built through the constructor.
        /// </summary>
        [NonSerialized]
        private DelegateCommandManual<object> _AddNewOperation;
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
        /// Always enabled; the name and expression checks run later on the worker thread and report
        /// problems in a modal message instead of disabling the button.
        /// </summary>
        private bool AddNewOperation_CanExecute(object obj)
        {
            return true;
        }

        //2nd level
        private void AddNewOperationAsync()
        {
            // Runs off the UI thread; MyQueuedChangesCounter is raised under LockWorkerCounter
            // first and lowered in finally, so it returns to its earlier value whether the work
            // succeeds, throws or returns early.
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    // Both checks run every time, but only one message is shown: a name error
                    // wins, so with a bad name and a bad expression the user sees just "Invalid
                    // Name!" and meets the expression error on the next try.
                    string nameError = NewOperation.ValidateName(); string expressionError = NewOperation.ValidateExpression();

                    // Both must be empty strings to proceed; the message lines below then find
                    // nothing to report.
                    if (nameError == string.Empty && expressionError == string.Empty)
                    {
                        AddNewOperationRunOnAsync();
                    }
                    if (nameError != string.Empty) UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Invalid Name!", nameError, MessageBoxButton.OK));
                    else if (expressionError != string.Empty) UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Invalid Expression!", expressionError, MessageBoxButton.OK));
                    // Returning inside try still runs the finally block, so the counter is
                    // decremented on this path too.
                    return;
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    // Exceptions are written to the error log with this class and method name;
                    // TaskCanceledException is ignored without logging.
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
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



        //3rd Level
        private void AddNewOperationRunOnAsync()
        {
            // LockChanges serializes every add and remove coming from the workers, and because
            // Dispatcher.Invoke blocks until the UI work finishes, the lock is held across the
            // whole change.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                // Disables the UI for the duration; the catch below logs and swallows exceptions
                // so control reaches EnableBoth after a success, a failed solve or an error.
                AppResources.DisableBoth("AddNewOperationRunOnAsync");
                try
                {
                    AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Verifying operation";
                    string theOriginalExpression = NewOperation.MyExpression;
                    List<string> inputNames = new List<string>();
                    // Names are collected in the order of MyInputs and passed to the solver as the
                    // identifiers an expression may reference.
                    for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++) inputNames.Add(AppResources.MyMainViewModel.MyInputs[i].MyProperName);


                    var resolvedOperations = new List<Operator>();
                    // Solve takes these by ref: the expression starts as typed and may be
                    // rewritten, and the operator list, the empty dependency array and the message
                    // are filled in by the solver.
                    string resolvedEquation = theOriginalExpression;
                    bool[] dependecies = new bool[0];
                    string outputMessage = null;

                    // On success the resolved pieces go to the UI thread; on failure outputMessage
                    // carries the solver's explanation into the modal message.
                    if (EquationSolver.EquationSolver.Solve(ref resolvedEquation, ref resolvedOperations, AppConstants.MyPermittedFuncs, AppConstants.MyPermittedSymbols, inputNames, ref dependecies, ref outputMessage))
                    {
                        // Invoke is synchronous, so AddNewOperationRunOnUI has finished before
                        // EnableBoth runs; the inner catch keeps a UI-side exception from escaping
                        // into the worker.
                        AppResources.MyDispatcher.Invoke(() =>
                        {
                            try
                            {
                                AddNewOperationRunOnUI(resolvedEquation, resolvedOperations, dependecies);
                            }
                            catch (Exception e)
                            {
                                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                            }

                        });
                    }
                    else
                    {
                        UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Invalid Expression!", outputMessage, MessageBoxButton.OK));
                    }
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                }
                AppResources.EnableBoth("AddNewOperationRunOnAsync");
            }
        }

        // 4th Level
        private void AddNewOperationRunOnUI(string expression, List<Operator> operations, bool[] dependencies)
        {
            // Wraps the solved expression in a history item and builds the applied Operation from
            // it, named after the text currently in NewOperation.
            HistoryOperationViewModel newOperation = new HistoryOperationViewModel(expression, operations, dependencies);
            Operation operation = new Operation(newOperation, NewOperation.MyName, myAppResources);
            SolidColorBrush receivedBrush = null; System.Drawing.Color receivedColor = default(System.Drawing.Color);
            int colorIndex = 0;
            // The return value of GetFreeColor becomes ColorIndex, which
            // RemoveOperationFromCurrentRunOnUI later hands back through FreeIndex; the brush and
            // the System.Drawing color are stored alongside it.
            int index = ThemeManager.Instance.GetFreeColor(out receivedBrush, out receivedColor, out colorIndex);
            operation.ColorIndex = index;
            operation.AssignedBrush = receivedBrush;
            operation.MyColorForWF = receivedColor;
            AddOperationEverywhere(operation);
        }
        #endregion

        #region B) Add operation from history
        //First level  
        [NonSerialized]
        private DelegateCommandManual<object> _AddOperationFromHistory;
        /// <summary>
        /// Command that moves the selected history entry into the applied list.
        /// </summary>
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

        private bool AddOperationFromHistory_CanExecute(object obj)
        {
            // Enabled only when a history entry is selected and its CanBeUsed flag is true;
            // HistoryItems_PropertyChanged re-evaluates this whenever the selection changes.
            return HistoryItems.SelectedOperation != null && HistoryItems.SelectedOperation.CanBeUsed;
        }

        //2nd level
        private void AddOperationFromHistoryAsync()
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    // The selection is read again on the worker because it can change or be
                    // cleared between the click and the task starting; a null selection simply
                    // ends the task.
                    if (HistoryItems.SelectedOperation != null) AddOperationFromHistoryRunOnAsync(HistoryItems.SelectedOperation);
                    return;
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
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

        //3rd Level
        private void AddOperationFromHistoryRunOnAsync(HistoryOperationViewModel operation)
        {
            // Same locking and disable/enable pattern as the new-operation path; no solving is
            // needed here, so the work goes straight to the dispatcher.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("AddOperationFromHistoryRunOnAsync");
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
                            ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                        }

                    });
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                }

                AppResources.EnableBoth("AddOperationFromHistoryRunOnAsync");
            }
        }




        // 4th Level
        private void AddOperationFromHistoryRunOnUI(HistoryOperationViewModel operation)
        {
            // AddOperation reports whether it added anything; when it returns false nothing else
            // happens and the entry stays in history.
            if (AppliedOperationItems.AddOperation(operation, string.Empty, myAppResources))
            {
                // The new Operation is taken from the end of PresentOperations, which relies on
                // AddOperation appending it there.
                Operation receivedOperation = AppliedOperationItems.PresentOperations[AppliedOperationItems.PresentOperations.Count - 1];
                SolidColorBrush receivedBrush = null; System.Drawing.Color receivedColor = default(System.Drawing.Color);
                int colorIndex = 0;
                int index = ThemeManager.Instance.GetFreeColor(out receivedBrush, out receivedColor, out colorIndex);
                receivedOperation.ColorIndex = index;
                receivedOperation.AssignedBrush = receivedBrush;
                receivedOperation.MyColorForWF = receivedColor;
                // Unlike AddOperationEverywhere, this path adds the channel without calling
                // BulkValidateAll, then removes the entry from history so it sits in only one
                // list.
                AppResources.MyMainViewModel.MyChannelManager.AddChannel(receivedOperation);
                HistoryItems.RemoveOperationFromCollection(operation);
            }
        }
        #endregion

        #region E) Add operation coming from inside the software
        //First level  
        public void AddInternalOperationAsync(HistoryOperationViewModel historyItem)
        {
            // Entry for callers outside the commands: there is no CanExecute check, and the worker
            // keeps the same counter pattern as the command paths.
            Task.Run(() =>
            {
                // The lambda works on the item passed at call time, captured in this local.
                var asyncHistoryItem = historyItem;
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    AddInternalOperationRunOnAsync(asyncHistoryItem);
                    return;
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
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

        //3rd Level
        private void AddInternalOperationRunOnAsync(HistoryOperationViewModel operation)
        {
            // Same lock, disable and synchronous dispatcher pattern as the other add and remove
            // paths.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("AddInternalOperationRunOnAsync");
                try
                {
                    AppResources.MyDispatcher.Invoke(() =>
                    {
                        try
                        {
                            AddInternalOperationRunOnUI(operation);
                        }
                        catch (Exception e)
                        {
                            ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                        }

                    });
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                }
                AppResources.EnableBoth("AddInternalOperationRunOnAsync");
            }
        }




        // 4th Level
        private void AddInternalOperationRunOnUI(HistoryOperationViewModel operation)
        {
            if (AppliedOperationItems.AddOperation(operation, string.Empty, myAppResources))
            {
                // Same last-element lookup as the history path, relying on AddOperation appending.
                Operation receivedOperation = AppliedOperationItems.PresentOperations[AppliedOperationItems.PresentOperations.Count - 1];
                // A color is taken and a channel added only when at least one channel is already
                // connected; with none connected the Operation is listed but gets no color or
                // channel here.
                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count > 0)
                {
                    SolidColorBrush receivedBrush = null; System.Drawing.Color receivedColor = default(System.Drawing.Color);
                    int colorIndex = 0;
                    int index = ThemeManager.Instance.GetFreeColor(out receivedBrush, out receivedColor, out colorIndex);
                    receivedOperation.ColorIndex = index;
                    receivedOperation.AssignedBrush = receivedBrush;
                    receivedOperation.MyColorForWF = receivedColor;
                    AppResources.MyMainViewModel.MyChannelManager.AddChannel(receivedOperation);
                }
                // Runs only when AddOperation succeeded, after any channel step, passing the
                // history item the Operation that now represents it.
                operation.OnOperationModified(receivedOperation);
            }
        }
        #endregion

        #region C) Remove operation from current
        [NonSerialized]
        private DelegateCommandManual<object> _RemoveFromCurrentOperation;
        /// <summary>
        /// Command that removes the applied operation currently selected.
        /// </summary>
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

        private bool RemoveFromCurrentOperation_CanExecute(object obj)
        {
            // Enabled while the applied list has a selection;
            // AppliedOperationItems_PropertyChanged refreshes it when the selection changes.
            return AppliedOperationItems.SelectedOperation != null;
        }


        //First level
        public void RemoveOperationFromCurrentAsync()
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    // The selection is read again on the worker, since it may have changed after
                    // the click.
                    if (AppliedOperationItems.SelectedOperation != null) RemoveOperationFromCurrentRunOnAsync(AppliedOperationItems.SelectedOperation);

                    return;
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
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

        //2nd Level
        private void RemoveOperationFromCurrentRunOnAsync(Operation operation)
        {
            // Same lock and disable/enable pattern; the removal itself runs synchronously on the
            // dispatcher.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("RemoveOperationFromCurrentRunOnAsync");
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
                            ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                        }

                    });
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
                }
                AppResources.EnableBoth("RemoveOperationFromCurrentRunOnAsync");
            }
        }



        //3rd Level
        public void RemoveOperationFromCurrentRunOnUI(Operation operation)
        {
            // Ignores operations not in PresentOperations, so removing the same Operation twice,
            // for example from two queued tasks, does nothing the second time.
            if (AppliedOperationItems.PresentOperations.Contains(operation))
            {
                //first disconnect it and then remove it
                AppResources.MyMainViewModel.MyChannelManager.RemoveChannel(operation);
                // The color index goes back to the ThemeManager pool so a later GetFreeColor can
                // hand it out, and -1 is written so the Operation no longer carries the freed
                // index.
                ThemeManager.Instance.FreeIndex(operation.ColorIndex);
                operation.ColorIndex = -1;
                // RemoveOperationFromCollection gives back the history item behind the Operation;
                // entries flagged IsInternal are dropped, while others return to history where
                // AddOperationFromHistory can apply them again.
                HistoryOperationViewModel old = AppliedOperationItems.RemoveOperationFromCollection(operation);
                if (!old.IsInternal)
                    HistoryItems.AddtoHistory(old);
            }
        }
        #endregion

        #region D) Remove specific operation
        public void RemoveOperationFromCurrentAsync(Operation operation)
        {
            // Removes a given Operation instead of the selection; a null argument does nothing
            // beyond raising and lowering the counter.
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    if (operation != null) RemoveOperationFromCurrentRunOnAsync(operation);

                    return;
                }
                catch (TaskCanceledException) { }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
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

        #region Constructor
        public OperationsManager(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // Runs first so the permitted function and symbol lists exist before any expression is
            // solved; the collections below are assigned through their properties so their
            // PropertyChanged handlers get attached.
            InitializeOperationPrerequisites();

            HistoryItems = new AllHistoryOperationsViewModel();
            AppliedOperationItems = new AllAppliedOperations(myAppResources);
            NewOperation = new NewOperationViewModel();
            // Each command pairs an execute handler that starts a worker task with a CanExecute
            // check.
            AddNewOperation = new DelegateCommandManual<object>(AddNewOperation_Execute, AddNewOperation_CanExecute);
            RemoveFromCurrentOperation = new DelegateCommandManual<object>(RemoveFromCurrentOperation_Execute, RemoveFromCurrentOperation_CanExecute);
            AddOperationFromHistory = new DelegateCommandManual<object>(AddOperationFromHistory_Execute, AddOperationFromHistory_CanExecute);
        }
        #endregion

        #region Events Handling
        private void HistoryItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedOperation changes trigger a re-check; DelegateCommandManual is
            // refreshed by hand through OnCanExecuteChanged.
            if (e.PropertyName == "SelectedOperation")
            {
                AddOperationFromHistory.OnCanExecuteChanged();
            }
        }

        private void AppliedOperationItems_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedOperation")
            {
                RemoveFromCurrentOperation.OnCanExecuteChanged();
            }
        }
        #endregion

        #region I/O Operations
        public void DeSerialize(OperationsManager source)
        {
            try
            {
                // Copies state into the existing collections rather than replacing them, so the
                // subscriptions and commands built in the constructor stay in place; a null source
                // changes nothing, and an exception is logged and skips the copies after it.
                if (source == null) return;

                AppliedOperationItems.Deserialize(source.AppliedOperationItems);
                HistoryItems.DeSerialize(source.HistoryItems);
                NewOperation.DeSerialize(source.NewOperation);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region Important Methods
        //Important here to add the channel first and then register it int the channel
        public void AddOperationEverywhere(Operation operation)
        {
            //validate the operation
            operation.BulkValidateAll();
            //New channel was created
            AppResources.MyMainViewModel.MyChannelManager.AddChannel(operation);
            //Add this operation to all operation Present operations
            if (!AppliedOperationItems.PresentOperations.Contains(operation)) AppliedOperationItems.PresentOperations.Add(operation);
        }
        #endregion



        /// <summary>
        /// Walks PresentOperations from the end because each removal shifts later items down: with
        /// three items, removing index 2 and then 1 leaves index 0 untouched, while a forward walk
        /// would skip the item after each removal. It calls the UI-level remove directly, without
        /// LockChanges or the dispatcher.
        /// </summary>
        public void RemoveUnComputables()
        {
            for (int i = AppliedOperationItems.PresentOperations.Count - 1; i >= 0; i--)
            {
                if (!AppliedOperationItems.PresentOperations[i].HistoryIdentifier.CanBeUsed) RemoveOperationFromCurrentRunOnUI(AppliedOperationItems.PresentOperations[i]);
            }
        }

        public void InitializeOperationPrerequisites()
        {
            // Each call builds fresh lists, so calling this again replaces the entries instead of
            // duplicating them; the lists live on AppConstants and are passed to
            // EquationSolver.Solve.
            try
            {
                //allowed operations by expression verifier
                AppConstants.MyPermittedFuncs = new List<string>();
                AppConstants.MyPermittedSymbols = new List<string>();

                // Ten function names an expression may use.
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

                // Seven symbols: the five arithmetic operators plus both parentheses.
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

                // Rethrows unchanged, so a failure reaches the constructor's caller.
                throw;
            }
        }
    }

    /// <summary>
    /// Serializable mapping from an input name to the identifier it should be bound to, with a
    /// connection flag that is recomputed rather than saved.
    /// </summary>
    [Serializable]
    public class HistoryOperationInputMapping : BindableBase
    {
        #region Fields
        private string _InputName;
        private SharedOnlineAndViewer.Helpers.InputIdentifier _DesignatedInputIdentifier;
        /// <summary>
        /// NonSerialized, so after loading it holds false until ObserveConnectivity sets it.
        /// </summary>
        [NonSerialized]
        private bool _IsConnected;

        #endregion

        #region Properties
        public string InputName
        {
            get
            {
                return _InputName;
            }
            set
            {
                // Setters notify only on a real change, so assigning the same value raises no
                // PropertyChanged.
                if (_InputName != value)
                {
                    _InputName = value;
                    OnPropertyChanged("InputName");
                }
            }
        }
        public SharedOnlineAndViewer.Helpers.InputIdentifier DesignatedInputIdentifier
        {
            get
            {
                return _DesignatedInputIdentifier;
            }
            set
            {
                if (_DesignatedInputIdentifier != value)
                {
                    _DesignatedInputIdentifier = value;
                    OnPropertyChanged("DesignatedInputIdentifier");
                }
            }
        }
        public bool IsConnected
        {
            get
            {
                return _IsConnected;
            }
            set
            {
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    OnPropertyChanged("IsConnected");
                }
            }
        }
        #endregion

        #region Serialization
        public bool DeSerialize(HistoryOperationInputMapping source)
        {
            try
            {
                // Copies the name and identifier but not IsConnected; returns false for a null
                // source or any exception, true otherwise.
                if (source == null) return false;

                InputName = source.InputName;
                DesignatedInputIdentifier = source.DesignatedInputIdentifier;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion



        /// <summary>
        /// Linear search with ==: for available [A, B] and designated B it sets IsConnected true at
        /// the second entry and returns true; an empty list sets it false and returns false, so the
        /// flag and the return value agree.
        /// </summary>
        public bool ObserveConnectivity(List<SharedOnlineAndViewer.Helpers.InputIdentifier> availableIdentifiers)
        {
            for (int i = 0; i < availableIdentifiers.Count; i++)
            {
                if (availableIdentifiers[i] == DesignatedInputIdentifier)
                {
                    IsConnected = true;
                    return true;
                }
            }
            IsConnected = false;
            return false;
        }
    }
}
