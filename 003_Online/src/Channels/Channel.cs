/*
 * Holds one oscilloscope channel, an input or an operation, and ties its raw spatial and spectral
 * sample arrays to a spatial scope, an optional spectral scope, a coupling selection, a registered
 * name, a color and a measurement manager. A protected Initialize wires these parts together.
 * Afterwards an acquisition loop calls EvaluateSpatial and EvaluateSpectral to turn raw arrays
 * into coupled data, measurements and magnitudes, then DisplaySpatial and DisplaySpectrum to push
 * them to the scopes on the UI dispatcher. While inLockMode is true, setters for name, color,
 * coupling and scope on/off apply at once on the calling thread; otherwise they queue work on the
 * thread pool under the shared LockChanges lock. DeSerialize copies saved settings onto a live
 * channel, and Dispose detaches it from its group, the shared measurement list and the index
 * allocator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms;

using System.Runtime.CompilerServices;

using System.Timers;

using System.Threading.Tasks;

using Online.ApplicationWide;

using Online.DeviceWide;
using SharedOnlineAndViewer.Helpers;
using Online.ScopeSettings;



using Measurements.Interfaces;
using Measurements.EventArguments;

using Measurements.Managers;


using Zooming.Interfaces;
using Zooming.Helpers;

using Grouping.Interfaces;


using GeneralItems.FlagsAndLocks;
using GeneralItems.EventArguments;

namespace Online.Channels
{
    /// <summary>
    /// Binary serialization keeps only fields without NonSerialized, such as the name, selection
    /// flag, trigger tolerance, scopes, couplings, cursor results and measurement manager.
    /// DeSerialize then reads such a saved instance and applies its settings to this live channel
    /// rather than replacing it.
    /// </summary>
    [Serializable]
    public class Channel : GeneralItems.Classes.BindableBase, GeneralItems.Interfaces.ITwoStateSelector, IDisposable, IDualChannelMeasurementSource, IMeasurementContainer, GeneralItems.Interfaces.IDisposeNotifier, Online.Interfaces.IUsageInformer, IGroupMember, IZoomingMember
    {
        /// <summary>
        /// While true, name, color, coupling and scope on/off changes are validated synchronously
        /// on the caller's thread; when false they are queued as tasks. It starts true, so
        /// construction and Initialize run synchronously, and DeSerialize forces it true for its
        /// duration.
        /// </summary>
        [NonSerialized]
        protected bool inLockMode = true;

        [NonSerialized]
        private NullableBoolChangeEventArgs selectionChangedArgs = new NullableBoolChangeEventArgs();

        public Channel() { }

        [NonSerialized]
        protected ApplicationWide.AppResources myAppResources;

        [NonSerialized]
        private DeviceWide.DevResources _myDevResources;
        /// <summary>
        /// Guards the compare-and-update of the name so two renames cannot both pass the check in
        /// UpdateNameAsync; the queued rename path takes LockChanges first and this lock second.
        /// </summary>
        [NonSerialized]
        private object lockName = new object();
        [NonSerialized]
        private bool isNameExternallyChanged = true;
        /// <summary>
        /// Latest requested name, written by UpdateNameAsync under lockName.
        /// </summary>
        [NonSerialized]
        private string tempName = string.Empty;

        [NonSerialized]
        public SharedOnlineAndViewer.DeviceWide.DevInfo MyInfo;

        /// <summary>
        /// Fallback color used when a saved color is missing or cannot be parsed, and when
        /// DeSerialize gets no source.
        /// </summary>
        [NonSerialized]
        private static System.Windows.Media.Color defaultColor = System.Windows.Media.Brushes.SteelBlue.Color;

        /// <summary>
        /// Raw samples of the latest frame. SpatialDataX is static, so every channel that reads it
        /// shares one x-axis array; inputs use the x-data of their MyHABIV instead.
        /// </summary>
        [NonSerialized]
        public double[] SpatialDataY = new double[0];
        [NonSerialized]
        public double[] SpectrumData = new double[0];
        [NonSerialized]
        public static double[] SpatialDataX = new double[0];

        /// <summary>
        /// Min and max of the latest frame, set by EvaluateSpatial and handed to the spatial scope
        /// when zooming; both are 0 under GND coupling.
        /// </summary>
        [NonSerialized]
        protected double MinSpatialDisplayedValue = 0;
        [NonSerialized]
        protected double MaxSpatialDisplayedValue = 0;

        /// <summary>
        /// Set by EvaluateSpatial and cleared by DisplaySpatial, so each evaluated frame is drawn
        /// at most once.
        /// </summary>
        [NonSerialized]
        private bool isNewSpatialAvailable = false;

        [NonSerialized]
        private volatile bool isSpectralErrored = true;
        [NonSerialized]
        private bool isNewSpectrumAvailable = false;

        /// <summary>
        /// Spatial samples after coupling: the raw array itself when coupling is neither AC nor
        /// GND, a separate array of offset-removed values under AC, or zeros under GND. Display,
        /// measurements and cursors all read this array.
        /// </summary>
        [NonSerialized]
        private double[] mySpatialYCoupledData;

        /// <summary>
        /// While true, the scopes' OnOffChanged handlers ignore on/off changes, so the channel
        /// neither reallocates buffers nor queues updates for them.
        /// </summary>
        [NonSerialized]
        protected bool isForcedScopesChange;
        #region =============================================Allocation================================

        #region =============================================Selection/Deselection when Stop================================
        [NonSerialized]
        private bool _IsSelectedBuffered;
        [NonSerialized]
        private bool _IsInput;
        private bool _IsSelectedItem;
        /// <summary>
        /// Keeps the spectral scope created in Initialize even while MySpectralScope is null, so
        /// ReAssignSpectralScope can restore it and the color, limit and dispose steps still reach
        /// it.
        /// </summary>
        [NonSerialized]
        public ScopeSettings.SpectrumScope _storedForOperationSpectrum;
        /// <summary>
        /// Buffered copies of the scopes' IsEnabled, taken when on/off changes are applied or
        /// validated. The display methods read these instead of the scopes, and
        /// BulkReleaseRunInBack forces them false.
        /// </summary>
        [NonSerialized]
        private bool _IsSelectedSpatialBuffered;
        [NonSerialized]
        private bool _IsSelectedSpectralBuffered = false;
        #endregion
        #endregion

        #region ================Measurements================================

        /// <summary>
        /// Points at the main view model's shared measurement collection; this channel adds and
        /// removes its own measurements there.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<IMeasurement> allMeasurements;
        private MeasurementManager _MyMeasurementManager;
        #endregion
        /// <summary>
        /// Zero-based form of MyChannelIndex, e.g. channel index 3 gives 2.
        /// </summary>
        [NonSerialized]
        protected short myIndex;
        [NonSerialized]
        private short _MyChannelIndex;
        /// <summary>
        /// Starts at -1.
        /// </summary>
        [NonSerialized]
        private int _ColorIndex = -1;
        /// <summary>
        /// Registry form of the name: trimmed, upper-cased and with each entry of
        /// Constants.WhiteSpaceStrings removed, e.g. "ch 2" becomes "CH2" if a space is among those
        /// entries.
        /// </summary>
        [NonSerialized]
        private string _MyProperName;
        private string _MyName;

        #region ==================================Import name checks=============================
        /// <summary>
        /// The identifier message is appended after the rejected name; the illegal-symbol message
        /// is followed by the offending character.
        /// </summary>
        private static readonly string UseOfIdentifierError = " is name of an identifier, try another name";
        private static readonly string UseOfIllegalSymbolError = "Illegal character used ";
        private static readonly string UseOfRedundantNameError = "Name is Unavailable";
        #endregion
        /// <summary>
        /// Color as an #AARRGGBB hex string, written by ValidateColorNonUI and read from the saved
        /// source in DeSerialize.
        /// </summary>
        [NonSerialized]
        public string SerializableColor;
        /// <summary>
        /// WinForms copy of MyColor; it is the value actually applied to the scopes.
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
        /// Must stay positive; the setter ignores zero or negative values.
        /// </summary>
        private double _MyTriggerTolerance = 1;

        #region Events
        [field: NonSerialized]
        public event EventHandler<EventArgs> SelectedItemChanged;
        #endregion

        #region Name Relatedss

        [field: NonSerialized]
        public event EventHandler<EventArgs> NameChanged;
        #endregion

        #region Events
        [field: NonSerialized]
        public event EventHandler<EventArgs> SpatialRequirementForOperationChanged;
        [field: NonSerialized]
        public event EventHandler<EventArgs> SpectralRequirementForOperationChanged;

        protected void OnSpatialRequirementForOperationChanged()
        {
            // The handler is copied to a local before the null check, so an unsubscribe between
            // the check and the call cannot leave a null delegate to invoke; handlers receive null
            // event args.
            EventHandler<EventArgs> ev = SpatialRequirementForOperationChanged;
            if (ev != null)
                ev(this, null);
        }

        protected void OnSpectralRequirementForOperationChanged()
        {
            EventHandler<EventArgs> ev = SpectralRequirementForOperationChanged;
            if (ev != null)
                ev(this, null);
        }
        #endregion

        /// <summary>
        /// Must be assigned before Initialize, which reads the default trigger tolerance from its
        /// MyInfo.
        /// </summary>
        public DeviceWide.DevResources myDevResources
        {
            get
            {
                return _myDevResources;
            }
            set
            {
                _myDevResources = value;
            }
        }

        /// <summary>
        /// Builds the channel's parts in a fixed order: index, default name, both scopes, trigger
        /// tolerance, measurements, couplings, color, cursor results and slider commands. Any
        /// exception is logged and the remaining steps are skipped, leaving the channel partly
        /// built.
        /// </summary>
        protected void Initialize()
        {
            try
            {
                // IsInput must be set first because the default name, the measurement units and
                // the spectral scope choice all depend on it.
                if (this is Online.Inputs.Input)
                    IsInput = true;

                // The index comes from the shared allocator and is given back in Dispose through
                // ChannelIndexFinder.Leave.
                MyChannelIndex = ChannelIndexFinder.GetNewIndex(this);
                myIndex = (short)(MyChannelIndex - 1);

                // Only a channel without a stored name gets a default. Because inLockMode starts
                // true, the rename runs synchronously; if the registry refuses it, the fallback in
                // UpdateNameRunInBack2 picks the next free number, e.g. with CH1 and CH2 taken the
                // name becomes "CH 3".
                if (string.IsNullOrWhiteSpace(_MyName))
                {
                    if (IsInput)
                        MyName = "CH 1";
                    else
                        MyName = "OP 1";
                }

                MySpatialScope = new SpatialScope(this);

                MySpectralScope = new SpectrumScope(this);

                // The spectral scope is kept here before it may be dropped below, so it is still
                // subscribed, colored and disposed for operations that show no spectrum.
                _storedForOperationSpectrum = MySpectralScope;

                MySpatialScope.OnOffChanged += new EventHandler<EventArgs>(MySpatialScope_OnOffChanged);

                MySpectralScope.OnOffChanged += new EventHandler<EventArgs>(MySpectralScope_OnOffChanged);

                // Operations that are not single-input variants get no spectral scope;
                // ReAssignSpectralScope can later restore it from _storedForOperationSpectrum.
                if (!IsInput && !(this as Online.Operations.Operation).IsSingleInputVariant)
                    MySpectralScope = null;

                MyTriggerTolerance = myDevResources.MyInfo.TriggerTolerance;

                MySpatialScope.IsEnabled = true;
                if (MySpectralScope != null)
                    MySpectralScope.IsEnabled = true;

                InitializeMeasurements();

                // Adds three couplings whose types are the enum values 0, 1 and 2; selecting one
                // raises SelectionUpdated, which sets MyCoupling.
                MyCouplings = new GeneralItems.Classes.TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
                MyCouplings.SelectionUpdated += new EventHandler<EventArgs>(MyCouplings_SelectionUpdated);
                for (int i = 0; i < 3; i++)
                    MyCouplings.AddItem(new Coupling() { MyCouplingType = (GeneralItems.Enums.CouplingType)i });

                // The default color differs from the initial empty color, so for inputs and
                // operations the MyColor setter also fills MyColorForWF and SerializableColor and
                // colors the scopes.
                MyColor = System.Windows.Media.Brushes.SteelBlue.Color;

                // Cursor results are tied to the spatial scope's plot channel, so the spatial
                // scope must exist by this point.
                SpatialCursorResults = new ChannelCurorResults(AppResources.MyMainViewModel.MySharedSpatialScope.UpdateRequirementForCursors, MySpatialScope.MyChannel);

                InitializeSliderSelection();
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Only valid on operations, since this is cast to Operation. A single-input variant gets
        /// its stored spectral scope back, validated on the worker now and on the UI dispatcher at
        /// ContextIdle priority; any other operation loses its spectral scope.
        /// </summary>
        protected void ReAssignSpectralScope()
        {
            if ((this as Online.Operations.Operation).IsSingleInputVariant)
            {
                if (MySpectralScope == null)
                {
                    MySpectralScope = _storedForOperationSpectrum;
                    if (_storedForOperationSpectrum != null)
                    {
                        MySpectralScope.BulkValidateRunInBack();

                        ApplicationWide.AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateSpectrumScope), DispatcherPriority.ContextIdle);
                    }
                }
            }
            else
            {
                if (MySpectralScope != null)
                {
                    MySpectralScope = null;
                }
            }
        }

        /// <summary>
        /// Runs later on the UI dispatcher and uses the limits current at that time, not when it
        /// was queued.
        /// </summary>
        private void ValidateSpectrumScope()
        {
            MySpectralScope.BulkValidateRunOnUI(MyUsedMinLimit, MyUsedMaxLimit);
        }
        #region Interface Implementation
        #region =====================Measurements================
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

        /// <summary>
        /// Marks every measurement applicable, then turns off MyTHD, MyTHDN, MySNR and MySINAD. The
        /// manager's Container is this channel, which implements IMeasurementContainer. Only inputs
        /// pass their units for the Y axis.
        /// </summary>
        private void InitializeMeasurements()
        {
            MyMeasurementManager = new MeasurementManager();
            MyMeasurementManager.Container = this;

            MyMeasurementManager.AllApplicable();
            MyMeasurementManager.MyTHD.IsApplicable = false;
            MyMeasurementManager.MyTHDN.IsApplicable = false;
            MyMeasurementManager.MySNR.IsApplicable = false;
            MyMeasurementManager.MySINAD.IsApplicable = false;

            MyMeasurementManager.MeasurementResynchRequest += new EventHandler<MeasurementRequirementChangedEventArgs>(MyMeasurementManager_MeasurementResynchRequest);

            allMeasurements = ApplicationWide.AppResources.MyMainViewModel.MyMeasurements;

            if (IsInput)
                MyMeasurementManager.SetYUnits((this as Inputs.Input).MyUnits);
        }

        /// <summary>
        /// Forwards a measurement requirement change to the group; a channel without a group
        /// ignores it.
        /// </summary>
        void MyMeasurementManager_MeasurementResynchRequest(object sender, MeasurementRequirementChangedEventArgs e)
        {
            if (_MyChannelGroup == null)
                return;

            _MyChannelGroup.UpdateMeasurement(e.IsRequired, e.MyType);
        }
        #endregion

        /// <summary>
        /// The measurement list is shared UI state, so from another thread the change is marshalled
        /// synchronously onto the app dispatcher and the call returns only after the UI work is
        /// done.
        /// </summary>
        public void RemoveMeasurementsRunInBack()
        {
            if (ApplicationWide.AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                ApplicationWide.AppResources.MyDispatcher.Invoke(new Action(() => RemoveMeasurementsRunOnUI()));

            else
                RemoveMeasurementsRunOnUI();
        }

        public void AddMeasurementsRunInBack()
        {
            if (ApplicationWide.AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                ApplicationWide.AppResources.MyDispatcher.Invoke(new Action(() => AddMeasurementsRunOnUI()));

            else
                AddMeasurementsRunOnUI();
        }

        /// <summary>
        /// Removes each applicable measurement of this channel from the shared list; any exception
        /// is swallowed, leaving a partial removal as it is.
        /// </summary>
        private void RemoveMeasurementsRunOnUI()
        {
            try
            {
                for (int i = 0; i < MyMeasurementManager.AllApplicableMeasurements.Count; i++)
                {
                    if (allMeasurements.Contains(MyMeasurementManager.AllApplicableMeasurements[i]))
                        allMeasurements.Remove(MyMeasurementManager.AllApplicableMeasurements[i]);
                }
            }
            catch (Exception)
            { }
        }

        private void AddMeasurementsRunOnUI()
        {
            try
            {
                for (int i = 0; i < MyMeasurementManager.AllApplicableMeasurements.Count; i++)
                {
                    // The Contains check keeps the shared list free of duplicates when this runs
                    // more than once.
                    if (!allMeasurements.Contains(MyMeasurementManager.AllApplicableMeasurements[i]))
                        allMeasurements.Add(MyMeasurementManager.AllApplicableMeasurements[i]);
                }
            }
            catch (Exception)
            { }
        }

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


        public bool IsInput
        {
            get
            {
                return _IsInput;
            }
            set
            {
                _IsInput = value;
            }
        }
        /// <summary>
        /// Raises SelectedItemChanged before PropertyChanged, and neither when the value is
        /// unchanged.
        /// </summary>
        public bool IsSelectedItem
        {
            get
            {
                return _IsSelectedItem;
            }
            set
            {
                if (_IsSelectedItem != value)
                {
                    _IsSelectedItem = value;
                    OnSelectionChangedEvent();
                    OnPropertyChanged("IsSelectedItem");
                }
            }
        }
        protected void OnSelectionChangedEvent()
        {
            if (SelectedItemChanged != null)
            {
                SelectedItemChanged(this, null);
            }
        }


        /// <summary>
        /// Applies the settings of a saved channel to this initialized one; with a null source each
        /// part resets to its own defaults through DeSerialize(null). inLockMode is forced true so
        /// the name, color and coupling setters validate synchronously, and the previous mode is
        /// restored afterwards, also after a logged exception.
        /// </summary>
        public virtual void DeSerialize(Channel source)
        {
            bool theLockMode = inLockMode;
            inLockMode = true;

            try
            {
                if (source != null)
                {
                    try
                    {
                        if (source.SerializableColor != null)
                            MyColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(source.SerializableColor);

                        else
                            MyColor = defaultColor;
                    }
                    catch (Exception)
                    {
                        MyColor = defaultColor;
                    }

                    // An empty saved name keeps the current one.
                    if (!string.IsNullOrEmpty(source.MyName))
                        MyName = source.MyName;

                    MyTriggerTolerance = source.MyTriggerTolerance;

                    if (source.MyCouplings != null)
                        MyCouplings.DeSerialize(source.MyCouplings);
                    else
                        MyCouplings.DeSerialize(null);

                    if (source.MySpatialScope != null)
                        MySpatialScope.DeSerialize(source.MySpatialScope);
                    else
                        MySpatialScope.DeSerialize(null);

                    // Spectral settings apply only when this channel has a spectral scope at the
                    // moment, e.g. not for an operation that is not a single-input variant.
                    if (MySpectralScope != null)
                    {
                        if (source.MySpectralScope != null)
                            MySpectralScope.DeSerialize(source.MySpectralScope);
                        else
                            MySpectralScope.DeSerialize(null);
                    }

                    if (source.MyMeasurementManager != null)
                        MyMeasurementManager.DeSerialize(source.MyMeasurementManager);
                    else
                        MyMeasurementManager.DeSerialize(null);
                }

                else //source == null
                {
                    MyColor = defaultColor;

                    MyCouplings.DeSerialize(null);

                    MySpatialScope.DeSerialize(null);

                    if (MySpectralScope != null)
                        MySpectralScope.DeSerialize(null);

                    MyMeasurementManager.DeSerialize(null);
                }
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }

            inLockMode = theLockMode;
        }

        /// <summary>
        /// Leaves the group (the MyChannelGroup setter removes this channel from it), disposes both
        /// scopes, takes this channel's measurements out of the shared list, disposes the manager,
        /// gives back the channel index and finally raises Disposing. An exception stops the
        /// remaining steps and is logged.
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                MyChannelGroup = null; //take out self from channel group

                MySpatialScope.Dispose();

                // The stored spectral scope is the one created in Initialize, so it is disposed
                // even when MySpectralScope is null.
                if (_storedForOperationSpectrum != null)
                {
                    _storedForOperationSpectrum.Dispose();
                }

                for (int i = 0; i < MyMeasurementManager.MyMeasurements.Count; i++)
                {
                    if (allMeasurements.Contains(MyMeasurementManager.MyMeasurements[i]))
                        allMeasurements.Remove(MyMeasurementManager.MyMeasurements[i]);
                }

                MyMeasurementManager.Dispose();

                ChannelIndexFinder.Leave(this);

                OnDisposing();
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #region bulk
        /// <summary>
        /// Runs the worker part, then the UI part, both on the calling thread; UpdateMinandMax
        /// defers itself to the dispatcher when needed.
        /// </summary>
        public virtual void BulkValidateAll()
        {
            BulkValidateRunInBack();
            BulkValidateRunOnUI();
        }

        /// <summary>
        /// Refreshes the min and max limits, buffered scope selections, buffers, coupling and color
        /// from the current settings, then lets each scope validate. Spectral steps are skipped
        /// without a spectral scope.
        /// </summary>
        public virtual void BulkValidateRunInBack()
        {
            UpdateMinandMax();

            ValidateScopeSelectionsRunInBack();
            ReAllocateDataSpaceForSpatialData();
            if (MySpectralScope != null)
                ReAllocateDataSpaceForSpectralData();

            ValidateCouplingRunInBack();
            ValidateColorNonUI();

            MySpatialScope.BulkValidateRunInBack();
            if (MySpectralScope != null)
                MySpectralScope.BulkValidateRunInBack();
        }

        /// <summary>
        /// Applies the color to the scopes and passes the current MyUsedMinLimit and MyUsedMaxLimit
        /// to the spectral scope.
        /// </summary>
        public virtual void BulkValidateRunOnUI()
        {
            ValidateColorRunUI();

            if (MySpectralScope != null)
                MySpectralScope.BulkValidateRunOnUI(MyUsedMinLimit, MyUsedMaxLimit);

            UpdateMinandMax();//does dispatch check internally
        }

        /// <summary>
        /// Buffered selections are cleared first so the display methods stop using the buffers,
        /// then the arrays are replaced with empty ones.
        /// </summary>
        public virtual void BulkReleaseRunInBack()
        {
            IsSelectedSpatialBuffered = false; //force fully release spatial resources
            if (MySpectralScope != null)
                IsSelectedSpectralBuffered = false; //force fully release spectral resources

            ReleaseSpatialResources();
            if (MySpectralScope != null)
                ReleaseSpectrumResources();
        }

        public virtual void BulkReleaseRunOnUI()
        {
        }
        #endregion

        #region Scope selection
        /// <summary>
        /// Queued path for a spatial on/off change: holds LockChanges so it does not overlap other
        /// queued changes, and runs the update between DisableSpatialBoth and EnableSpatialBoth.
        /// </summary>
        private void UpdateIsSelectedSpatialBufferedRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                ApplicationWide.AppResources.DisableSpatialBoth();
                UpdateIsSelectedSpatialBufferedRunInBack();
                ApplicationWide.AppResources.EnableSpatialBoth();
            }
        }

        /// <summary>
        /// Copies the scope's enabled state into the buffered flag, then resizes buffers and
        /// updates scope visibility; for inputs the trigger manager also refreshes its sources.
        /// </summary>
        private void UpdateIsSelectedSpatialBufferedRunInBack()
        {
            IsSelectedSpatialBuffered = MySpatialScope.IsEnabled;
            ReAllocateDataSpaceForSpatialData();
            MySpatialScope.ValidateChannelVisibilityInBack();

            if (this is Online.Inputs.Input)
                ApplicationWide.AppResources.MyMainViewModel.MyTriggerManager.RefreshSources();
        }

        private void UpdateIsSelectedSpectralOrHarmonicRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                ApplicationWide.AppResources.DisableSpectralBoth();
                UpdateIsSelectedSpectralOrHarmonicRunInBack();
                ApplicationWide.AppResources.EnableSpectralBoth();
            }
        }

        /// <summary>
        /// Needs a spectral scope; it is reached only from that scope's own OnOffChanged handler.
        /// </summary>
        private void UpdateIsSelectedSpectralOrHarmonicRunInBack()
        {
            IsSelectedSpectralBuffered = MySpectralScope.IsEnabled;
            ReAllocateDataSpaceForSpectralData();
            _MySpectralScope.ValidateChannelVisibilityInBack();
        }

        /// <summary>
        /// Synchronous form used by BulkValidateRunInBack; it takes no lock and does not disable
        /// processing.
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
        /// Runs one change on the thread pool. MyQueuedChangesCounter counts pending changes under
        /// LockWorkerCounter, and the finally block decrements it even when the change throws.
        /// ChangeName does nothing here; renames are queued by UpdateNameAsync.
        /// </summary>
        private void ChangeAsync(Helpers.ChannelAsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }

                try
                {
                    switch (command)
                    {
                        case Helpers.ChannelAsyncCommands.ChangeCoupling:
                            UpdateCouplingRunOnAsync();
                            break;
                        case Helpers.ChannelAsyncCommands.ChangeSpatialDisplayStatus:
                            UpdateIsSelectedSpatialBufferedRunOnAsync();
                            break;
                        case Helpers.ChannelAsyncCommands.ChangeSpectralOrHarmonicDisplayStatus:
                            UpdateIsSelectedSpectralOrHarmonicRunOnAsync();
                            break;
                        case Helpers.ChannelAsyncCommands.ChangeColor:
                            UpdateColorOnAsync();
                            break;
                        case Helpers.ChannelAsyncCommands.ChangeName:
                            break;
                    }
                }
                catch (TaskCanceledException)
                { }
                catch (Exception exc)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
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
       

        #endregion

        #region NameRelated
        /// <summary>
        /// Set only after a rename is accepted.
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
        /// <summary>
        /// For inputs and operations the setter validates and registers the value as an internal
        /// rename, which never shows an error box; for other types it stores the value directly.
        /// PropertyChanged fires in every case, even after a rejection, so bindings reread the kept
        /// name.
        /// </summary>
        public string MyName
        {
            get
            {
                return _MyName;
            }

            set
            {
                if (this is Inputs.Input || this is Operations.Operation) //name shuld not alter for measurements
                {
                    UpdateNameAsync(value, true);
                }
                else
                    _MyName = value;

                OnPropertyChanged("MyName");
            }

        }

        /// <summary>
        /// Same as MyName but treated as a user edit: a rejected value shows a Rename Error message
        /// box.
        /// </summary>
        public string UIEditableName
        {
            get
            {
                return _MyName;
            }

            set
            {
                if (this is Inputs.Input || this is Operations.Operation) //name shuld not alter for measurements
                {
                    UpdateNameAsync(value, false);
                }
                else
                    _MyName = value;

                OnPropertyChanged("UIEditableName");
            }

        }

        /// <summary>
        /// Compares the name before and after taking lockName, so a repeated value takes no lock
        /// and two threads cannot both pass. In lock mode the rename runs at once under lockName;
        /// otherwise a task applies it later under LockChanges and lockName.
        /// </summary>
        private void UpdateNameAsync(string name, bool isInternal)
        {
            if (_MyName != name)
            {
                lock (lockName)
                {
                    if (_MyName != name)
                    {
                        tempName = name;

                        if (inLockMode)
                            UpdateNameRunInBack2(name, isInternal);
                        else
                            Task.Run(() =>
                            {
                                UpdateNameRunOnAsync(name, isInternal);
                            });
                    }
                }
            }
        }

        /// <summary>
        /// Takes LockChanges before lockName.
        /// </summary>
        private void UpdateNameRunOnAsync(string name, bool isInternal)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (lockName)
                {
                    UpdateNameRunInBack2(name, isInternal);
                }
            }
        }


        /// <summary>
        /// Validates a requested name in stages and stops at the first failure: under 15 characters
        /// with a letter or digit first, a proper form that is not a permitted function name, only
        /// letters and digits in the proper form, and the proper form free in ChannelNameVerifier
        /// unless it is unchanged. A failure shows a message only for user edits.
        /// </summary>
        private void UpdateNameRunInBack2(string name, bool isInternal)
        {
            try
            {
                string tempProperName = string.Empty;
                bool isProper = false;
                string registerInfo = string.Empty;

                // Length is checked on the raw text, so leading or trailing blanks count toward
                // the limit of 14 characters.
                if (!string.IsNullOrWhiteSpace(name) && name.Length > 0 && char.IsLetterOrDigit(name[0]) && name.Length < 15)
                {
                    isProper = true;

                    // The proper name is built from the same parameter that is stored as the
                    // display name, so both always match.
                    tempProperName = name.Trim().ToUpper();
                    for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                        tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);

                    if (AppConstants.MyPermittedFuncs.Contains(tempProperName))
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
                            // Keeping the same proper name needs no registry check, e.g. renaming
                            // "CH2" to "ch2" only changes the display text.
                            if (MyProperName != tempProperName)
                                isProper = ChannelNameVerifier.IsRegisterationPossible(tempProperName, this);

                            if (!isProper)
                                registerInfo = UseOfRedundantNameError;
                        }
                    }
                }

                // A rejected name on a channel that has no name yet falls back to CH or OP plus
                // the lowest free number starting at 1; the loop ends only when the verifier
                // accepts a candidate.
                if (!isProper && string.IsNullOrWhiteSpace(_MyName))
                {
                    if (this is Inputs.Input)
                        name = "CH";
                    else
                        name = "OP";

                    int index = 0;
                    while (true)
                    {
                        index++;
                        string toSearch = (name.ToUpper() + index);
                        if (ChannelNameVerifier.IsRegisterationPossible(toSearch, this))
                        {
                            break;
                        }
                    }

                    // The display form has a space before the number, e.g. "CH 3", while the
                    // probed candidate "CH3" has none.
                    name += " " + index;

                    isProper = true;

                    tempProperName = name.Trim().ToUpper();
                    for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                        tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);
                }

                if (isProper)
                {
                    _MyName = name;

                    // Registration uses the proper form; registerInfo is passed by reference to
                    // the verifier.
                    ChannelNameVerifier.RegisterName(tempProperName, this, ref registerInfo);

                    // Only inputs raise NameChanged.
                    if (this is Online.Inputs.Input)
                        OnNameChangedEvent();

                    AppResources.MyMainViewModel.MyDisplayMeasurementsManager.ChangeMeasurementSize();

                    MyProperName = tempProperName;
                }

                else
                {
                    //display error
                    if (!isInternal)
                        GeneralItems.Classes.UIResponseBasic.DisplayModalMessage(new GeneralItems.Classes.WPFMessageBoxViewModel("Rename Error!", registerInfo, MessageBoxButton.OK));
                }

                // Both setters see an equal value, so UpdateNameAsync does nothing, but each
                // raises PropertyChanged; after a rejection this puts the kept name back into
                // bound views.
                MyName = _MyName;
                UIEditableName = _MyName;
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        private void UpdateNameRunInBack(string name, bool isInternal)
        {
            isNameExternallyChanged = false;

            bool isProper = true;
            string tempProperName = string.Empty;
            string registerInfo = string.Empty;

            if (tempName != null)
            {
                if (tempName.Length > 0 && char.IsLetter(tempName[0]) && tempName.Length < 15)
                {
                    tempProperName = tempName.Trim().ToUpper();
                    for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                        tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);

                    if (MyProperName != null && MyProperName != string.Empty && MyProperName == tempProperName)
                        isProper = true;

                    else
                        isProper = ChannelNameVerifier.RegisterName(tempProperName, this, ref registerInfo);

                }
                else
                    isProper = false;
            }

            if ((string.IsNullOrWhiteSpace(tempName) || !isProper) && string.IsNullOrWhiteSpace(_MyName))
            {
                if (this is Inputs.Input)
                    tempName = "CH";
                else
                    tempName = "OP";

                int index = 0;
                while (true)
                {
                    index++;
                    string toSearch = (tempName.ToUpper() + index);
                    if (ChannelNameVerifier.RegisterName(toSearch, this, ref registerInfo))
                    {
                        break;
                    }
                }

                tempName += " " + index;
                isProper = true;

                tempProperName = tempName.Trim().ToUpper();
                for (int i = 0; i < Constants.WhiteSpaceStrings.Length; i++)
                    tempProperName = tempProperName.Replace(Constants.WhiteSpaceStrings[i], string.Empty);
            }

            if (isProper)
            {
                MyName = tempName;

                if (this is Inputs.Input)
                    OnNameChangedEvent();

                AppResources.MyMainViewModel.MyDisplayMeasurementsManager.ChangeMeasurementSize();

                MyProperName = tempProperName;
            }

            else
            {
                MyName = _MyName;

                //display error
                if (!inLockMode)
                    GeneralItems.Classes.UIResponseBasic.DisplayModalMessage(new GeneralItems.Classes.WPFMessageBoxViewModel("Rename Error!", registerInfo, MessageBoxButton.OK));
            }
        }

        protected void OnNameChangedEvent()
        {
            if (NameChanged != null)
            {
                NameChanged(this, null);
            }
        }

        #endregion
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
        /// Only a real change does work. For inputs and operations it updates the WinForms copy and
        /// then pushes the color to the scopes, directly in lock mode or on the app dispatcher,
        /// otherwise as a queued ChangeColor task. PropertyChanged fires even when the value is
        /// unchanged.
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

                    if (this is Inputs.Input || this is Operations.Operation)
                    {
                        _MyColorForWF = ColorConverters.GetColor(_MyColor);

                        if (inLockMode || System.Windows.Threading.Dispatcher.CurrentDispatcher == ApplicationWide.AppResources.MyDispatcher)
                            UpdateColorRunInBack();
                        else
                            ChangeAsync(Helpers.ChannelAsyncCommands.ChangeColor);
                    }
                }

                OnPropertyChanged("MyColor");
            }
        }
        public System.Windows.Media.Color TempColor
        {
            get
            {
                return _TempColor;
            }
            set
            {
                // Each assignment builds a new brush, so AssignedBrush always sees a different
                // reference and passes its color on to MyColor.
                _TempColor = value;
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
                    if (_AssignedBrush != null)
                        MyColor = _AssignedBrush.Color;
                    OnPropertyChanged("AssignedBrush");
                }
            }
        }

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

        public int ColorIndex
        {
            get
            {
                return _ColorIndex;
            }
            set
            {
                if (_ColorIndex != value)
                {
                    _ColorIndex = value;
                }
            }
        }

        /// <summary>
        /// Queued color path; LockChanges keeps it from overlapping other queued changes.
        /// </summary>
        private void UpdateColorOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                UpdateColorRunInBack();
            }
        }

        /// <summary>
        /// Runs the non-UI part first so the WinForms color and SerializableColor are current
        /// before the scopes read them. Off the dispatcher thread the UI part is queued at
        /// Background priority, so this returns before the scopes are recolored.
        /// </summary>
        private void UpdateColorRunInBack()
        {
            ValidateColorNonUI(); //validates other colors

            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                AppResources.MyDispatcher.BeginInvoke(new MyDelegate(ValidateColorRunUI), DispatcherPriority.Background); //validates scope colors
            else
                ValidateColorRunUI();
        }


        private void ValidateColorNonUI()
        {
            MyColorForWF = ColorConverters.GetColor(MyColor);
            // Example: A 255, R 255, G 0, B 0 gives "#FFFF0000", which
            // ColorConverter.ConvertFromString reads back in DeSerialize.
            SerializableColor = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", this._MyColor.A, this._MyColor.R, this._MyColor.G, this._MyColor.B);
        }

        /// <summary>
        /// Applies the WinForms color to the spatial scope and to the stored spectral scope, which
        /// also covers operations whose MySpectralScope is null; errors are logged.
        /// </summary>
        private void ValidateColorRunUI()
        {
            try
            {
                if (AppResources.MyInvokeScope.InvokeRequired)
                {
                    MySpatialScope.ApplyColorChannelRunOnUI(_MyColorForWF);
                    if (_storedForOperationSpectrum != null)
                        _storedForOperationSpectrum.ApplyColorChannelRunOnUI(_MyColorForWF);
                }
                else
                {
                    MySpatialScope.ApplyColorChannelRunOnUI(_MyColorForWF);
                    if (_storedForOperationSpectrum != null)
                        _storedForOperationSpectrum.ApplyColorChannelRunOnUI(_MyColorForWF);
                }


            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion

        public double MyTriggerTolerance
        {
            get
            {
                return _MyTriggerTolerance;
            }
            set
            {
                // Zero or negative values are dropped, e.g. setting -1 keeps the old value; an
                // accepted value raises PropertyChanged.
                if (value > 0)
                {
                    _MyTriggerTolerance = value;
                    OnPropertyChanged("MyTriggerTolerance");
                }
            }
        }
        #region Spatial

        /// <summary>
        /// Turns the latest raw frame into coupled data, records its min and max, runs the
        /// measurements and marks a frame ready for DisplaySpatial. An empty or null frame changes
        /// nothing.
        /// </summary>
        public virtual void EvaluateSpatial()
        {
            double mean = 0, min = 0, max = 0;

            if (SpatialDataY != null && SpatialDataY.Length != 0)
            {
                // Operations start from the raw array; the aliasing check below then forces a
                // private array before AC or GND write into it, so the raw frame is never
                // overwritten.
                if (this is Operations.Operation)
                    mySpatialYCoupledData = SpatialDataY;

                // The history slot is the running counter ANDed with this mask, e.g. a mask of 7
                // and a counter of 9 write slot 1.
                int historyMask = AppConstants.MeanArrayForACSizeMinus1;

                if (MyBufferedCouplingType == GeneralItems.Enums.CouplingType.AC)
                {
                    // A new buffer is needed when none exists, its length differs or it is the raw
                    // array itself.
                    if (mySpatialYCoupledData == null || mySpatialYCoupledData.Length != SpatialDataY.Length || SpatialDataY == mySpatialYCoupledData)
                        mySpatialYCoupledData = new double[SpatialDataY.Length];

                    // AC removes the mean of the stored per-frame means, not this frame's own
                    // mean, and only then stores this frame's mean; ResetSpatialIndexers must have
                    // allocated the history. Example: if all stored means are 3, a sample of 5
                    // becomes 2.
                    previousMeanForACCoupling = GeneralItems.Methods.GenericMethods.GetMean(meanOfPreviousDisplays);

                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = SpatialDataY[i] - previousMeanForACCoupling;

                    // Min and max come from the raw frame, not from the offset-removed data.
                    GeneralItems.Methods.GenericMethods.GetMeanMinMax(SpatialDataY, out min, out max, out mean);
                    meanOfPreviousDisplays[meanOfPreviousDisplaysIndex++ & historyMask] = mean;
                }
                else if (MyBufferedCouplingType == GeneralItems.Enums.CouplingType.GND)
                {
                    if (mySpatialYCoupledData == null || mySpatialYCoupledData.Length != SpatialDataY.Length || SpatialDataY == mySpatialYCoupledData)
                        mySpatialYCoupledData = new double[SpatialDataY.Length];

                    // GND shows a flat zero line and reports 0 for min, max and mean; the
                    // measurements run on the zeros.
                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = 0;

                    min = 0;
                    max = 0;
                    mean = 0;
                }
                else
                {
                    // Other couplings use the raw array without copying.
                    mySpatialYCoupledData = SpatialDataY;
                    GeneralItems.Methods.GenericMethods.GetMinMaxValues(SpatialDataY, out min, out max);
                }

                MinSpatialDisplayedValue = min;
                MaxSpatialDisplayedValue = max;

                // Inputs pass the sample interval as 1 divided by their spatial data rate,
                // computed in decimal, e.g. a rate of 1000 gives 0.001; operations take the
                // spacing of the shared x-axis. Both pass the first x value and the trigger
                // tolerance.
                if (IsInput)
                    MyMeasurementManager.Compute(ref mySpatialYCoupledData, (double)(1.0M / (this as Inputs.Input).MyHABIV.DataRateSpatialComputing), (this as Inputs.Input).MyHABIV.SpatialXData[0], MyTriggerTolerance);
                else
                    MyMeasurementManager.Compute(ref mySpatialYCoupledData, SpatialDataX[1] - SpatialDataX[0], SpatialDataX[0], MyTriggerTolerance);

                isNewSpatialAvailable = true;
            }
        }

        /// <summary>
        /// Draws at most once per evaluated frame and only while the buffered spatial selection is
        /// on. The flag is cleared before drawing, and off the UI thread the call blocks until the
        /// dispatcher has drawn.
        /// </summary>
        public virtual void DisplaySpatial()
        {
            if (IsSelectedSpatialBuffered && isNewSpatialAvailable)
            {
                isNewSpatialAvailable = false;

                if (ApplicationWide.AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                    ApplicationWide.AppResources.MyDispatcher.Invoke(new Action(() => DisplayDataOnOscilloscopeRunOnUI()), DispatcherPriority.Normal);
                else
                    DisplayDataOnOscilloscopeRunOnUI();
            }
        }

        /// <summary>
        /// Overridable hooks; the base versions do nothing.
        /// </summary>
        public virtual void ReAllocateDataSpaceForSpatialData() { }

        public virtual void AllocateSpatialResources() { }

        /// <summary>
        /// Replaces a null or non-empty array with an empty one and leaves an already empty one as
        /// it is.
        /// </summary>
        public virtual void ReleaseSpatialResources()
        {
            if (SpatialDataY == null || SpatialDataY.Length != 0)
            {
                SpatialDataY = new double[0];
                mySpatialYCoupledData = new double[0];
            }
        }

        /// <summary>
        /// Clears the AC history: a zeroed array of MeanArrayForACSize slots, the slot counter back
        /// to 0 and the removed offset back to 0.
        /// </summary>
        public virtual void ResetSpatialIndexers() { meanOfPreviousDisplays = new double[AppConstants.MeanArrayForACSize]; meanOfPreviousDisplaysIndex = 0; previousMeanForACCoupling = 0; }

        /// <summary>
        /// Inputs return the x-data of their MyHABIV; other channels return the static shared
        /// array.
        /// </summary>
        public double[] GetSpatialX()
        {
            if (this is Inputs.Input)
                return (this as Inputs.Input).MyHABIV.SpatialXData;
            return SpatialDataX;
        }

        public double[] GetSpatialY()
        {
            return SpatialDataY;
        }
        #endregion

        #region Spectral


        /// <summary>
        /// Picks the spectrum computer by the input's SpectrumComputerIndex, or for operations by
        /// that of their first input, transforms SpectrumData and hands the magnitudes to the
        /// spectral scope. Needs a spectral scope, since MyResults is set on it without a check.
        /// </summary>
        public virtual void EvaluateSpectral()
        {
            FourierTransformLibrary.SpectrumBasedEvaluator theEvaluator = null;

            if (this is Inputs.Input)
                theEvaluator = ApplicationWide.AppResources.MyMainViewModel.MySpectrumComputer.Computers[(this as Inputs.Input).MyHABIV.SpectrumComputerIndex].Evaluator;
            else
                theEvaluator = ApplicationWide.AppResources.MyMainViewModel.MySpectrumComputer.Computers[(this as Operations.Operation).AllInputs[0].MyHABIV.SpectrumComputerIndex].Evaluator;

            theEvaluator.Compute(SpectrumData, false, false);

            MySpectralScope.MyResults = theEvaluator.MagnitudeData;
            isNewSpectrumAvailable = true;
        }

        /// <summary>
        /// The flag is cleared even when the spectral display is off, so a spectrum computed while
        /// hidden is not drawn later.
        /// </summary>
        public virtual void DisplaySpectrum()
        {
            if (isNewSpectrumAvailable)
            {
                isNewSpectrumAvailable = false;
                if (IsSelectedSpectralBuffered)
                    MySpectralScope.DisplayDataRunOnAsync();
            }
        }

        public virtual void ReAllocateDataSpaceForSpectralData() { }

        /// <summary>
        /// Results hold SpectrumHalfSize values and are allocated only while empty; the input
        /// buffer is resized whenever its length differs from SpectrumSize. Operations size both by
        /// their first input.
        /// </summary>
        public virtual void AllocateSpectrumResources()
        {
            Inputs.HorizontalAxisBasedInputVariant habiv = IsInput ? (this as Inputs.Input).MyHABIV : (this as Online.Operations.Operation).AllInputs[0].MyHABIV;

            if (MySpectralScope != null && MySpectralScope.MyResults.Length == 0)
                MySpectralScope.MyResults = new double[habiv.SpectrumHalfSize];

            if (SpectrumData.Length != habiv.SpectrumSize)
                SpectrumData = new double[habiv.SpectrumSize];
        }

        /// <summary>
        /// Frees the spectral arrays only when there is a spectral scope; without one, SpectrumData
        /// is left as it is.
        /// </summary>
        public virtual void ReleaseSpectrumResources()
        {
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

        public virtual void ResetSpectralIndexers() { }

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

        #endregion

        #region ScopeRelated
        private ScopeSettings.SpatialScope _MySpatialScope;
        private ScopeSettings.SpectrumScope _MySpectralScope;
        [NonSerialized]
        private int _MySpectralMinAfterAutoSet;
        [NonSerialized]
        private int _MySpectralMaxAfterAutoSet;

        /// <summary>
        /// AC history state: slot counter, per-frame means and the offset last removed; all three
        /// are reset by ResetSpatialIndexers.
        /// </summary>
        [NonSerialized]
        protected int meanOfPreviousDisplaysIndex = 0;

        [NonSerialized]
        protected double[] meanOfPreviousDisplays;

        [NonSerialized]
        protected double previousMeanForACCoupling = 0;

        /// <summary>
        /// _MyCoupling is the chosen coupling; _MyBufferedCouplingType is the copy that
        /// EvaluateSpatial and AutoSetOscilloscope read, updated only during coupling validation.
        /// </summary>
        [NonSerialized]
        private GeneralItems.Enums.CouplingType _MyBufferedCouplingType;
        [NonSerialized]
        private GeneralItems.Enums.CouplingType _MyCoupling;
        private GeneralItems.Classes.TwoStateSingleSelectableCollection _MyCouplings;

        /// <summary>
        /// Applies a spatial on/off change at once in lock mode or as a queued task otherwise; it
        /// is ignored while isForcedScopesChange is set.
        /// </summary>
        private void MySpatialScope_OnOffChanged(object sender, EventArgs e)
        {
            if (!isForcedScopesChange)
            {
                if (inLockMode)
                    UpdateIsSelectedSpatialBufferedRunInBack();
                else
                    ChangeAsync(Helpers.ChannelAsyncCommands.ChangeSpatialDisplayStatus);
            }
        }

        /// <summary>
        /// Reports the range of the current frame for autoset. Under AC the frame's own mean is
        /// removed, unlike EvaluateSpatial, which uses earlier frames; otherwise min and max come
        /// from mySpatialYCoupledData as last set. Returns false with the range 0 to 1 when there
        /// is no data.
        /// </summary>
        public virtual bool AutoSetOscilloscope(out double min, out double max)
        {
            if (SpatialDataY != null && SpatialDataY.Length != 0)
            {
                if (this is Operations.Operation)
                    mySpatialYCoupledData = SpatialDataY;

                if (MyBufferedCouplingType == GeneralItems.Enums.CouplingType.AC)
                {
                    if (mySpatialYCoupledData == null || mySpatialYCoupledData.Length != SpatialDataY.Length || SpatialDataY == mySpatialYCoupledData)
                        mySpatialYCoupledData = new double[SpatialDataY.Length];

                    double meanForAC = GeneralItems.Methods.GenericMethods.GetMean(SpatialDataY);

                    for (int i = 0; i < SpatialDataY.Length; i++)
                        mySpatialYCoupledData[i] = SpatialDataY[i] - meanForAC;
                }

                GeneralItems.Methods.GenericMethods.GetMinMaxValues(mySpatialYCoupledData, out min, out max);

                return true;
            }
            else
            {
                min = 0; max = 1;
                return false;
            }
        }

        /// <summary>
        /// Splits the ten vertical divisions into equal bands, one per autoset channel, scales this
        /// channel so its range fills its band and centers its mean there, counting bands from the
        /// top. Example: range -1 to 3, two channels, index 1 gives a band of 5 divisions, 0.8 per
        /// division and center position 5 - 2.5 * 3 = -2.5; index 0 gets 2.5.
        /// </summary>
        public void SetOscilloscopeAxisAccordingToAutoSet(double min, double max, int noOfAutoSetSpatialChannels, int indexOfThisInOnChannels)
        {
            double range = max - min;
            double mean = (max + min) / 2;

            double sectionSize = 10.0 / noOfAutoSetSpatialChannels; // in divisions
            double scaleperdiv = range / sectionSize;

            double devisionForEachChannel = sectionSize / 2.0;

            double zeroPosForThis = 5 - devisionForEachChannel * (2 * indexOfThisInOnChannels + 1);

            MySpatialScope.SetDevisionGreaterThanRefContinuous(scaleperdiv);
            MySpatialScope.SetPositionForAutoSet(zeroPosForThis, mean);
        }

        /// <summary>
        /// Draws only when both axes hold data, clearing the plot channel and refilling it with the
        /// x data and the coupled y data; inputs use their own x-data, and errors are logged.
        /// </summary>
        protected void DisplayDataOnOscilloscopeRunOnUI()
        {
            try
            {
                double[] theXData = SpatialDataX;
                if (this is Inputs.Input)
                    theXData = (this as Inputs.Input).MyHABIV.SpatialXData;

                double[] theYData = mySpatialYCoupledData;

                if (theXData.Length != 0 && theYData.Length != 0)
                {
                    MySpatialScope.MyChannel.Data.Clear();
                    MySpatialScope.MyChannel.Data.SetXYData(theXData, theYData);
                }
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        public ScopeSettings.SpatialScope MySpatialScope
        {
            get
            {
                return _MySpatialScope;
            }
            set
            {
                if (_MySpatialScope != value)
                {
                    _MySpatialScope = value;
                    OnPropertyChanged("MySpatialScope");
                }
            }
        }

        public ScopeSettings.SpectrumScope MySpectralScope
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

        /// <summary>
        /// Bin range found by the last spectral autoset in SetSpectrumAxisAccordingToAutoSet.
        /// </summary>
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

        /// <summary>
        /// Applies a spectral on/off change at once in lock mode or as a queued task otherwise; it
        /// is ignored while isForcedScopesChange is set.
        /// </summary>
        private void MySpectralScope_OnOffChanged(object sender, EventArgs e)
        {
            if (!isForcedScopesChange)
            {
                if (inLockMode)
                    UpdateIsSelectedSpectralOrHarmonicRunInBack();
                else
                {
                    ChangeAsync(Helpers.ChannelAsyncCommands.ChangeSpectralOrHarmonicDisplayStatus);
                }
            }
        }

        /// <summary>
        /// Returns the converted min and max of the last spectrum, or false with 0 to 1 when there
        /// is no spectral scope or no results; an exception is logged and also yields the default.
        /// </summary>
        public virtual bool AutoSetSpectrum(out double min, out double max)
        {
            #region Try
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
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
            #endregion

            min = 0; max = 1;
            return false;
        }

        /// <summary>
        /// The min and max arguments are replaced by the scope's converted values, and the band
        /// placement works as in SetOscilloscopeAxisAccordingToAutoSet. This needs a spectral
        /// scope.
        /// </summary>
        public void SetSpectrumAxisAccordingToAutoSet(double min, double max, int noOfAutoSetSpectralChannels, int indexOfThisInOnChannels)
        {
            if (MySpectralScope.MyConvertedResults.Length != 0)
            {
                max = MySpectralScope.MyConvertedMaxValue;
                min = MySpectralScope.MyConvertedMinValue;

                double range = max - min;
                double mean = (max + min) / 2;

                double sectionSize = 10.0 / noOfAutoSetSpectralChannels; // in divisions
                double scaleperdiv = range / sectionSize;

                double devisionForEachChannel = sectionSize / 2.0;

                double zeroPosForThis = 5 - devisionForEachChannel * (2 * indexOfThisInOnChannels + 1);

                MySpectralScope.SetDevisionGreaterThanRefContinuous(scaleperdiv);
                MySpectralScope.SetPositionForAutoSet(zeroPosForThis, mean);

                // The threshold is 1% of the range above the minimum, e.g. min -100 and max 0 give
                // -99; the first bins at or above it, searched from each end, become the min and
                // max bins after autoset.
                double thresholdMarker = 0.01 * range + min;
                MySpectralMinAfterAutoSet = GeneralItems.Methods.GenericMethods.GetFirstEqualOrLargerIndexForward(MySpectralScope.MyConvertedResults, thresholdMarker, 0);
                MySpectralMaxAfterAutoSet = GeneralItems.Methods.GenericMethods.GetFirstEqualOrLargerIndexReverse(MySpectralScope.MyConvertedResults, thresholdMarker, MySpectralScope.MyConvertedResults.Length - 1);
            }

            else
            {
                // With no results, max -1 and min equal to the sampling rate mark an empty,
                // inverted band. Operations use the sampling rate of their first input.
                MySpectralMaxAfterAutoSet = -1;
                MySpectralMinAfterAutoSet = (int)(IsInput ? (this as Online.Inputs.Input).MyHABIV : (this as Online.Operations.Operation).AllInputs[0].MyHABIV).DecimalSamplingRate;
            }
        }


        public GeneralItems.Enums.CouplingType MyBufferedCouplingType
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

        /// <summary>
        /// Set only from the coupling selection; it updates the buffered copy at once in lock mode
        /// or through a queued ChangeCoupling task.
        /// </summary>
        public GeneralItems.Enums.CouplingType MyCoupling
        {
            get
            {
                return _MyCoupling;
            }

            private set
            {
                _MyCoupling = value;
                if (inLockMode)
                    ValidateCouplingRunInBack();
                else
                    ChangeAsync(Helpers.ChannelAsyncCommands.ChangeCoupling);
            }
        }

        public GeneralItems.Classes.TwoStateSingleSelectableCollection MyCouplings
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
        /// A cleared selection changes nothing. After the local update the index is pushed to the
        /// group unless the channel has none or OverrideChangeNotificationForGroups is set.
        /// </summary>
        private void MyCouplings_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyCouplings.MySelectedItem != null)
            {
                MyCoupling = (MyCouplings.MySelectedItem as Coupling).MyCouplingType;

                if (OverrideChangeNotificationForGroups || _MyChannelGroup == null)
                    return;

                _MyChannelGroup.UpdateCoupling(MyCouplings.MySelectedIndex);
            }
        }

        /// <summary>
        /// When true, coupling selection changes stay local and are not forwarded to the group.
        /// </summary>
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
        /// Swaps the buffered coupling under LockChanges between DisableSpatialBoth and
        /// EnableSpatialBoth.
        /// </summary>
        private void UpdateCouplingRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                ApplicationWide.AppResources.DisableSpatialBoth();
                MyBufferedCouplingType = MyCoupling;
                ApplicationWide.AppResources.EnableSpatialBoth();
            }
        }
        private void ValidateCouplingRunInBack()
        {
            MyBufferedCouplingType = MyCoupling;
        }
        #endregion

        #region Usage info and tracking info
        [NonSerialized]
        private bool _IsUsed = false;
        /// <summary>
        /// UsageChanged fires only on a real change.
        /// </summary>
        public bool IsUsed
        {
            get
            {
                return _IsUsed;
            }
            set
            {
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

        /// <summary>
        /// Raised as the last step of Dispose.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> Disposing;
        protected void OnDisposing()
        {
            EventHandler<EventArgs> ev = Disposing;
            if (ev != null)
                ev(this, null);
        }

        #endregion

        #region CursorHandler
        private ChannelCurorResults _SpatialCursorResults;
        public ChannelCurorResults SpatialCursorResults
        {
            get
            {
                return _SpatialCursorResults;
            }
            set
            {
                _SpatialCursorResults = value;
                OnPropertyChanged("SpatialCursorResults");
            }
        }

        /// <summary>
        /// Converts cursor positions from x units to fractional sample indices and passes them with
        /// the coupled data to the cursor results. The static x-axis is used when it holds data,
        /// otherwise the input's or the first input's. Example: x starting at 0 with 0.001 spacing
        /// turns p1 = 0.005 into index 5. At least two x values are needed.
        /// </summary>
        public void UpdateSpatialCursors(double p1, double p2)
        {
            try
            {
                double[] theXData = null;

                if (SpatialDataX != null && SpatialDataX.Length != 0)
                    theXData = SpatialDataX;

                else if (this is Online.Inputs.Input)
                    theXData = (this as Online.Inputs.Input).MyHABIV.SpatialXData;

                else
                    theXData = (this as Online.Operations.Operation).AllInputs[0].MyHABIV.SpatialXData;

                if (theXData != null && theXData.Length > 1)
                {

                    double sampleSpacing = theXData[1] - theXData[0];
                    double start = (p1 - theXData[0]) / sampleSpacing;
                    double stop = (p2 - theXData[0]) / sampleSpacing;
                    SpatialCursorResults.GetCursorInfo(start, stop, mySpatialYCoupledData, 0);
                }
            }
            catch (Exception exc)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }
        #endregion

        #region Slider Available Functions
        [field: NonSerialized]
        GeneralItems.Classes.DelegateCommandManual<object> _SelectOscilloscopeCmd;
        [field: NonSerialized]
        GeneralItems.Classes.DelegateCommandManual<object> _SelectSpectrumCmd;

        public GeneralItems.Classes.DelegateCommandManual<object> SelectOscilloscopeCmd { get { return _SelectOscilloscopeCmd; } set { _SelectOscilloscopeCmd = value; } }
        public GeneralItems.Classes.DelegateCommandManual<object> SelectSpectrumCmd { get { return _SelectSpectrumCmd; } set { _SelectSpectrumCmd = value; } }

        /// <summary>
        /// Both commands can always execute; CanExecuteChanged is raised once so bound controls
        /// enable.
        /// </summary>
        private void InitializeSliderSelection()
        {
            SelectOscilloscopeCmd = new GeneralItems.Classes.DelegateCommandManual<object>(SelectOscilloscope_Execute, True_CanExecute);
            SelectSpectrumCmd = new GeneralItems.Classes.DelegateCommandManual<object>(SelectSpectrum_Execute, True_CanExecute);

            SelectOscilloscopeCmd.OnCanExecuteChanged();
            SelectSpectrumCmd.OnCanExecuteChanged();
        }

        private bool True_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Makes this the selected channel, selects item 0 of TypeOfScopes and marks the channel's
        /// group as temporarily selected; the channel must belong to a group here.
        /// </summary>
        private void SelectOscilloscope_Execute(object obj)
        {
            AppResources.MyMainViewModel.MyChannelManager.SelectedChannel = this;
            AppResources.MyMainViewModel.TypeOfScopes.MyItems[0].IsSelectedItem = true;
            AppResources.MyMainViewModel.MyChannelManager.SelectedChannel.MyChannelGroup.IsTemporarySelected = true;
        }

        /// <summary>
        /// Same as SelectOscilloscope_Execute but selects item 1 of TypeOfScopes.
        /// </summary>
        private void SelectSpectrum_Execute(object obj)
        {
            AppResources.MyMainViewModel.MyChannelManager.SelectedChannel = this;
            AppResources.MyMainViewModel.TypeOfScopes.MyItems[1].IsSelectedItem = true;
            AppResources.MyMainViewModel.MyChannelManager.SelectedChannel.MyChannelGroup.IsTemporarySelected = true;
        }
        #endregion

        /// <summary>
        /// Passes the min and max of the last evaluated frame together with the zoom box to the
        /// spatial scope.
        /// </summary>
        public void AdjustForZoomRegionSpatial(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            MySpatialScope.AdjustForZoomRegionContinuous(MinSpatialDisplayedValue, MaxSpatialDisplayedValue,
                yMin, yMax, zoomOperation);
        }

        /// <summary>
        /// Spectral zoom and undo do nothing without a spectral scope.
        /// </summary>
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

        #region Group Related
        [NonSerialized]
        private Grouping.ChannelGroup _MyChannelGroup;
        [NonSerialized]
        private Grouping.Interfaces.IChannelGroup _GroupInterface;

        /// <summary>
        /// Leaves the old group before joining the new one and keeps GroupInterface pointing at the
        /// same group; assigning null only leaves.
        /// </summary>
        public Grouping.ChannelGroup MyChannelGroup
        {
            get
            {
                return _MyChannelGroup;
            }
            set
            {
                if (_MyChannelGroup != value)
                {
                    //new group assignment

                    if (_MyChannelGroup != null)
                        _MyChannelGroup.RemoveItemFromGroup(this);

                    _MyChannelGroup = value;

                    if (_MyChannelGroup != null)
                        _MyChannelGroup.AddItemToGroup(this);

                    _GroupInterface = _MyChannelGroup;
                    OnPropertyChanged("MyChannelGroup");
                }
            }
        }

        public Grouping.Interfaces.IChannelGroup GroupInterface
        {
            get
            {
                return _GroupInterface;
            }
            set
            {
                if (_GroupInterface != value)
                {
                    _GroupInterface = value;
                    OnPropertyChanged("GroupInterface");
                }
            }
        }

        /// <summary>
        /// Expose the scopes through the group member interface; the spectral one is null when the
        /// channel has no spectral scope.
        /// </summary>
        public Grouping.Interfaces.IGroupMemberScope MySpatialScopeGroupMember
        {
            get
            {
                return _MySpatialScope;
            }
        }

        public Grouping.Interfaces.IGroupMemberScope MySpectralScopeGroupMember
        {
            get
            {
                return _MySpectralScope;
            }
        }
        #endregion


        #region Zooming
        [field: NonSerialized]
        public event EventHandler<EventArgs> MinMaxLimitChanged;
        protected void OnMinMaxLimitChanged()
        {
            EventHandler<EventArgs> ev = MinMaxLimitChanged;
            if (ev != null)
                ev(this, null);
        }


        /// <summary>
        /// Y limits handed to the scopes when validating divisions and when validating the spectral
        /// scope.
        /// </summary>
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
        /// Off the application dispatcher's thread it reschedules itself there at Background
        /// priority and returns, so worker callers continue before the scopes are updated.
        /// </summary>
        protected virtual void UpdateMinandMax()
        {
            if (System.Windows.Threading.Dispatcher.FromThread(System.Threading.Thread.CurrentThread) != System.Windows.Application.Current.Dispatcher)
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new EmptyDelegate(UpdateMinandMax), DispatcherPriority.Background);
                return;
            }
            else
                UpdateMinMaxForScopesRunOnUI();
        }

        /// <summary>
        /// Also updates the stored spectral scope, so an operation without a current spectral scope
        /// still keeps its limits.
        /// </summary>
        private void UpdateMinMaxForScopesRunOnUI()
        {
            if (MySpatialScope != null)
                MySpatialScope.ValidateMinMaxLimitForDivisions(MyUsedMinLimit, MyUsedMaxLimit);
            if (_storedForOperationSpectrum != null)
                _storedForOperationSpectrum.ValidateMinMaxLimitForDivisions(MyUsedMinLimit, MyUsedMaxLimit);
        }
        #endregion

        private delegate void EmptyDelegate();
        protected delegate void MyDelegate();
    }
}
