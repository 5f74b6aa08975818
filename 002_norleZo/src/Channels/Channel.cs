/*
 * Base channel of the viewer, shared by inputs and operations. EvaluateSpatial couples the read
 * samples into a view, takes its extremes and runs the measurements, then sets a flag that
 * DisplaySpatial consumes once on the UI thread. EvaluateSpectral and DisplaySpectrum use the same
 * hand-off. Settings changes take one of two paths. In lock mode they apply at once; otherwise
 * they go through ChangeAsync, which takes LockChanges before any display lock and then raises the
 * redraw flags in AppFlagsAndLocks. Only the fields without NonSerialized are saved: name, colour
 * string, trigger tolerance, scopes, couplings and measurement manager. DeSerialize copies these
 * from a loaded instance.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using GeneralItems.Classes;
using GeneralItems.Enums;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Interfaces;
using GeneralItems.Methods;

using Grouping;
using Grouping.Interfaces;

using Measurements.EventArguments;
using Measurements.Interfaces;
using Measurements.Managers;

using norleZo.ApplicationWide;
using norleZo.Inputs;
using norleZo.Operations;
using norleZo.ScopeSettings;

using SharedOnlineAndViewer.DeviceWide;
using SharedOnlineAndViewer.Helpers;

using Zooming.Helpers;
using Zooming.Interfaces;

namespace norleZo.Channels
{
    /// <summary>
    /// What the viewer draws: a recorded input or an operation on inputs. Holds the data buffers,
    /// the oscilloscope and spectrum settings, the measurements and the group of a channel.
    /// Changes made on the UI run in the background under the change lock and the display lock
    /// they affect, then ask the display threads for a new view.
    /// </summary>
    [Serializable]
    public class Channel : BindableBase, IDisposable, IDualChannelMeasurementSource, IMeasurementContainer, IDisposeNotifier, IGroupMember, IZoomingMember
    {
        /// <summary>
        /// While set, name, colour and coupling changes apply at once instead of in the background.
        /// </summary>
        [NonSerialized]
        protected bool inLockMode = true;

        [NonSerialized]
        protected AppResources myAppResources;

        /// <summary>
        /// Guards the check-and-set of a name, both in UpdateNameAsync and in the background
        /// UpdateNameRunOnAsync.
        /// </summary>
        [NonSerialized]
        private object lockName = new object();
        [NonSerialized]
        private string tempName = string.Empty;

        [NonSerialized]
        public DevInfo MyInfo;

        /// <summary>
        /// The recorded channel this one reads, or for an operation the combination of its inputs.
        /// </summary>
        [NonSerialized]
        public SourceInfo Info;

        /// <summary>
        /// The colour Initialize gives every new channel before a saved colour is restored.
        /// </summary>
        [NonSerialized]
        private static System.Windows.Media.Color defaultColor = System.Windows.Media.Brushes.SteelBlue.Color;

        /// <summary>
        /// The read samples of the current view. Derived kinds fill it, and an empty array means
        /// EvaluateSpatial has nothing to do.
        /// </summary>
        [NonSerialized]
        public double[] SpatialDataY = new double[0];
        [NonSerialized]
        public double[] SpectrumData = new double[0];
        /// <summary>
        /// Static, so every channel sees the same array. Operations take their sample spacing from
        /// it, while inputs use their variant's own X data.
        /// </summary>
        [NonSerialized]
        public static double[] SpatialDataX = new double[0];

        /// <summary>
        /// Set by EvaluateSpatial, then handed to the scope by AdjustForZoomRegionSpatial.
        /// </summary>
        [NonSerialized]
        protected double MinSpatialDisplayedValue = 0;
        [NonSerialized]
        protected double MaxSpatialDisplayedValue = 0;

        /// <summary>
        /// Raised by EvaluateSpatial and cleared by DisplaySpatial, so each evaluated view is drawn
        /// at most once.
        /// </summary>
        [NonSerialized]
        private bool isNewSpatialAvailable = false;
        [NonSerialized]
        private bool isNewSpectrumAvailable = false;

        /// <summary>
        /// In DC coupling, and at the start of every operation pass, this is the same array as
        /// SpatialDataY. AC and GND write into a separate array made by NewCoupledBuffer.
        /// </summary>
        [NonSerialized]
        private double[] mySpatialYCoupledData;

        /// <summary>
        /// Holds the spectrum scope even while MySpectralScope is null. Dispose, the colour updates
        /// and UpdateMinandMax still reach the scope through it.
        /// </summary>
        [NonSerialized]
        private SpectrumScope _storedForOperationSpectrum;
        /// <summary>
        /// Copies of the scope's IsEnabled, taken inside the change paths; the display passes read
        /// these copies rather than the scope.
        /// </summary>
        [NonSerialized]
        private bool _IsSelectedSpatialBuffered;
        [NonSerialized]
        private bool _IsSelectedSpectralBuffered = false;

        /// <summary>
        /// Shared with the main view model rather than owned by the channel, so several channels
        /// add to and remove from the same list.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<IMeasurement> allMeasurements;
        /// <summary>
        /// Serialized, so the measurement choices are saved with the channel.
        /// </summary>
        private MeasurementManager _MyMeasurementManager;

        [NonSerialized]
        private short _MyChannelIndex;
        [NonSerialized]
        private int _ColorIndex = -1;
        [NonSerialized]
        private string _MyProperName;
        private string _MyName;

        /// <summary>
        /// These texts go into registerInfo, which is handed to RegisterName by reference when a
        /// name is set.
        /// </summary>
        private static readonly string UseOfIdentifierError = " is name of an identifier, try another name";
        private static readonly string UseOfIllegalSymbolError = "Illegal character used ";
        private static readonly string UseOfRedundantNameError = "Name is Unavailable";

        /// <summary>
        /// The colour as "#AARRGGBB", kept with the channel's saved settings.
        /// </summary>
        private string SerializableColor;
        /// <summary>
        /// The System.Drawing form of MyColor, used by the plot traces. ValidateColorNonUI keeps it
        /// in step.
        /// </summary>
        [NonSerialized]
        private System.Drawing.Color _MyColorForWF;
        [NonSerialized]
        private System.Windows.Media.Color _MyColor;
        [NonSerialized]
        private System.Windows.Media.Color _TempColor;
        [NonSerialized]
        private System.Windows.Media.SolidColorBrush _AssignedBrush;
        [NonSerialized]
        private System.Windows.Media.SolidColorBrush _BeforePrintBrush;
        /// <summary>
        /// Stays 1 unless Initialize or DeSerialize supplies a positive value.
        /// </summary>
        private double _MyTriggerTolerance = 1;

        /// <summary>
        /// Raised only for inputs, after a name has been registered.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> NameChanged;

        /// <summary>
        /// Raised for operations, and only when their spatial scope is switched on or off.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> SpatialRequirementForOperationChanged;

        /// <summary>
        /// Sets up a new channel: index, default name, scopes, measurements, couplings and colour.
        /// MyInfo must be set before, since the scopes take their limits from it. Any failure is
        /// logged, which can leave the channel partly built.
        /// </summary>
        protected void Initialize()
        {
            try
            {
                // Dispose gives the index back through ChannelIndexFinder.Leave.
                MyChannelIndex = ChannelIndexFinder.GetNewIndex(this);

                // A restored name skips the default. A default that is already taken falls through
                // to the numbering in UpdateNameRunInBack. For example, with CH 1 and CH 2
                // registered, a new input becomes "CH 3".
                if (string.IsNullOrWhiteSpace(_MyName))
                {
                    if (this is Input)
                        MyName = "CH 1";
                    else
                        MyName = "OP 1";
                }

                MySpatialScope = new SpatialScope(this);

                MySpectralScope = new SpectrumScope(this);

                // Kept even when MySpectralScope is dropped below, so an operation that becomes
                // single-input gets it back.
                _storedForOperationSpectrum = MySpectralScope;

                // The handlers are attached to the scope objects themselves. They therefore stay
                // attached while MySpectralScope is null and after it is restored.
                MySpatialScope.OnOffChanged += new EventHandler<EventArgs>(MySpatialScope_OnOffChanged);

                MySpectralScope.OnOffChanged += new EventHandler<EventArgs>(MySpectralScope_OnOffChanged);

                // Only inputs and single-input operations show a spectrum.
                if (!(this is Input) && !(this as Operation).IsSingleInputVariant)
                    MySpectralScope = null;

                // The setter ignores values of zero or below, so the default of 1 stays in that
                // case.
                MyTriggerTolerance = MyInfo.TriggerTolerance;

                MySpatialScope.IsEnabled = true;
                if (MySpectralScope != null)
                    MySpectralScope.IsEnabled = true;

                InitializeMeasurements();

                // Three items are added in a fixed order. The selected index can therefore be
                // passed straight to the group in MyCouplings_SelectionUpdated.
                MyCouplings = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
                MyCouplings.SelectionUpdated += new EventHandler<EventArgs>(MyCouplings_SelectionUpdated);
                // One entry per coupling type 0..2, so the index equals the coupling type value.
                for (int i = 0; i < 3; i++)
                    MyCouplings.AddItem(new Coupling() { MyCouplingType = (CouplingType)i });

                // The backing field starts as the all-zero colour, so this assignment differs from
                // it and runs the setter. In lock mode the setter updates the traces and
                // SerializableColor at once.
                MyColor = defaultColor;

                // Needs the main view model's shared spatial scope to exist before any channel is
                // initialised.
                spatialCursorResults = new ChannelCurorResults(AppResources.MyMainViewModel.MySharedSpatialScope.UpdateRequirementForCursors, MySpatialScope.MyChannel);
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// For operations: the spectrum scope is restored when the operation becomes single-input
        /// and dropped otherwise.
        /// </summary>
        protected void ReAssignSpectralScope()
        {
            // Only operations reach this point; for an input the cast gives null.
            if ((this as Operation).IsSingleInputVariant)
            {
                if (MySpectralScope == null)
                {
                    MySpectralScope = _storedForOperationSpectrum;
                    if (_storedForOperationSpectrum != null)
                    {
                        // The background validation runs here. The UI part is posted at
                        // ContextIdle, so it runs after the UI's pending work.
                        MySpectralScope.BulkValidateRunInBack();

                        AppResources.MyDispatcher.BeginInvoke(new Action(ValidateSpectrumScope), DispatcherPriority.ContextIdle);
                    }
                }
            }
            else
            {
                if (MySpectralScope != null)
                {
                    // The stored scope is kept, so a later switch back to single-input restores
                    // the same settings.
                    MySpectralScope = null;
                }
            }
        }

        private void ValidateSpectrumScope()
        {
            // The scope checks itself against the channel's used limits.
            MySpectralScope.BulkValidateRunOnUI(MyUsedMinLimit, MyUsedMaxLimit);
        }

        #region Measurements
        public MeasurementManager MyMeasurementManager
        {
            get
            {
                return _MyMeasurementManager;
            }
            set
            {
                _MyMeasurementManager = value;
                OnPropertyChanged("MyMeasurementManager");
            }
        }

        private void InitializeMeasurements()
        {
            // Container points back at this channel, which the manager presumably uses as its data
            // source.
            MyMeasurementManager = new MeasurementManager();
            MyMeasurementManager.Container = this;

            // Everything but the distortion and noise ratios, which the detailed analysis gives.
            MyMeasurementManager.AllApplicable();
            MyMeasurementManager.MyTHD.IsApplicable = false;
            MyMeasurementManager.MyTHDN.IsApplicable = false;
            MyMeasurementManager.MySNR.IsApplicable = false;
            MyMeasurementManager.MySINAD.IsApplicable = false;

            // A change to what a measurement needs is passed on to the group, so the other members
            // follow.
            MyMeasurementManager.MeasurementResynchRequest += new EventHandler<MeasurementRequirementChangedEventArgs>(MyMeasurementManager_MeasurementResynchRequest);

            // The application-wide list the measurement views show; changed on the UI thread only.
            allMeasurements = AppResources.MyMainViewModel.MyMeasurements;

            // Operations have no units of their own, so only inputs pass theirs.
            if (this is Input)
                MyMeasurementManager.SetYUnits((this as Input).MyUnits);
        }

        void MyMeasurementManager_MeasurementResynchRequest(object sender, MeasurementRequirementChangedEventArgs e)
        {
            // A channel outside any group has nobody to pass the request to.
            if (_MyChannelGroup == null)
                return;

            _MyChannelGroup.UpdateMeasurement(e.IsRequired, e.MyType);
        }

        /// <summary>
        /// Despite the name, RunOnUI waits for the UI thread, so the caller continues only once the
        /// list is updated.
        /// </summary>
        public void RemoveMeasurementsRunInBack()
        {
            RunOnUI(() => ShowMeasurementsRunOnUI(false));
        }

        public void AddMeasurementsRunInBack()
        {
            RunOnUI(() => ShowMeasurementsRunOnUI(true));
        }

        /// <summary>
        /// Adding checks Contains first, so showing twice adds nothing. Removing an item that is
        /// absent changes nothing either.
        /// </summary>
        private void ShowMeasurementsRunOnUI(bool isShown)
        {
            try
            {
                for (int i = 0; i < MyMeasurementManager.AllApplicableMeasurements.Count; i++)
                {
                    IMeasurement measurement = MyMeasurementManager.AllApplicableMeasurements[i];
                    if (isShown && !allMeasurements.Contains(measurement))
                        allMeasurements.Add(measurement);
                    else if (!isShown)
                        allMeasurements.Remove(measurement);
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        private static void RunOnUI(Action action)
        {
            // Dispatcher.FromThread gives null for a pool thread, so from a worker the comparison
            // fails and Invoke is used.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(action);
            else
                action();
        }
        #endregion Measurements

        /// <summary>
        /// One-based; it is also the index of the channel's Y axis in the shared scopes.
        /// </summary>
        public short MyChannelIndex
        {
            get
            {
                return _MyChannelIndex;
            }
            set
            {
                _MyChannelIndex = value;
            }
        }

        /// <summary>
        /// Restores the saved settings of a channel. Lock mode is forced on meanwhile, so the
        /// setters apply at once, and is restored afterwards.
        /// </summary>
        public virtual void DeSerialize(Channel source)
        {
            // Saved here so the caller's mode comes back after the restore, even when a step
            // throws into the catch.
            bool theLockMode = inLockMode;
            inLockMode = true;

            try
            {
                if (source != null)
                {
                    try
                    {
                        // The string is the "#AARRGGBB" form written by ValidateColorNonUI; for
                        // example, "#FF102030" parses back to A 255, R 16, G 32, B 48. A string
                        // that cannot be parsed leaves the current colour.
                        if (source.SerializableColor != null)
                            MyColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(source.SerializableColor);
                    }
                    catch (Exception)
                    {
                    }

                    // A blank stored name keeps the current one.
                    if (!string.IsNullOrEmpty(source.MyName))
                        MyName = source.MyName;

                    // A saved tolerance of zero or below leaves the current value.
                    MyTriggerTolerance = source.MyTriggerTolerance;

                    MyCouplings.DeSerialize(source.MyCouplings);

                    MySpatialScope.DeSerialize(source.MySpatialScope);

                    // Spectral settings are restored only when this channel shows a spectrum.
                    if (MySpectralScope != null)
                        MySpectralScope.DeSerialize(source.MySpectralScope);

                    MyMeasurementManager.DeSerialize(source.MyMeasurementManager);
                }
                else
                {
                    // Without a saved source, each part receives null, the same call that a
                    // missing saved part gets.
                    MyCouplings.DeSerialize(null);

                    MySpatialScope.DeSerialize(null);

                    if (MySpectralScope != null)
                        MySpectralScope.DeSerialize(null);

                    MyMeasurementManager.DeSerialize(null);
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }

            inLockMode = theLockMode;
        }

        /// <summary>
        /// Leaves the group first, so the group no longer holds a channel whose scopes are torn
        /// down; then frees the index and, through Disposing, the name.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                MyChannelGroup = null;

                // The spectrum is disposed through the stored field, which also reaches operations
                // whose MySpectralScope is null.
                MySpatialScope.Dispose();

                if (_storedForOperationSpectrum != null)
                    _storedForOperationSpectrum.Dispose();

                // Unlike ShowMeasurementsRunOnUI, this edits the shared list on the calling
                // thread.
                for (int i = 0; i < MyMeasurementManager.MyMeasurements.Count; i++)
                {
                    if (allMeasurements.Contains(MyMeasurementManager.MyMeasurements[i]))
                        allMeasurements.Remove(MyMeasurementManager.MyMeasurements[i]);
                }

                MyMeasurementManager.Dispose();

                // Freed after the scopes and measurements are gone, so the index can be given to a
                // new channel.
                ChannelIndexFinder.Leave(this);

                OnDisposing();
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        #region Bulk
        public virtual void BulkValidateAll()
        {
            // Both halves run on the calling thread. UpdateMinandMax is the exception: off the UI
            // thread it posts itself and returns.
            BulkValidateRunInBack();
            BulkValidateRunOnUI();
        }

        /// <summary>
        /// Buffers are sized for the current selections before the scopes validate.
        /// </summary>
        public virtual void BulkValidateRunInBack()
        {
            UpdateMinandMax();

            ValidateScopeSelectionsRunInBack();

            // Copies the requested coupling to the one EvaluateSpatial reads. Unlike the queued
            // coupling change, it keeps the AC history.
            ValidateCouplingRunInBack();
            ValidateColorNonUI();

            MySpatialScope.BulkValidateRunInBack();
            if (MySpectralScope != null)
                MySpectralScope.BulkValidateRunInBack();
        }

        public virtual void BulkValidateRunOnUI()
        {
            ValidateColorRunUI();

            if (MySpectralScope != null)
                MySpectralScope.BulkValidateRunOnUI(MyUsedMinLimit, MyUsedMaxLimit);

            // Runs again after the spectrum scope has validated, so the scopes take the limits as
            // they now stand.
            UpdateMinandMax();
        }

        /// <summary>
        /// The buffered flags are cleared first, so no display pass uses the buffers while they
        /// are emptied.
        /// </summary>
        public virtual void BulkReleaseRunInBack()
        {
            IsSelectedSpatialBuffered = false;
            if (MySpectralScope != null)
                IsSelectedSpectralBuffered = false;

            ReleaseSpatialResources();
            if (MySpectralScope != null)
                ReleaseSpectrumResources();
        }

        /// <summary>
        /// An empty hook for derived kinds.
        /// </summary>
        public virtual void BulkReleaseRunOnUI()
        {
        }
        #endregion Bulk

        #region Scope selection
        /// <summary>
        /// A scope turned on or off changes the buffers while the spatial display waits.
        /// </summary>
        private void UpdateIsSelectedSpatialBufferedRunOnAsync()
        {
            // Every queued change takes LockChanges before any display lock. The spatial display
            // pass cannot run while the buffers are resized.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    UpdateIsSelectedSpatialBufferedRunInBack();
                }
            }
        }

        private void UpdateIsSelectedSpatialBufferedRunInBack()
        {
            // The flag is set first because the derived reallocation reads it when sizing the
            // buffers.
            IsSelectedSpatialBuffered = MySpatialScope.IsEnabled;
            ReAllocateDataSpaceForSpatialData();
            MySpatialScope.ValidateChannelVisibilityInBack();

            // For inputs, the trigger manager re-reads its sources. Operations raise
            // SpatialRequirementForOperationChanged instead.
            if (this is Input)
                AppResources.MyMainViewModel.MyTriggerManager.RefreshSources();
            else
                OnSpatialRequirementForOperationChanged();

            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
        }

        private void UpdateIsSelectedSpectralRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpectralDisplay)
                {
                    UpdateIsSelectedSpectralRunInBack();
                }
            }
        }

        private void UpdateIsSelectedSpectralRunInBack()
        {
            // Both redraw flags are raised, so the next spectral pass reads fresh data into the
            // resized buffers.
            IsSelectedSpectralBuffered = MySpectralScope.IsEnabled;
            ReAllocateDataSpaceForSpectralData();
            MySpectralScope.ValidateChannelVisibilityInBack();

            AppFlagsAndLocks.IsPreviousSpectrumInvalid = true;
            AppFlagsAndLocks.IsNewSpectralViewRequired = true;
        }

        /// <summary>
        /// Takes no locks of its own; it runs inside BulkValidateRunInBack.
        /// </summary>
        private void ValidateScopeSelectionsRunInBack()
        {
            IsSelectedSpatialBuffered = MySpatialScope.IsEnabled;
            if (MySpectralScope != null)
                IsSelectedSpectralBuffered = MySpectralScope.IsEnabled;

            ReAllocateDataSpaceForSpatialData();
            if (MySpectralScope != null)
                ReAllocateDataSpaceForSpectralData();
        }

        /// <summary>
        /// Runs the change on a pool thread; the queued counter is lowered in finally, so it stays
        /// balanced when the change throws.
        /// </summary>
        private void ChangeAsync(Action change)
        {
            // The counter is what the main window's closing waits on to reach zero. It rises only
            // once the task has started.
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }

                try
                {
                    change();
                }
                catch (TaskCanceledException)
                { }
                catch (Exception exc)
                {
                    ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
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

        public bool IsSelectedSpatialBuffered
        {
            get
            {
                return _IsSelectedSpatialBuffered;
            }
            set
            {
                _IsSelectedSpatialBuffered = value;
            }
        }

        protected void OnSpatialRequirementForOperationChanged()
        {
            EventHandler<EventArgs> ev = SpatialRequirementForOperationChanged;
            if (ev != null)
                ev(this, null);
        }
        #endregion Scope selection

        #region Name
        /// <summary>
        /// The name upper-cased without blanks; operations know their inputs by it.
        /// </summary>
        public string MyProperName
        {
            get
            {
                return _MyProperName;
            }
            private set
            {
                _MyProperName = value;
            }
        }

        public string MyName
        {
            get
            {
                return _MyName;
            }
            // The change is raised here even on the asynchronous path. UpdateNameRunInBack raises
            // it again at its end, so bindings read the name that was finally kept.
            set
            {
                // Only inputs and operations have names checked and registered.
                if (this is Input || this is Operation)
                    UpdateNameAsync(value);
                else
                    _MyName = value;

                OnPropertyChanged("MyName");
            }
        }

        private void UpdateNameAsync(string name)
        {
            // The first comparison skips an unchanged name without locking. The second, under
            // lockName, catches a name set by another thread in between.
            if (_MyName != name)
            {
                lock (lockName)
                {
                    if (_MyName != name)
                    {
                        tempName = name;

                        // In lock mode (building and restoring) the name is final at once.
                        if (inLockMode)
                            UpdateNameRunInBack(name);
                        else
                            Task.Run(() => UpdateNameRunOnAsync(name));
                    }
                }
            }
        }

        private void UpdateNameRunOnAsync(string name)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (lockName)
                {
                    UpdateNameRunInBack(name);
                }
            }
        }

        /// <summary>
        /// A name must be non-blank, start with a letter or digit and be shorter than 15
        /// characters; its proper form (trimmed, upper-cased, blanks removed) must be all letters
        /// or digits, no function name, and free. A channel without a name that gets a bad one
        /// takes the first free "CH n" or "OP n"; one with a name keeps it.
        /// </summary>
        private void UpdateNameRunInBack(string name)
        {
            try
            {
                string tempProperName = string.Empty;
                bool isProper = false;
                string registerInfo = string.Empty;

                // For example, "a-b" passes this first test. Its proper form is "A-B", which then
                // fails on '-' and gives "Illegal character used -". A name of 15 characters or
                // more fails here.
                if (!string.IsNullOrWhiteSpace(name) && char.IsLetterOrDigit(name[0]) && name.Length < 15)
                {
                    isProper = true;

                    tempProperName = name.Trim().ToUpper();
                    for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                        tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);

                    // While the list is still null, the function-name check is skipped.
                    if (AppConstants.MyPermittedFuncs != null && AppConstants.MyPermittedFuncs.Contains(tempProperName))
                    {
                        registerInfo = name + UseOfIdentifierError;
                        isProper = false;
                    }

                    if (isProper)
                    {
                        for (int i = 0; i < tempProperName.Length; i++)
                        {
                            if (!char.IsLetterOrDigit(tempProperName[i]))
                            {
                                registerInfo = UseOfIllegalSymbolError + tempProperName[i].ToString();
                                isProper = false;
                                break;
                            }
                        }

                        if (isProper)
                        {
                            // A channel that re-enters its own proper name, such as "ch 1" while
                            // it is "CH 1", skips the check, so it does not clash with itself.
                            if (MyProperName != tempProperName)
                                isProper = ChannelNameVerifier.IsRegisterationPossible(tempProperName, this);

                            if (!isProper)
                                registerInfo = UseOfRedundantNameError;
                        }
                    }
                }

                // A channel that already has a name keeps it when the new one is refused. The
                // OnPropertyChanged below then makes bindings show the kept name.
                if (!isProper && string.IsNullOrWhiteSpace(_MyName))
                {
                    if (this is Input)
                        name = "CH";
                    else
                        name = "OP";

                    int index = 0;
                    while (true)
                    {
                        index++;
                        // Candidates are tried in the proper form, without a blank: "CH1", "CH2",
                        // and so on, up to the first free one.
                        if (ChannelNameVerifier.IsRegisterationPossible(name.ToUpper() + index, this))
                            break;
                    }

                    // The displayed name takes a blank before the number, for example "CH 3",
                    // while the proper name stays "CH3".
                    name += " " + index;

                    isProper = true;

                    tempProperName = name.Trim().ToUpper();
                    for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                        tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);
                }

                if (isProper)
                {
                    _MyName = name;

                    ChannelNameVerifier.RegisterName(tempProperName, this, ref registerInfo);

                    if (this is Input)
                        OnNameChangedEvent();

                    // The measurement display is asked to resize for the new name.
                    AppResources.MyMainViewModel.MyDisplayMeasurementsManager.ChangeMeasurementSize();

                    // Set last, so MyProperName changes only after the name is registered.
                    MyProperName = tempProperName;
                }

                OnPropertyChanged("MyName");
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        protected void OnNameChangedEvent()
        {
            if (NameChanged != null)
            {
                NameChanged(this, null);
            }
        }
        #endregion Name

        #region Color
        public System.Drawing.Color MyColorForWF
        {
            get
            {
                return _MyColorForWF;
            }
            set
            {
                _MyColorForWF = value;
            }
        }

        /// <summary>
        /// Inputs and operations push the colour to their scope traces: at once on the UI thread
        /// or in lock mode, otherwise in the background.
        /// </summary>
        public System.Windows.Media.Color MyColor
        {
            get
            {
                return _MyColor;
            }
            set
            {
                if (_MyColor != value)
                {
                    _MyColor = value;

                    if (this is Input || this is Operation)
                    {
                        _MyColorForWF = ColorConverters.GetColor(_MyColor);

                        // On a pool thread, Dispatcher.CurrentDispatcher returns that thread's own
                        // dispatcher. It never equals MyDispatcher there, so workers take
                        // ChangeAsync.
                        if (inLockMode || Dispatcher.CurrentDispatcher == AppResources.MyDispatcher)
                            UpdateColorRunInBack();
                        else
                            ChangeAsync(UpdateColorOnAsync);
                    }
                }

                OnPropertyChanged("MyColor");
            }
        }

        /// <summary>
        /// Setting it gives the channel a new brush of that colour (the print theme uses it).
        /// </summary>
        public System.Windows.Media.Color TempColor
        {
            get
            {
                return _TempColor;
            }
            set
            {
                _TempColor = value;
                // The new brush passes through AssignedBrush into MyColor, so setting TempColor
                // recolours the channel and its traces.
                AssignedBrush = new System.Windows.Media.SolidColorBrush(TempColor);
            }
        }

        public System.Windows.Media.SolidColorBrush AssignedBrush
        {
            get
            {
                return _AssignedBrush;
            }
            set
            {
                if (_AssignedBrush != value)
                {
                    _AssignedBrush = value;
                    // A null brush is stored but leaves MyColor unchanged.
                    if (_AssignedBrush != null)
                        MyColor = _AssignedBrush.Color;
                    OnPropertyChanged("AssignedBrush");
                }
            }
        }

        /// <summary>
        /// The brush kept while the print theme is on.
        /// </summary>
        public System.Windows.Media.SolidColorBrush BeforePrintBrush
        {
            get
            {
                return _BeforePrintBrush;
            }
            set
            {
                _BeforePrintBrush = value;
            }
        }

        /// <summary>
        /// Holds -1 until something assigns it.
        /// </summary>
        public int ColorIndex
        {
            get
            {
                return _ColorIndex;
            }
            set
            {
                _ColorIndex = value;
            }
        }

        private void UpdateColorOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                UpdateColorRunInBack();
            }
        }

        private void UpdateColorRunInBack()
        {
            ValidateColorNonUI();

            // Posted at Background priority without waiting, so the traces change after the caller
            // has moved on.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.BeginInvoke(new Action(ValidateColorRunUI), DispatcherPriority.Background);
            else
                ValidateColorRunUI();
        }

        private void ValidateColorNonUI()
        {
            MyColorForWF = ColorConverters.GetColor(MyColor);
            // Each channel is written as two hex digits; A 255, R 16, G 32, B 48 gives
            // "#FF102030".
            SerializableColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", _MyColor.A, _MyColor.R, _MyColor.G, _MyColor.B);
        }

        private void ValidateColorRunUI()
        {
            try
            {
                // The stored spectrum scope is recoloured as well, so an operation that regains
                // its spectrum shows the current colour.
                MySpatialScope.ApplyColorChannelRunOnUI(_MyColorForWF);
                if (_storedForOperationSpectrum != null)
                    _storedForOperationSpectrum.ApplyColorChannelRunOnUI(_MyColorForWF);
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion Color

        /// <summary>
        /// The noise band of a trigger crossing; zero and negative values are ignored.
        /// </summary>
        public double MyTriggerTolerance
        {
            get
            {
                return _MyTriggerTolerance;
            }
            set
            {
                if (value > 0)
                {
                    _MyTriggerTolerance = value;
                    OnPropertyChanged("MyTriggerTolerance");
                }
            }
        }

        #region Spatial
        /// <summary>
        /// Couples the read samples (DC, AC against the mean of the last 16 views, GND), takes the
        /// displayed minimum and maximum and computes the measurements; DisplaySpatial draws it.
        /// </summary>
        public virtual void EvaluateSpatial()
        {
            // The DC branch never sets mean, so it stays 0 there.
            double mean = 0, min = 0, max = 0;

            if (SpatialDataY != null && SpatialDataY.Length != 0)
            {
                // Resets the sharing on every pass. NewCoupledBuffer then sees the shared array,
                // and AC or GND gets a fresh buffer.
                if (this is Operation)
                    mySpatialYCoupledData = SpatialDataY;

                // meanOfPreviousDisplays holds 16 entries, so the mask wraps the index.
                int historyMask = 15;

                if (MyBufferedCouplingType == CouplingType.AC)
                {
                    NewCoupledBuffer();

                    // The offset comes from the stored means of earlier views only. This view's
                    // mean is stored after the subtraction, so it first affects the next view.
                    previousMeanForACCoupling = GenericMethods.GetMean(meanOfPreviousDisplays);

                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = SpatialDataY[i] - previousMeanForACCoupling;

                    // The extremes come from the uncoupled samples, not from the shifted ones.
                    GenericMethods.GetMeanMinMax(SpatialDataY, out min, out max, out mean);
                    meanOfPreviousDisplays[meanOfPreviousDisplaysIndex++ & historyMask] = mean;
                }
                else if (MyBufferedCouplingType == CouplingType.GND)
                {
                    NewCoupledBuffer();

                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = 0;

                    min = 0;
                    max = 0;
                    mean = 0;
                }
                else
                {
                    mySpatialYCoupledData = SpatialDataY;
                    GenericMethods.GetMinMaxValues(SpatialDataY, out min, out max);
                }

                // These are the extremes AdjustForZoomRegionSpatial hands to the scope.
                MinSpatialDisplayedValue = min;
                MaxSpatialDisplayedValue = max;

                // Inputs take the sample spacing from their own rate; operations from the shared
                // X data.
                if (this is Input)
                    MyMeasurementManager.Compute(ref mySpatialYCoupledData, (double)(1.0M / (this as Input).MyHABIV.DataRateSpatialComputing), (this as Input).MyHABIV.SpatialXData[0], MyTriggerTolerance);
                else
                    MyMeasurementManager.Compute(ref mySpatialYCoupledData, SpatialDataX[1] - SpatialDataX[0], SpatialDataX[0], MyTriggerTolerance);

                isNewSpatialAvailable = true;
            }
        }

        /// <summary>
        /// The coupled view gets a buffer of its own, the size of the read samples.
        /// </summary>
        private void NewCoupledBuffer()
        {
            // A new array is made on the first use, on a length change, or while the buffer is
            // still the read array itself. In that last case, writing the coupled values would
            // overwrite the samples.
            if (mySpatialYCoupledData == null || mySpatialYCoupledData.Length != SpatialDataY.Length || SpatialDataY == mySpatialYCoupledData)
                mySpatialYCoupledData = new double[SpatialDataY.Length];
        }

        /// <summary>
        /// Draws a new evaluated view once, on the UI thread.
        /// </summary>
        public virtual void DisplaySpatial()
        {
            // The flag is cleared before drawing, so a view is drawn at most once. Invoke waits
            // until the trace is set.
            if (IsSelectedSpatialBuffered && isNewSpatialAvailable)
            {
                isNewSpatialAvailable = false;

                if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                    AppResources.MyDispatcher.Invoke(new Action(DisplayDataOnOscilloscopeRunOnUI), DispatcherPriority.Normal);
                else
                    DisplayDataOnOscilloscopeRunOnUI();
            }
        }

        /// <summary>
        /// An empty hook that the derived kinds fill in.
        /// </summary>
        public virtual void ReAllocateDataSpaceForSpatialData() { }

        public virtual void AllocateSpatialResources() { }

        public virtual void ReleaseSpatialResources()
        {
            // A null or filled buffer is replaced by empty arrays. One that is already empty is
            // left as it is.
            if (SpatialDataY == null || SpatialDataY.Length != 0)
            {
                SpatialDataY = new double[0];
                mySpatialYCoupledData = new double[0];
            }
        }

        /// <summary>
        /// Restarts the AC coupling's history of view means.
        /// </summary>
        public virtual void ResetSpatialIndexers() { meanOfPreviousDisplays = new double[16]; meanOfPreviousDisplaysIndex = 0; previousMeanForACCoupling = 0; }

        public double[] GetSpatialX()
        {
            // Inputs read their variant's X data, while the other kinds read the shared static
            // array.
            if (this is Input)
                return (this as Input).MyHABIV.SpatialXData;
            return SpatialDataX;
        }

        public double[] GetSpatialY()
        {
            return SpatialDataY;
        }
        #endregion Spatial

        #region Spectral
        /// <summary>
        /// Transforms SpectrumData with the spectrum computer of the channel's (first input's)
        /// variant; DisplaySpectrum draws the result.
        /// </summary>
        public virtual void EvaluateSpectral()
        {
            // An operation uses its first input's variant, so it needs at least one input.
            FourierTransformLibrary.SpectrumBasedEvaluator theEvaluator = null;

            if (this is Input)
                theEvaluator = AppResources.MyMainViewModel.MySpectrumComputer.Computers[(this as Input).MyHABIV.SpectrumComputerIndex].Evaluator;
            else
                theEvaluator = AppResources.MyMainViewModel.MySpectrumComputer.Computers[(this as Operation).AllInputs[0].MyHABIV.SpectrumComputerIndex].Evaluator;

            theEvaluator.Compute(SpectrumData, false, false);

            // Assumes the channel has a spectrum scope, which for an operation means it is
            // single-input.
            MySpectralScope.MyResults = theEvaluator.MagnitudeData;
            isNewSpectrumAvailable = true;
        }

        public virtual void DisplaySpectrum()
        {
            // The flag is cleared even while the spectrum is unbuffered, so a view evaluated with
            // the spectrum off is never drawn.
            if (isNewSpectrumAvailable)
            {
                isNewSpectrumAvailable = false;
                if (IsSelectedSpectralBuffered)
                    MySpectralScope.DisplayDataRunOnAsync();
            }
        }

        public virtual void ReAllocateDataSpaceForSpectralData() { }

        public virtual void AllocateSpectrumResources()
        {
            HorizontalAxisBasedInputVariant habiv = (this is Input) ? (this as Input).MyHABIV : (this as Operation).AllInputs[0].MyHABIV;

            // The results are sized only when empty. SpectrumData is resized whenever its length
            // differs from the variant's SpectrumSize.
            if (MySpectralScope != null && MySpectralScope.MyResults.Length == 0)
                MySpectralScope.MyResults = new double[habiv.SpectrumHalfSize];

            if (SpectrumData.Length != habiv.SpectrumSize)
                SpectrumData = new double[habiv.SpectrumSize];
        }

        public virtual void ReleaseSpectrumResources()
        {
            // A channel without a spectrum scope keeps SpectrumData as it is.
            if (MySpectralScope != null)
            {
                if (MySpectralScope.MyResults == null || MySpectralScope.MyResults.Length != 0)
                    MySpectralScope.MyResults = new double[0];

                if (MySpectralScope.MyConvertedResults == null || MySpectralScope.MyConvertedResults.Length != 0)
                    MySpectralScope.MyConvertedResults = new double[0];

                if (SpectrumData == null || SpectrumData.Length != 0)
                    SpectrumData = new double[0];
            }
        }

        public bool IsSelectedSpectralBuffered
        {
            get
            {
                return _IsSelectedSpectralBuffered;
            }
            set
            {
                _IsSelectedSpectralBuffered = value;
            }
        }
        #endregion Spectral

        #region Detailed analysis
        /// <summary>
        /// The detailed-analysis block around the given time; the channel kinds that can give one
        /// override it.
        /// </summary>
        public virtual double[] CollectDataForAnalysis(double currentTime)
        {
            // The base kind has no block to give, so it returns an empty array.
            return new double[0];
        }
        #endregion Detailed analysis

        #region Scopes
        private SpatialScope _MySpatialScope;
        private SpectrumScope _MySpectralScope;
        [NonSerialized]
        private int _MySpectralMinAfterAutoSet;
        [NonSerialized]
        private int _MySpectralMaxAfterAutoSet;

        [NonSerialized]
        protected int meanOfPreviousDisplaysIndex = 0;

        /// <summary>
        /// Sixteen slots of view means for AC coupling. ResetSpatialIndexers sets it up again.
        /// </summary>
        [NonSerialized]
        protected double[] meanOfPreviousDisplays;

        [NonSerialized]
        protected double previousMeanForACCoupling = 0;

        /// <summary>
        /// The coupling the display reads, as opposed to _MyCoupling, which holds the one
        /// requested. The two are brought together only under the locks or in lock mode.
        /// </summary>
        [NonSerialized]
        private CouplingType _MyBufferedCouplingType;
        [NonSerialized]
        private CouplingType _MyCoupling;
        private TwoStateSingleSelectableCollection _MyCouplings;

        private void MySpatialScope_OnOffChanged(object sender, EventArgs e)
        {
            // In lock mode, the buffers change on the calling thread. Otherwise the change is
            // queued under the locks.
            if (inLockMode)
                UpdateIsSelectedSpatialBufferedRunInBack();
            else
                ChangeAsync(UpdateIsSelectedSpatialBufferedRunOnAsync);
        }

        /// <summary>
        /// The range of the current view as the channel shows it; false (and 0..1) without data.
        /// </summary>
        public virtual bool AutoSetOscilloscope(out double min, out double max)
        {
            if (SpatialDataY != null && SpatialDataY.Length != 0)
            {
                if (this is Operation)
                    mySpatialYCoupledData = SpatialDataY;

                // AC uses this view's own mean. The history and previousMeanForACCoupling are left
                // untouched, so autoset leaves the AC display unchanged.
                if (MyBufferedCouplingType == CouplingType.AC)
                {
                    NewCoupledBuffer();

                    // Centred on this view's own mean; the AC history is left alone.
                    double meanForAC = GenericMethods.GetMean(SpatialDataY);

                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = SpatialDataY[i] - meanForAC;
                }

                // In DC and GND the buffer is what EvaluateSpatial last left in it.
                GenericMethods.GetMinMaxValues(mySpatialYCoupledData, out min, out max);

                return true;
            }
            else
            {
                min = 0; max = 1;
                return false;
            }
        }

        /// <summary>
        /// The 10 divisions are shared equally among the autoset channels, each centred in its
        /// own band: with 2 channels, index 0 sits at +2.5 and index 1 at -2.5 divisions.
        /// </summary>
        public void SetOscilloscopeAxisAccordingToAutoSet(double min, double max, int noOfAutoSetSpatialChannels, int indexOfThisInOnChannels)
        {
            double scaleperdiv, zeroPosForThis;
            AutoSetBand(min, max, noOfAutoSetSpatialChannels, indexOfThisInOnChannels, out scaleperdiv, out zeroPosForThis);

            MySpatialScope.SetDevisionGreaterThanRefContinuous(scaleperdiv);
            // The band's zero position is placed at the middle of the range.
            MySpatialScope.SetPositionForAutoSet(zeroPosForThis, (max + min) / 2);
        }

        /// <summary>
        /// The scale per division and the zero position of a channel's band among the autoset ones.
        /// </summary>
        private static void AutoSetBand(double min, double max, int noOfAutoSetChannels, int indexOfThisInOnChannels, out double scaleperdiv, out double zeroPosForThis)
        {
            // Worked: with 2 channels, min -1 and max 3, the band is 5 divisions and the scale is
            // 4 / 5 = 0.8 per division. Equal extremes give a scale of 0. A count of 0 makes the
            // double division infinite rather than throwing.
            double sectionSize = 10.0 / noOfAutoSetChannels;
            scaleperdiv = (max - min) / sectionSize;
            zeroPosForThis = 5 - sectionSize / 2.0 * (2 * indexOfThisInOnChannels + 1);
        }

        protected void DisplayDataOnOscilloscopeRunOnUI()
        {
            try
            {
                double[] theXData = GetSpatialX();

                double[] theYData = mySpatialYCoupledData;

                // When either array is empty, the old trace stays on the plot.
                if (theXData.Length != 0 && theYData.Length != 0)
                {
                    MySpatialScope.MyChannel.Data.Clear();
                    MySpatialScope.MyChannel.Data.SetXYData(theXData, theYData);
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        public SpatialScope MySpatialScope
        {
            get
            {
                return _MySpatialScope;
            }
            set
            {
                // Change notices are raised only for a different scope; null counts as a value,
                // for example when an operation drops its spectrum.
                if (_MySpatialScope != value)
                {
                    _MySpatialScope = value;
                    OnPropertyChanged("MySpatialScope");
                }
            }
        }

        public SpectrumScope MySpectralScope
        {
            get
            {
                return _MySpectralScope;
            }
            set
            {
                if (_MySpectralScope != value)
                {
                    _MySpectralScope = value;
                    OnPropertyChanged("MySpectralScope");
                }
            }
        }

        public int MySpectralMinAfterAutoSet
        {
            get
            {
                return _MySpectralMinAfterAutoSet;
            }
            set
            {
                _MySpectralMinAfterAutoSet = value;
            }
        }

        public int MySpectralMaxAfterAutoSet
        {
            get
            {
                return _MySpectralMaxAfterAutoSet;
            }
            set
            {
                _MySpectralMaxAfterAutoSet = value;
            }
        }

        private void MySpectralScope_OnOffChanged(object sender, EventArgs e)
        {
            if (inLockMode)
                UpdateIsSelectedSpectralRunInBack();
            else
                ChangeAsync(UpdateIsSelectedSpectralRunOnAsync);
        }

        /// <summary>
        /// Returns the scope's converted extremes. With no scope, or no converted results, it
        /// reports false with 0..1.
        /// </summary>
        public virtual bool AutoSetSpectrum(out double min, out double max)
        {
            try
            {
                if (MySpectralScope != null)
                {
                    if (MySpectralScope.MyConvertedResults.Length != 0)
                    {
                        max = MySpectralScope.MyConvertedMaxValue;
                        min = MySpectralScope.MyConvertedMinValue;

                        return true;
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }

            min = 0; max = 1;
            return false;
        }

        /// <summary>
        /// Scales and places the spectrum like the oscilloscope autoset, from the scope's own
        /// converted extremes, and keeps the band of bins that reach 1% of the range above the
        /// minimum for the frequency axis.
        /// </summary>
        public void SetSpectrumAxisAccordingToAutoSet(double min, double max, int noOfAutoSetSpectralChannels, int indexOfThisInOnChannels)
        {
            // Needs a spectrum scope. The min and max passed in are replaced by the scope's own
            // extremes.
            if (MySpectralScope.MyConvertedResults.Length != 0)
            {
                max = MySpectralScope.MyConvertedMaxValue;
                min = MySpectralScope.MyConvertedMinValue;

                double scaleperdiv, zeroPosForThis;
                AutoSetBand(min, max, noOfAutoSetSpectralChannels, indexOfThisInOnChannels, out scaleperdiv, out zeroPosForThis);

                MySpectralScope.SetDevisionGreaterThanRefContinuous(scaleperdiv);
                MySpectralScope.SetPositionForAutoSet(zeroPosForThis, (max + min) / 2);

                // Worked: with min -100 and max 0, the marker is 0.01 * 100 - 100 = -99. The band
                // runs from the first bin at -99 or above to the last one.
                double thresholdMarker = 0.01 * (max - min) + min;
                MySpectralMinAfterAutoSet = GenericMethods.GetFirstEqualOrLargerIndexForward(MySpectralScope.MyConvertedResults, thresholdMarker, 0);
                MySpectralMaxAfterAutoSet = GenericMethods.GetFirstEqualOrLargerIndexReverse(MySpectralScope.MyConvertedResults, thresholdMarker, MySpectralScope.MyConvertedResults.Length - 1);
            }
            else
            {
                // An empty, inverted band.
                MySpectralMaxAfterAutoSet = -1;
                // The minimum is set above the maximum of -1, so no bin lies inside the band.
                MySpectralMinAfterAutoSet = (int)Info.SampleRateDecimal;
            }
        }

        public CouplingType MyBufferedCouplingType
        {
            get
            {
                return _MyBufferedCouplingType;
            }
            set
            {
                _MyBufferedCouplingType = value;
                OnPropertyChanged("MyBufferedCouplingType");
            }
        }

        private CouplingType MyCoupling
        {
            get
            {
                return _MyCoupling;
            }
            // In lock mode, only the buffered type is copied. The queued path also restarts the AC
            // history and asks for a new view.
            set
            {
                _MyCoupling = value;
                if (inLockMode)
                    ValidateCouplingRunInBack();
                else
                    ChangeAsync(UpdateCouplingRunOnAsync);
            }
        }

        public TwoStateSingleSelectableCollection MyCouplings
        {
            get
            {
                return _MyCouplings;
            }
            set
            {
                if (_MyCouplings != value)
                {
                    _MyCouplings = value;
                    OnPropertyChanged("MyCouplings");
                }
            }
        }

        /// <summary>
        /// A coupling chosen here is passed to the group, unless the group is the one setting it.
        /// </summary>
        private void MyCouplings_SelectionUpdated(object sender, EventArgs e)
        {
            // A cleared selection changes neither the coupling nor the group.
            if (MyCouplings.MySelectedItem != null)
            {
                MyCoupling = (MyCouplings.MySelectedItem as Coupling).MyCouplingType;

                // While OverrideChangeNotificationForGroups is set, the coupling changes without
                // the group being told.
                if (OverrideChangeNotificationForGroups || _MyChannelGroup == null)
                    return;

                _MyChannelGroup.UpdateCoupling(MyCouplings.MySelectedIndex);
            }
        }

        [NonSerialized]
        private bool _OverrideChangeNotificationForGroups = false;
        public bool OverrideChangeNotificationForGroups
        {
            get
            {
                return _OverrideChangeNotificationForGroups;
            }
            set
            {
                _OverrideChangeNotificationForGroups = value;
            }
        }

        /// <summary>
        /// The coupling the display uses changes between two spatial views, never during one.
        /// </summary>
        private void UpdateCouplingRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    // Type and history change together, under both locks, so no spatial pass sees
                    // a new coupling with the old means.
                    MyBufferedCouplingType = MyCoupling;
                    ResetSpatialIndexers();
                    AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                }
            }
        }

        private void ValidateCouplingRunInBack()
        {
            MyBufferedCouplingType = MyCoupling;
        }
        #endregion Scopes

        #region Usage
        [NonSerialized]
        private bool _IsUsed = false;
        public bool IsUsed
        {
            get
            {
                return _IsUsed;
            }
            set
            {
                // UsageChanged fires only when the value actually changes.
                if (_IsUsed != value)
                {
                    _IsUsed = value;
                    OnUsageChanged();
                }
            }
        }

        [field: NonSerialized]
        public event EventHandler<EventArgs> UsageChanged;

        private void OnUsageChanged()
        {
            EventHandler<EventArgs> ev = UsageChanged;
            if (ev != null)
                ev(this, null);
        }

        [field: NonSerialized]
        public event EventHandler<EventArgs> Disposing;
        protected void OnDisposing()
        {
            EventHandler<EventArgs> ev = Disposing;
            if (ev != null)
                ev(this, null);
        }
        #endregion Usage

        #region Cursors
        [NonSerialized]
        private ChannelCurorResults spatialCursorResults;
        public ChannelCurorResults SpatialCursorResults
        {
            get { return spatialCursorResults; }
        }

        /// <summary>
        /// Turns the two cursor times into fractional sample indexes of the drawn view: with X
        /// from 0 in steps of 0.001, a cursor at 0.0125 is index 12.5.
        /// </summary>
        public void UpdateSpatialCursors(double p1, double p2)
        {
            try
            {
                double[] theXData = null;

                // The shared static X array is preferred whenever it has data, even for inputs.
                // Otherwise the variant's X data is used.
                if (SpatialDataX != null && SpatialDataX.Length != 0)
                    theXData = SpatialDataX;
                else if (this is Input)
                    theXData = (this as Input).MyHABIV.SpatialXData;
                else
                    theXData = (this as Operation).AllInputs[0].MyHABIV.SpatialXData;

                // At least two X points are needed to get a spacing.
                if (theXData != null && theXData.Length > 1)
                {
                    double sampleSpacing = theXData[1] - theXData[0];
                    double start = (p1 - theXData[0]) / sampleSpacing;
                    double stop = (p2 - theXData[0]) / sampleSpacing;
                    spatialCursorResults.GetCursorInfo(start, stop, mySpatialYCoupledData, 0);
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion Cursors

        #region Zooming
        public void AdjustForZoomRegionSpatial(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            // Only the spatial scope receives the displayed extremes; the spectrum scope gets the
            // zoom region alone.
            MySpatialScope.AdjustForZoomRegionContinuous(MinSpatialDisplayedValue, MaxSpatialDisplayedValue, yMin, yMax, zoomOperation);
        }

        public void AdjustForZoomRegionSpectrum(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            if (MySpectralScope != null)
                MySpectralScope.AdjustForZoomRegionContinuous(yMin, yMax, zoomOperation);
        }

        public void UndoZoomSpatial(ZoomInternalOperation zoomOperation)
        {
            MySpatialScope.UndoZoom(zoomOperation);
        }

        public void UndoZoomSpectrum(ZoomInternalOperation zoomOperation)
        {
            if (MySpectralScope != null)
                MySpectralScope.UndoZoom(zoomOperation);
        }
        #endregion Zooming

        #region Group
        [NonSerialized]
        private ChannelGroup _MyChannelGroup;

        /// <summary>
        /// The channel leaves its old group before joining the new one; null only removes it.
        /// </summary>
        public ChannelGroup MyChannelGroup
        {
            get
            {
                return _MyChannelGroup;
            }
            set
            {
                if (_MyChannelGroup != value)
                {
                    // Removing comes first, so the old group no longer counts the channel when the
                    // new group adds it.
                    if (_MyChannelGroup != null)
                        _MyChannelGroup.RemoveItemFromGroup(this);

                    _MyChannelGroup = value;

                    if (_MyChannelGroup != null)
                        _MyChannelGroup.AddItemToGroup(this);

                    OnPropertyChanged("MyChannelGroup");
                }
            }
        }

        public IGroupMemberScope MySpatialScopeGroupMember
        {
            get
            {
                return _MySpatialScope;
            }
        }

        /// <summary>
        /// Null for a channel that has no spectrum scope.
        /// </summary>
        public IGroupMemberScope MySpectralScopeGroupMember
        {
            get
            {
                return _MySpectralScope;
            }
        }
        #endregion Group

        #region Limits
        [field: NonSerialized]
        public event EventHandler<EventArgs> MinMaxLimitChanged;
        protected void OnMinMaxLimitChanged()
        {
            EventHandler<EventArgs> ev = MinMaxLimitChanged;
            if (ev != null)
                ev(this, null);
        }

        [NonSerialized]
        private double _MyUsedMaxLimit;
        [NonSerialized]
        private double _MyUsedMinLimit;
        public double MyUsedMaxLimit
        {
            get
            {
                return _MyUsedMaxLimit;
            }
            set
            {
                _MyUsedMaxLimit = value;
            }
        }

        public double MyUsedMinLimit
        {
            get
            {
                return _MyUsedMinLimit;
            }
            set
            {
                _MyUsedMinLimit = value;
            }
        }

        /// <summary>
        /// Gives the scopes the channel's limits for their divisions; from a worker it is posted
        /// to the UI thread.
        /// </summary>
        protected virtual void UpdateMinandMax()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
            {
                // The call is reposted to the UI thread and returns at once, so the limits are
                // applied later and the caller does not wait.
                AppResources.MyDispatcher.BeginInvoke(new Action(UpdateMinandMax), DispatcherPriority.Background);
                return;
            }

            if (MySpatialScope != null)
                MySpatialScope.ValidateMinMaxLimitForDivisions(MyUsedMinLimit, MyUsedMaxLimit);
            // The stored spectrum scope also gets the limits, even while detached, so it is
            // current when restored.
            if (_storedForOperationSpectrum != null)
                _storedForOperationSpectrum.ValidateMinMaxLimitForDivisions(MyUsedMinLimit, MyUsedMaxLimit);
        }
        #endregion Limits
    }
}
