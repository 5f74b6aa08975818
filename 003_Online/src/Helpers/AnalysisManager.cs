/*
 * Drives the harmonic analysis view. It owns two scopes, one plotting harmonic amplitudes by order
 * and one previewing the raw samples, along with the measurement set, the unit, display-form and
 * fundamental-mode selections, and the harmonics table. Compute requests, unit and range changes
 * and scope resizes go through ChangeAsync, which runs the work on a pool thread where each
 * command's method takes BasicFlagsAndLocks.LockChanges. An analysis picks a power-of-two buffer
 * size from the selected channel's data rate and waits for acquisition to fill that buffer. It
 * then runs a SpectrumComputerVM, converts the amplitudes to the chosen unit and pushes them to
 * the table and plot through AppResources.MyDispatcher. Zoom, pan and keyboard handling on the
 * preview scope keep the last visible sample and value ranges in fields, so each step is applied
 * relative to them and recorded in the zooming history for undo.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using GeneralItems.Classes;
using Measurements.Interfaces;
using GeneralItems.IxvotixWrappers;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.Interfaces;
using SharedOnlineAndViewer.SingleInstance;
using Ixvotix.PlotLab;
using Online.ApplicationWide;
using Online.Channels;
using Online.Inputs;
using Online.Operations;
using GeneralItems.Methods;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Measurements.Components.SingleChannel;
using Measurements.Components.SingleChannel.BaseClass;
using Zooming.Enums;
using Zooming.Helpers;
using Zooming.Interfaces;
using GeneralItems.FlagsAndLocks;
using FourierTransformLibrary;
using Online.ScopeSettings;

namespace Online.Helpers
{
    /// <summary>
    /// Only fields without NonSerialized are persisted: the shared spectrum scope settings, the
    /// unit and fundamental-mode collections, the harmonic order range and the frequency range.
    /// Everything else is rebuilt by the constructor, and DeSerialize copies the persisted settings
    /// from a stored instance into a freshly built one.
    /// </summary>
    [Serializable]
    public class AnalysisManager: BindableBase, IDisposable, IHarmonicAndSpectrumScopeContainer, IZoomContainer
    {
        [NonSerialized]
        private AppResources myAppResources;

        [NonSerialized]
        private MainViewModelMulti mainViewModel;

        [NonSerialized]
        private uint availableHarmonics;

        [NonSerialized]
        private ObservableCollection<Input> inputs;

        /// <summary>
        /// Read from the channel manager on every access rather than cached, so it always reflects
        /// the currently connected channels.
        /// </summary>
        public ObservableCollection<Channel> MyChannels
        {
            get
            {
                return AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels;
            }
        }


        [NonSerialized]
        private Channel _MyBufferedSelectedChannel;
        /// <summary>
        /// Snapshot of the channel chosen for analysis, taken at the start of AnalyzeSynched.
        /// StartAnalysis and the preview hover label read this snapshot rather than the channel
        /// manager's live selection, so changing the selection afterwards does not relabel or
        /// recolour a finished result.
        /// </summary>
        public Channel MyBufferedSelectedChannel
        {
            get { return _MyBufferedSelectedChannel; }
            set
            {
                _MyBufferedSelectedChannel = value;
                OnPropertyChanged("MyBufferedSelectedChannel");
            }
        }


        private SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicsScope;
        public SharedSpectrumHarmonicScope MySharedSpectrumHarmonicScope
        {
            get { return _MySharedSpectrumHarmonicsScope; }
            set
            {
                _MySharedSpectrumHarmonicsScope = value;
                OnPropertyChanged("MySharedSpectrumHarmonicScope");
            }
        }


        /// <summary>
        /// Initialization order matters. The harmonics list must exist before SetHarmonicOnUI runs.
        /// The scopes, axes and channels must exist before InitializeRange, because its
        /// SetLimitsRunOnUI writes to harmonicsXAxis and myHarmonicsChannel and reads the harmonic
        /// scope width. Any exception is logged, and the constructor then returns with only the
        /// steps before the failure done.
        /// </summary>
        public AnalysisManager(AppResources myAppResources)
        {
            try
            {
                this.myAppResources = myAppResources;
                mainViewModel = AppResources.MyMainViewModel;
                InitializeTabularViewModel();
                InitializeIxvotixScope();
                InitializeYAxis();
                InitializeXAxis();
                InitializeChannel();
                InitializeRange();
                InitializeDisplayForms();
                InitializeMeasurements();
                InitializeFundamentalSelection();
                MySharedSpectrumHarmonicScope = new SharedSpectrumHarmonicScope();
                // Theme colours are applied only after the scopes, axes and channels above have
                // been created, since the colour view model works on the finished scopes.
                mainViewModel.MyColorThemeVM.AdjustScopeColors(_MyHarmonicScope, false);
                mainViewModel.MyColorThemeVM.AdjustScopeColors(_MyPreviewScope, false);
                InitializeUnits();
                InitializeCommands();
                InititalizeScopeDragFunctionality();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Copies the persisted settings from a stored instance into this one. A null source resets
        /// the units, the shared scope settings, the fundamental mode and the frequency range to
        /// their defaults and makes every harmonic visible. Harmonic visibility and the order range
        /// are taken from the source only when it carries a unit collection; otherwise every
        /// harmonic is shown.
        /// </summary>
        public void DeSerialize(AnalysisManager source)
        {
            try
            {
                if (source != null)
                {
                    MyHarmonicUnits.DeSerialize(source.MyHarmonicUnits);
                    if (source.MyHarmonicUnits != null)
                    {
                        if (source.allHarmonics != null)
                        {
                            for (int i = 0; i < allHarmonics.Count; i++)
                                allHarmonics[i].IsVisible = source.allHarmonics[i].IsVisible;
                        }
                        if (source.MyRange != null)
                        {
                            MyRange.MyMin = source.MyRange.MyMin;
                            MyRange.MyMax = source.MyRange.MyMax;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < allHarmonics.Count; i++)
                            allHarmonics[i].IsVisible = true;
                    }
                    MySharedSpectrumHarmonicScope.DeSerialize(source.MySharedSpectrumHarmonicScope);
                    FundamentalModes.DeSerialize(source.FundamentalModes);
                    FrequencyRange.DeSerialize(source.FrequencyRange);
                }
                else
                {
                    MyHarmonicUnits.DeSerialize((TwoStateSingleSelectableCollection)null);
                    for (int i = 0; i < allHarmonics.Count; i++)
                        allHarmonics[i].IsVisible = true;
                    MySharedSpectrumHarmonicScope.DeSerialize(null);
                    FundamentalModes.DeSerialize((TwoStateSingleSelectableCollection)null);
                    FrequencyRange.DeSerialize((RangeDouble)null);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
            // Runs even when restoring threw, so the table and MyRangeDiff match whatever range
            // and visibility ended up set. For example, a range of 3..7 gives a MyRangeDiff of 5.
            SetHarmonicOnUI();
            MyRangeDiff = MyRange.MyMax - MyRange.MyMin + 1;
        }


        [NonSerialized]
        private DelegateCommandManual<object> _ComputeCommand;
        public DelegateCommandManual<object> ComputeCommand
        {
            get { return _ComputeCommand; }
            set { _ComputeCommand = value; }
        }

        private bool ComputeCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// An analysis can always be requested. The work itself runs on a pool thread through
        /// ChangeAsync, so the UI thread returns at once.
        /// </summary>
        private void ComputeCommand_Execute(object obj)
        {
            ChangeAsync(AnalysisManagerAsyncCommands.Analyze);
        }

        private void InitializeCommands()
        {
            // CanExecuteChanged is raised once at creation so that bound controls query the
            // always-true CanExecute.
            ComputeCommand = new DelegateCommandManual<object>(ComputeCommand_Execute, ComputeCommand_CanExecute);
            ComputeCommand.OnCanExecuteChanged();
        }

        


        private bool _IsHarmonicsViewed;
        /// <summary>
        /// The setter ignores unchanged values. A real change toggles the harmonic scope's Visible
        /// flag on the UI thread, then notifies.
        /// </summary>
        public bool IsHarmonicsViewed
        {
            get { return _IsHarmonicsViewed; }
            set 
            {
                if (_IsHarmonicsViewed != value)
                {
                    _IsHarmonicsViewed = value;
                    UpdateHarmonicsViewablity();
                    OnPropertyChanged("IsHarmonicsViewed");
                }
            }
        }


        /// <summary>
        /// Runs the update directly when already on the application dispatcher's thread. Otherwise
        /// it queues the update with BeginInvoke, which returns without waiting, so a background
        /// caller is not blocked by the UI.
        /// </summary>
        void UpdateHarmonicsViewablity()
        {
            if (Dispatcher.CurrentDispatcher == AppResources.MyDispatcher)
                UpdateHarmonicsViewablityUI();
            else
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(UpdateHarmonicsViewablityUI));
        }


        void UpdateHarmonicsViewablityUI()
        {
            try
            {
                _MyHarmonicScope.Visible = _IsHarmonicsViewed;
            }
            catch (Exception err)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err);
            }
        }


        /// <summary>
        /// Raw harmonic amplitudes from the last analysis, where index 0 is order 1.
        /// myConvertedResults holds the same values in the selected unit and feeds the table, the
        /// plot and the Y-axis scaling.
        /// </summary>
        [NonSerialized]
        double[] myResults = new double[0];

        [NonSerialized]
        double[] myConvertedResults = new double[0];

        [NonSerialized]
        private HarmonicsUnitType _MyHarmonicUnit;
        public HarmonicsUnitType MyHarmonicUnit
        {
            get { return _MyHarmonicUnit; }
            set
            {
                _MyHarmonicUnit = value;
                OnPropertyChanged("MyHarmonicUnit");
            }
        }



        /// <summary>
        /// Persisted unit choice. Its selection handler keeps MyHarmonicUnit in step and triggers
        /// reconversion of existing results.
        /// </summary>
        private TwoStateSingleSelectableCollection _MyHarmonicUnits;
        public TwoStateSingleSelectableCollection MyHarmonicUnits
        {
            get { return _MyHarmonicUnits; }
            set
            {
                _MyHarmonicUnits = value;
                OnPropertyChanged("MyHarmonicUnits");
            }
        }

        /// <summary>
        /// Offers volts, percentage and decibel. The selection handler is attached before the items
        /// are added, so the handler reports any selection that happens while items are being
        /// added.
        /// </summary>
        private void InitializeUnits()
        {
            MyHarmonicUnits = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyHarmonicUnits.SelectionUpdated += MyHarmonicUnits_SelectionUpdated;
            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.Volts });
            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.Percentage });
            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.Decibel });
        }

        /// <summary>
        /// MyHarmonicUnit is updated even while an analysis is running, but reconversion is queued
        /// only when not busy. A running analysis converts with whatever MyHarmonicUnit holds at
        /// the moment its SetData runs.
        /// </summary>
        void MyHarmonicUnits_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyHarmonicUnits.MySelectedItem != null)
                MyHarmonicUnit = (MyHarmonicUnits.MySelectedItem as HarmonicsUnit).MyUnit;
            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.UnitsChanged);
        }

        /// <summary>
        /// Re-runs SetData under the change lock so that reconversion cannot interleave with an
        /// analysis or range update that works on the same result arrays and harmonic list.
        /// </summary>
        private void SetHarmonicUnitsAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                SetData();
            }
        }



        [NonSerialized]
        private HarmonicsDisplayFormType _MyDisplayForm;
        public HarmonicsDisplayFormType MyDisplayForm
        {
            get { return _MyDisplayForm; }
            set
            {
                _MyDisplayForm = value;
            }
        }


        private TwoStateSingleSelectableCollection _MyDisplayForms;
        public TwoStateSingleSelectableCollection MyDisplayForms
        {
            get { return _MyDisplayForms; }
            set
            {
                _MyDisplayForms = value;
                OnPropertyChanged("MyDisplayForms");
            }
        }


        void MyDisplayForms_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyDisplayForms.MySelectedItem != null)
                MyDisplayForm = (MyDisplayForms.MySelectedItem as HarmonicDisplayForm).MyForm;
        }


        /// <summary>
        /// Theoretical is selected and copied into MyDisplayForm before the handler is attached, so
        /// the initial value is set directly and not through the handler.
        /// </summary>
        private void InitializeDisplayForms()
        {
            MyDisplayForms = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDisplayForms.AddItem(new HarmonicDisplayForm() { MyForm = HarmonicsDisplayFormType.Theoretical });
            MyDisplayForms.AddItem(new HarmonicDisplayForm() { MyForm = HarmonicsDisplayFormType.Magnitude });
            MyDisplayForms.MyItems[0].IsSelected = true;
            MyDisplayForm = (MyDisplayForms.MyItems[0] as HarmonicDisplayForm).MyForm;
            MyDisplayForms.SelectionUpdated += MyDisplayForms_SelectionUpdated; ;
        }


        [NonSerialized]
        private ObservableCollection<HarmonicViewModel> _MyObservableResults;
        public ObservableCollection<HarmonicViewModel> MyObservableResults
        {
            get { return _MyObservableResults; }
            set 
            {
                _MyObservableResults = value;
                OnPropertyChanged("MyObservableResults");
            }
        }

        [NonSerialized]
        List<HarmonicViewModel> allHarmonics = new List<HarmonicViewModel>();


        /// <summary>
        /// All harmonics start visible and not computed, so the table initially lists every order
        /// without values.
        /// </summary>
        private void InitializeTabularViewModel()
        {
            MyObservableResults = new ObservableCollection<HarmonicViewModel>();
            for (int i = 0; i < AppConstants.MaxNoOfHarmonics; i++)
            {
                allHarmonics.Add(new HarmonicViewModel() { IsComputed = false, IsVisible = true, MyOrder = i+1 });
            }
            SetHarmonicOnUI();
        }

        /// <summary>
        /// Rebuilds the bound collection from scratch in order of increasing order number. It
        /// changes an ObservableCollection bound to the UI, so SetData and SetLimitsRunInBack
        /// marshal to the dispatcher before calling it.
        /// </summary>
        private void SetHarmonicOnUI()
        {
            MyObservableResults.Clear();
            for (int i = 0; i < allHarmonics.Count; i++)
            {
                if (allHarmonics[i].IsVisible)
                    MyObservableResults.Add(allHarmonics[i]);
            }
        }


        [NonSerialized]
        private ObservableCollection<Measurement> _MyMeasurements;
        public ObservableCollection<Measurement> MyMeasurements
        {
            get { return _MyMeasurements; }
            set
            {
                _MyMeasurements = value;
                OnPropertyChanged("MyMeasurements");
            }
        }


        /// <summary>
        /// Container and BackupContainer are both set to the analysed channel in StartAnalysis.
        /// Container raises a change notification; BackupContainer does not.
        /// </summary>
        [NonSerialized]
        IMeasurementContainer _BackupContainer;
        public IMeasurementContainer BackupContainer
        {
            get { return _BackupContainer; }
            set { _BackupContainer = value; }
        }

        [NonSerialized]
        IMeasurementContainer _Container;
        public IMeasurementContainer Container
        {
            get { return _Container; }
            set 
            { 
                _Container = value;
                OnPropertyChanged("Container");
            }
        }



        [NonSerialized]
        private Freq _MyFrequency;
        public Freq MyFrequency
        {
            get { return _MyFrequency; }
            set
            {
                _MyFrequency = value;
                OnPropertyChanged("MyFrequency");
            }
        }


        [NonSerialized]
        private Period _MyPeriod;
        public Period MyPeriod
        {
            get { return _MyPeriod; }
            set
            {
                _MyPeriod = value;
                OnPropertyChanged("MyPeriod");
            }
        }


        [NonSerialized]
        private THD _MyTHD;
        public THD MyTHD
        {
            get { return _MyTHD; }
            set 
            { 
                _MyTHD = value;
                OnPropertyChanged("MyTHD");
            }
        }


        [NonSerialized]
        private THDN _MyTHDN;
        public THDN MyTHDN
        {
            get { return _MyTHDN; }
            set
            {
                _MyTHDN = value;
                OnPropertyChanged("MyTHDN");
            }
        }



        [NonSerialized]
        private SINAD _MySINAD;
        public SINAD MySINAD
        {
            get { return _MySINAD; }
            set
            {
                _MySINAD = value;
                OnPropertyChanged("MySINAD");
            }
        }


        [NonSerialized]
        private SNR _MySNR;
        public SNR MySNR
        {
            get { return _MySNR; }
            set
            {
                _MySNR = value;
                OnPropertyChanged("MySNR");
            }
        }




        /// <summary>
        /// Every measurement is flagged IsRequired. Frequency, period, THD and THD+N get unit
        /// strings, while SINAD and SNR get none here. MyMeasurements lists them in the order
        /// frequency, period, THD, THD+N, SINAD, SNR, and GetSpectrumResults fills their values
        /// after each analysis.
        /// </summary>
        void InitializeMeasurements()
        {
            MyFrequency = new Freq() { MyUnit = "Hz", IsRequired = true };
            MyPeriod = new Period() { MyUnit = "s", IsRequired = true };
            MyTHD = new THD() { MyUnit = "%", IsRequired = true };
            MyTHDN = new THDN() { MyUnit = "%", IsRequired = true };
            MySINAD = new SINAD() { IsRequired = true };
            MySNR = new SNR() { IsRequired = true };

            MyMeasurements = new ObservableCollection<Measurement>();
            MyMeasurements.Add(MyFrequency);
            MyMeasurements.Add(MyPeriod);
            MyMeasurements.Add(MyTHD);
            MyMeasurements.Add(MyTHDN);
            MyMeasurements.Add(MySINAD);
            MyMeasurements.Add(MySNR);
        }



        #region Ixvotix Scope


        [NonSerialized]
        private Scope _MyFFTScope;
        public Scope MyFFTScope
        {
            get { return _MyFFTScope; }
            set
            {
                _MyFFTScope = value;
            }
        }

        [NonSerialized]
        private Scope _MyHarmonicScope;
        public Scope MyHarmonicScope
        {
            get { return _MyHarmonicScope; }
            set { _MyHarmonicScope = value; }
        }


        [NonSerialized]
        private Scope _MyPreviewScope;
        public Scope MyPreviewScope
        {
            get { return _MyPreviewScope; }
            set
            {
                _MyPreviewScope = value;
            }
        }


        /// <summary>
        /// Both scopes get the same grid box counts, and label control 0 of each is retitled. The
        /// preview scope keeps only mouse zooming; wheel and keyboard zoom are turned off because
        /// this class handles the wheel and arrow keys for panning. Its ZoomChanged event is
        /// intercepted so that zoom ranges are recomputed here.
        /// </summary>
        void InitializeIxvotixScope()
        {
            MyHarmonicScope = new Scope();
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyHarmonicScope, AppConstants.NoOfXAxisBoxes, AppConstants.NoOfYAxisBoxes);
            (MyHarmonicScope.Controls[0] as Label).Text = "Harmonics";
            MyHarmonicScope.SizeChanged += MyHarmonicsScope_SizeChanged;


            MyPreviewScope = new Scope();
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyPreviewScope, AppConstants.NoOfXAxisBoxes, AppConstants.NoOfYAxisBoxes);
            (MyPreviewScope.Controls[0] as Label).Text = "Data";

            MyPreviewScope.Zooming.MouseWheelEnabled = false;
            MyPreviewScope.Zooming.KeyboardZoom = false;
            MyPreviewScope.Zooming.MouseZoom = true;
            MyPreviewScope.ShowFocus = false;
            MyPreviewScope.Zooming.HoldOnZoom = false;
            MyPreviewScope.Zooming.HoldWhileZooming = false;


            MyPreviewScope.CustomMouseHitLabel += MyPreviewScope_CustomMouseHitLabel;
            MyPreviewScope.ZoomChanged += MyPreviewScope_ZoomChanged;

            // The preview scope is registered with the channel width view model, so channel width
            // settings from there apply to it as well.
            AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(MyPreviewScope);
        }

        /// <summary>
        /// Every zoom made on the preview goes through ZoomToLocationAsync, which may undo the
        /// scope's own zoom and apply a recomputed range.
        /// </summary>
        void MyPreviewScope_ZoomChanged(object Sender, ZoomChangedEventArgs Args)
        {
            ZoomToLocationAsync(Args);
        }

        /// <summary>
        /// Converts the hovered X value, a sample index, to seconds using the snapshot channel's
        /// sampling rate. An operation uses its first input's rate, and any other channel type uses
        /// 1, leaving X unscaled. For example, index 2000 at 1000 samples per second reads "time: 2
        /// s". Only inputs supply a value unit; for other channels the value is shown without one.
        /// </summary>
        void MyPreviewScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
        {
            try
            {
                if (_MyBufferedSelectedChannel != null)
                {
                    double samplingFreq = MyBufferedSelectedChannel is Input ? (MyBufferedSelectedChannel as Input).MyHABIV.DoubleSamplingRate : (MyBufferedSelectedChannel is Operation ? (MyBufferedSelectedChannel as Operation).AllInputs[0].MyHABIV.DoubleSamplingRate : 1);
                    string myUnits = MyBufferedSelectedChannel is Input ? (MyBufferedSelectedChannel as Input).MyUnits : string.Empty;
                    Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat("time: ", "s", (Args.XValue / samplingFreq), 3) + ", " +
                                     Environment.NewLine +
                                     GenericMethods.FormatDoublePrePostFormat("value: ", myUnits, Args.YValue, 3);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// A resize recomputes the harmonic symbol width, unless an analysis is running, in which
        /// case the resize is ignored.
        /// </summary>
        void MyHarmonicsScope_SizeChanged(object sender, EventArgs e)
        {
            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.ChangeScopeSize);
        }
        #endregion


        #region some computation data
        /// <summary>
        /// Buffer sizing set by EvaluateNewOrder: bufferedOrder is log2 of bufferedSize,
        /// bufferedHalfSize is half of it, and the selected input's data rate is kept as both a
        /// double and a decimal.
        /// </summary>
        [NonSerialized]
        uint bufferedOrder;

        [NonSerialized]
        public int bufferedSize;

        [NonSerialized]
        int bufferedHalfSize;

        [NonSerialized]
        double bufferedDataRateDouble;

        [NonSerialized]
        decimal bufferedDataRateDecimal;

        [NonSerialized]
        SpectrumComputerVM spectrumComputer;

        /// <summary>
        /// Created for each analysis using the window type from the shared scope settings and the
        /// order and data rate found by EvaluateNewOrder. It must exist before StartAnalysis;
        /// ClearSpectrumComputer disposes it right after.
        /// </summary>
        void InitializeSpectumComputer()
        {
            spectrumComputer = new SpectrumComputerVM(MySharedSpectrumHarmonicScope.MyWindowType, 1, bufferedOrder, 49, bufferedDataRateDouble);
        }

        void ClearSpectrumComputer()
        {
            spectrumComputer.Dispose();
            spectrumComputer = null;
        }


        /// <summary>
        /// Visible harmonic orders, 1-based and inclusive, starting as 1..MaxNoOfHarmonics. Code
        /// that indexes allHarmonics or the results subtracts 1, so orders 3..7 map to indices
        /// 2..6.
        /// </summary>
        private RangeInt _MyRange;
        public RangeInt MyRange
        {
            get { return _MyRange; }
            set { _MyRange = value; 
                  OnPropertyChanged("MyRange");
            }
        }

        [NonSerialized]
        private int _MyRangeDiff;
        /// <summary>
        /// Number of orders in MyRange, computed as MyMax - MyMin + 1; for example 3..7 gives 5.
        /// </summary>
        public int MyRangeDiff
        {
            get { return _MyRangeDiff; }
            set { _MyRangeDiff = value;
            OnPropertyChanged("MyRangeDiff");
            }
        }


        private TwoStateSingleSelectableCollection _FundamentalModes;
        public TwoStateSingleSelectableCollection FundamentalModes
        {
            get { return _FundamentalModes; }
            set
            {
                _FundamentalModes = value;
                OnPropertyChanged("FundamentalModes");
            }
        }

        [NonSerialized]
        private FundamentalSelectionModeTypes _FundamentalMode;
        public FundamentalSelectionModeTypes FundamentalMode
        {
            get { return _FundamentalMode; }
            set
            {
                _FundamentalMode = value;
            }
        }

        /// <summary>
        /// Passed to the evaluator as its minimum and maximum frequency in StartAnalysis. It is
        /// editable only while the range-based fundamental mode is selected.
        /// </summary>
        private RangeDouble _FrequencyRange;
        public RangeDouble FrequencyRange
        {
            get { return _FrequencyRange; }
            set
            {
                _FrequencyRange = value;
                OnPropertyChanged("FrequencyRange");
            }
        }

        [NonSerialized]
        bool _IsRangeEnabled;
        public bool IsRangeEnabled
        {
            get { return _IsRangeEnabled; }
            set
            {
                _IsRangeEnabled = value;
                OnPropertyChanged("IsRangeEnabled");
            }
        }

        /// <summary>
        /// SetLimitsRunOnUI(0, 49) runs directly on the constructing thread. It frames the harmonic
        /// X axis for indices 0..49, which is 0.5..50.5 or orders 1..50, and sets the symbol width
        /// for 50 orders. The Y axis stays untouched because there are no results yet.
        /// </summary>
        void InitializeRange()
        {
            MyRange = new RangeInt(1, AppConstants.MaxNoOfHarmonics);
            MyRange.MinMaxChanged += MyRange_MinMaxChanged;
            SetLimitsRunOnUI(0, 49);
        }

        /// <summary>
        /// MyRangeDiff updates even while busy; only the table and axis refresh is skipped then.
        /// </summary>
        void MyRange_MinMaxChanged(object sender, EventArgs e)
        {
            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.SetLimits);
            MyRangeDiff = MyRange.MyMax - MyRange.MyMin + 1;
        }

        void InitializeFundamentalSelection()
        {
            FrequencyRange = new GeneralItems.Classes.RangeDouble();

            FundamentalModes = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            FundamentalModes.SelectionUpdated += FundamentalModes_SelectionUpdated;
            FundamentalModes.AddItem(new FundamentalSelectionModes() { Mode = FourierTransformLibrary.FundamentalSelectionModeTypes.MaxPower, MyName = "Fundamental has the maximum power" });
            FundamentalModes.AddItem(new FundamentalSelectionModes() { Mode = FourierTransformLibrary.FundamentalSelectionModeTypes.RangeBased, MyName = "Fundamental range is known" });
        }

        /// <summary>
        /// Switching to range-based mode enables the frequency range input; max-power mode disables
        /// it.
        /// </summary>
        void FundamentalModes_SelectionUpdated(object sender, EventArgs e)
        {
            FundamentalMode = (FundamentalModes.MySelectedItem as FundamentalSelectionModes).Mode;
            IsRangeEnabled = FundamentalMode == FourierTransformLibrary.FundamentalSelectionModeTypes.RangeBased;
        }




        /// <summary>
        /// Handles to the scope channels and axes created by the Initialize methods. The preview
        /// has two X axes: previewXAxis counts samples and carries the data, and
        /// previewDisplayedXAxis shows the same span in seconds.
        /// </summary>
        [NonSerialized]
        ScopeChannel myHarmonicsChannel;

        [NonSerialized]
        ScopeChannel myPreviewChannel;

        [NonSerialized]
        AdditionalScopeYAxis harmonicsYAxis;

        [NonSerialized]
        AdditionalScopeYAxis previewYAxis;

        [NonSerialized]
        AdditionalScopeXAxis harmonicsXAxis;

        [NonSerialized]
        AdditionalScopeXAxis previewXAxis;

        [NonSerialized]
        AdditionalScopeXAxis previewDisplayedXAxis;


        /// <summary>
        /// Takes the change lock so visibility and axis updates cannot interleave with an analysis
        /// or a unit change.
        /// </summary>
        void SetLimitsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                SetLimitsRunInBack();
            }
        }

        /// <summary>
        /// Reads MyMin and MyMax until min ≤ max, so a moment where one bound has passed the other
        /// is not used; the starting values 2 and 1 force at least one read. With a range of 3..7
        /// this gives indices 2..6: entries 0..1 and 7 onward are hidden and 2..6 are shown. The
        /// table, X axis, symbol width and Y axis are then refreshed on the dispatcher thread.
        /// </summary>
        void SetLimitsRunInBack()
        {
            int bufferedMin = 2;
            int bufferedMax = 1;
            while (bufferedMin > bufferedMax)
            {
                bufferedMax = MyRange.MyMax - 1;
                bufferedMin = MyRange.MyMin - 1;
            }

            for (int i = 0; i < bufferedMin; i++)
                allHarmonics[i].IsVisible = false;
            for (int i = bufferedMin; i <= bufferedMax; i++)
                allHarmonics[i].IsVisible = true;
            for (int i = bufferedMax + 1; i < allHarmonics.Count; i++)
                allHarmonics[i].IsVisible = false;

            // Invoke waits for the UI work to finish, so the caller's change lock stays held until
            // the axes are updated.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() => {SetLimitsRunOnUI(bufferedMin, bufferedMax);}, System.Windows.Threading.DispatcherPriority.Normal);
            else
                SetLimitsRunOnUI(bufferedMin, bufferedMax);
        }

        /// <summary>
        /// Axis bounds sit half an order outside the shown orders, because index i plots at order
        /// i+1. Indices 2..6 give 2.5..7.5, framing orders 3..7 with a half-order margin.
        /// </summary>
        void SetLimitsRunOnUI(int min, int max)
        {
            try
            {
                SetHarmonicOnUI();
                if (harmonicsXAxis != null)
                {
                    harmonicsXAxis.Min.DataValue = (double)min + 0.5;
                    harmonicsXAxis.Min.Value = (double)min + 0.5;
                    harmonicsXAxis.Max.DataValue = (double)max + 1.5;
                    harmonicsXAxis.Max.Value = (double)max + 1.5;
                }
                ChangeHarmonicsRunInBack((max - min + 1));
                UpdateYAxisRunInBack(min, max);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }



        /// <summary>
        /// The harmonic channel draws symbols rather than a connected line, one per order.
        /// </summary>
        void InitializeChannel()
        {
            MyHarmonicScope.Channels.Add();                               
            myHarmonicsChannel = MyHarmonicScope.Channels[0];
            myHarmonicsChannel.ChannelMode = ScopeChannelMode.Symbols;
            myHarmonicsChannel.XAxisIndex = 1;
            myHarmonicsChannel.YAxisIndex = 1;

            MyPreviewScope.Channels.Add();
            myPreviewChannel = MyPreviewScope.Channels[0];
            myPreviewChannel.XAxisIndex = 1;
            myPreviewChannel.YAxisIndex = 1;
        }

        /// <summary>
        /// Uses the same repeated read as SetLimitsRunInBack to get a consistent min and max before
        /// recomputing the width for max - min + 1 orders.
        /// </summary>
        void ChangeHarmonicsWidthRunOnAync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                int bufferedMin = 2;
                int bufferedMax = 1;
                while (bufferedMin > bufferedMax)
                {
                    bufferedMax = MyRange.MyMax - 1;
                    bufferedMin = MyRange.MyMin - 1;
                }
                ChangeHarmonicsRunInBack(bufferedMax - bufferedMin + 1);
            }
        }

        /// <summary>
        /// The symbol width is half the scope width per order, clamped to
        /// MinHarmonicWidth..MaxHarmonicWidth; for example, 800 px over 10 orders gives 40 before
        /// clamping. The scope width is read on the calling thread, and the width is then applied
        /// on the dispatcher.
        /// </summary>
        void ChangeHarmonicsRunInBack(int range)
        {
            double bufferedWidth = ((MyHarmonicScope.Width) / ((double)range * 2));
            if (bufferedWidth > AppConstants.MaxHarmonicWidth)
                bufferedWidth = AppConstants.MaxHarmonicWidth;
            else
                if (bufferedWidth < AppConstants.MinHarmonicWidth)
                    bufferedWidth = AppConstants.MinHarmonicWidth;

            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() => { ChangeHarmonicsRunOnUI(bufferedWidth); }, System.Windows.Threading.DispatcherPriority.Normal);
            else
                ChangeHarmonicsRunOnUI(bufferedWidth);
        }

        void ChangeHarmonicsRunOnUI(double width)
        {
            try
            {
                if (myHarmonicsChannel != null)
                    myHarmonicsChannel.Width = (int)width;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }





        /// <summary>
        /// Each scope gets one added Y axis with automatic ticks, a dashed zero line, and no wheel
        /// zoom, pan or toolbar. StartAnalysis later recolours the zero lines to the channel
        /// colour.
        /// </summary>
        void InitializeYAxis()
        {
            MyHarmonicScope.YAxis.AdditionalAxes.Add();
            harmonicsYAxis = MyHarmonicScope.YAxis.AdditionalAxes[0].Axis;
            IxvotixMethods.InitializeYAxis(harmonicsYAxis);
            harmonicsYAxis.AxisLabel.Text = "Value";
            harmonicsYAxis.Visible = true;
            harmonicsYAxis.MajorTicks.Mode = MajorTicksMode.AutoAll;
            harmonicsYAxis.DataView.ZeroLine.Visible = true;
            harmonicsYAxis.DataView.ZeroLine.Pen.Style = Vcl.PenStyle.Dash;
            harmonicsYAxis.Zooming.MouseWheelEnabled = false;
            harmonicsYAxis.Zooming.MousePan = false;
            harmonicsYAxis.ToolBar.Visible = false;


            MyPreviewScope.YAxis.AdditionalAxes.Add();
            previewYAxis = MyPreviewScope.YAxis.AdditionalAxes[0].Axis;
            IxvotixMethods.InitializeYAxis(previewYAxis);
            previewYAxis.AxisLabel.Text = "Value";
            previewYAxis.Visible = true;
            previewYAxis.MajorTicks.Mode = MajorTicksMode.AutoAll;
            previewYAxis.DataView.ZeroLine.Visible = true;
            previewYAxis.DataView.ZeroLine.Pen.Style = Vcl.PenStyle.Dash;
            previewYAxis.Zooming.MouseWheelEnabled = false;
            previewYAxis.Zooming.MousePan = false;
            previewYAxis.ToolBar.Visible = false;
        }

        /// <summary>
        /// Does nothing until results exist. Indices past the last result are clamped to it, so
        /// range indices 2..30 with 10 results scan only 2..9. The min and max of that slice are
        /// then framed on the UI thread.
        /// </summary>
        void UpdateYAxisRunInBack(int minX, int maxX)
        {
            if (myConvertedResults.Length != 0)
            {
                minX = myConvertedResults.Length <= minX ? myConvertedResults.Length - 1 : minX;
                maxX = myConvertedResults.Length <= maxX ? myConvertedResults.Length - 1 : maxX;

                double bufferedMin, bufferedMax;
                GenericMethods.GetMinMaxValues(myConvertedResults, out bufferedMin, out bufferedMax, minX, maxX);

                if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                    AppResources.MyDispatcher.Invoke(() => { UpdateYAxisRunOnUI(bufferedMin, bufferedMax); }, System.Windows.Threading.DispatcherPriority.Normal);
                else
                    UpdateYAxisRunOnUI(bufferedMin, bufferedMax);
            }
        }

        /// <summary>
        /// The frame always includes zero. All-positive data gets min 0, all-negative data gets max
        /// 0, and all-zero data becomes -0.5..0.5. A 5% margin is then added on each side: data
        /// 2..10 becomes 0..10, delta 0.5, axis -0.5..10.5. The axis label shows the current unit
        /// name.
        /// </summary>
        void UpdateYAxisRunOnUI(double min, double max)
        {
            try
            {
                bool minIsPositive = min > 0 && max > 0;
                bool maxIsNegative = min < 0 && max < 0;
                bool minAndMaxAreZero = min == 0 && max == 0;
                if (maxIsNegative)
                    max = 0;
                else
                    if (minIsPositive)
                        min = 0;
                    else if (minAndMaxAreZero)
                    {
                        min = -0.5;
                        max = 0.5;
                    }


                double delta = (max - min) * 0.05;
                harmonicsYAxis.Min.DataValue = min - delta;
                harmonicsYAxis.Min.Value = min - delta;
                harmonicsYAxis.Max.DataValue = max + delta;
                harmonicsYAxis.Max.Value = max + delta;


                harmonicsYAxis.AxisLabel.Text = MyHarmonicUnit.ToString();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// The harmonic X axis uses the additional axis at index 0 that already exists after scope
        /// setup. The preview keeps that index-0 axis in samples and adds a second one, labelled in
        /// seconds; ZoomToLocationXRunOnUI keeps the two spans in step.
        /// </summary>
        void InitializeXAxis()
        {
            harmonicsXAxis = MyHarmonicScope.XAxis.AdditionalAxes[0].Axis;
            harmonicsXAxis.AxisLabel.Text = "Order";
            harmonicsXAxis.Visible = true;
            harmonicsXAxis.Zooming.MousePan = false;
            harmonicsXAxis.Zooming.MouseWheelEnabled = false;
            harmonicsXAxis.ToolBar.Visible = false;
            harmonicsXAxis.MajorTicks.Mode = MajorTicksMode.AutoAll;



            previewXAxis = MyPreviewScope.XAxis.AdditionalAxes[0].Axis;

            MyPreviewScope.XAxis.AdditionalAxes.Add();
            previewDisplayedXAxis = MyPreviewScope.XAxis.AdditionalAxes[1].Axis;
            IxvotixMethods.InitializeXAxis(previewDisplayedXAxis);
            previewDisplayedXAxis.AxisLabel.Text = "Time (s)";
            previewDisplayedXAxis.Visible = true;
            previewDisplayedXAxis.MajorTicks.Mode = MajorTicksMode.AutoAll;
            previewDisplayedXAxis.Zooming.MousePan = false;
            previewDisplayedXAxis.Zooming.MouseWheelEnabled = false;
            previewDisplayedXAxis.ToolBar.Visible = false;
        }
        #endregion




        /// <summary>
        /// Set true in StartAnalysis and cleared at the end of AnalyzeSynched. While it is set, the
        /// unit, range and resize handlers do not queue work.
        /// </summary>
        [NonSerialized]
        bool IsBusy = false;

        /// <summary>
        /// Finds the rate from the selected input, or from an operation's first input. The target
        /// size, rate / 0.125, is the sample count for a 0.125 Hz bin spacing, and it is rounded
        /// down to a power of two. For example, at 1000 samples per second the target is 8000,
        /// giving order 12, 4096 samples and a half size of 2048. A target above 2^DetailedOrder
        /// becomes 2^DetailedOrder + 1, whose floored log2 is exactly DetailedOrder, which caps the
        /// buffer there.
        /// </summary>
        private void EvaluateNewOrder()
        {
            Input input = null;
            if (AppResources.MyMainViewModel.MyChannelManager.SelectedChannelAnalysis is Input)
                input = AppResources.MyMainViewModel.MyChannelManager.SelectedChannelAnalysis as Input;
            else
                input = (AppResources.MyMainViewModel.MyChannelManager.SelectedChannelAnalysis as Operation).AllInputs[0];

            bufferedDataRateDouble = input.DevicePackage.DoubleBufferedDataRate;
            bufferedDataRateDecimal = input.DevicePackage.DecimalBufferedDataRate;

            uint maxOrder = AppConstants.DetailedOrder;
            double maxSize = Math.Pow(2, maxOrder);
            double resolution = 0.125;
            double size = Math.Floor(bufferedDataRateDouble / resolution);
            if (size > maxSize)
                size = maxSize + 1;
            bufferedOrder = (uint)Math.Floor(Math.Log(size, 2));
            bufferedSize = (int)Math.Pow(2, bufferedOrder);
            bufferedHalfSize = bufferedSize / 2;
        }

        /// <summary>
        /// Runs one full analysis under the change lock. It disables the UI, switches to
        /// preparation mode, snapshots the channel, sizes and allocates buffers, switches to
        /// Analysis mode so acquisition fills them, waits for completion, and computes. The
        /// previous mode and UI state are then restored whatever the outcome.
        /// </summary>
        private void AnalyzeSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("AnalyzeSynched");
                OperationalModeType previousMode = AppInfo.BufferedMode;
                AppInfo.BufferedMode = OperationalModeType.AnalysisPreparation;
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Analysis in progress ............";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    double[] analysisData = new double[0];
                    bool isInput = true;
                    MyBufferedSelectedChannel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannelAnalysis;
                    EvaluateNewOrder();
                    // Only the selected input keeps a buffer of bufferedSize and has
                    // IsRequiredInAnalysis set. Every other input is flagged off and given an
                    // empty array, so acquisition fills just one buffer. An existing buffer of the
                    // right length is reused.
                    if (_MyBufferedSelectedChannel is Input)
                    {
                        Input selectedInput = MyBufferedSelectedChannel as Input;
                        for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
                        {
                            var input = AppResources.MyMainViewModel.MyInputs[i];
                            if (selectedInput == input)
                            {
                                input.IsRequiredInAnalysis = true;
                                if (input.AnalysisData.Length != bufferedSize)
                                    input.AnalysisData = new double[bufferedSize];
                                analysisData = input.AnalysisData;
                            }
                            else
                            {
                                input.IsRequiredInAnalysis = false;
                                if (input.AnalysisData.Length != 0)
                                    input.AnalysisData = new double[0];
                            }
                        }
                    }
                    else
                    {
                        Operation operation = MyBufferedSelectedChannel as Operation;
                        isInput = false;
                        // For an operation, the operation allocates the buffers for its inputs and
                        // hands back in analysisData the array to analyse.
                        operation.AllocateAnalyzerSpaceToInputs(ref analysisData, bufferedSize);
                    }

                    // The event is reset before switching to Analysis mode, so only a signal
                    // raised after collection starts ends the wait. The wait lasts up to 22
                    // seconds; on timeout or disconnection nothing is computed and the cleanup
                    // below still runs.
                    AppFlagsAndLocks.ReportAnalyzeInternalEvent.Reset();
                    AppInfo.BufferedMode = OperationalModeType.Analysis;
                    AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Collecting Data ............";
                    if (AppFlagsAndLocks.ReportAnalyzeInternalEvent.WaitOne(22000))
                    {
                        if (SharedFlags.Instance.IsConnected)
                        {
                            AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Performing Computations ............";
                            if (!isInput)
                                (MyBufferedSelectedChannel as Operation).AnalyzeOperation(analysisData);
                            // Input buffers are replaced by empty arrays before computing.
                            // analysisData still refers to the collected samples, so the analysis
                            // is unaffected.
                            ClearArrays();
                            InitializeSpectumComputer();
                            StartAnalysis(analysisData);
                            ClearSpectrumComputer();
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                // Cleanup runs after both success and failure, still under the lock, so the mode,
                // UI enablement and busy window are restored before the next queued change runs.
                IsBusy = false;
                AppInfo.BufferedMode = previousMode;
                AppResources.EnableBoth("AnalyzeSynched");
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Called from GetSpectrumResults while AnalyzeSynched already holds LockChanges. Monitor
        /// locks are reentrant on the same thread, so this does not block. The period is 1 /
        /// frequency, so 50 Hz gives 0.02 s. The amplitudes are copied into an array owned here
        /// before conversion.
        /// </summary>
        private void DisplayHarmonicsSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                availableHarmonics = (uint)myResults.Length;
                MyPeriod.MyValue = 1 / MyFrequency.MyValue;
                double[] harmonics = new double[availableHarmonics];
                for (int i = 0; i < availableHarmonics; i++)
                    harmonics[i] = myResults[i];
                myResults = harmonics;
                SetData();
            }
        }

        /// <summary>
        /// Converts the raw amplitudes into myConvertedResults in the selected unit and writes them
        /// into the first entries of allHarmonics, marking those entries computed. Entries beyond
        /// the result count keep their previous value and the IsComputed flag that StartAnalysis
        /// cleared. The plot uses orders 1..n as X values, and the Y axis is then framed over
        /// MyRange.
        /// </summary>
        private void SetData()
        {
            if (myResults.Length != 0)
                UnitConverter.ConvertMITNSByRef(ref myResults, MyHarmonicUnit, ref myConvertedResults);

            double[] orders = new double[myConvertedResults.Length];
            for (int i = 0; i < myConvertedResults.Length; i++)
                orders[i] = i + 1;

            for (int i = 0; i < allHarmonics.Count; i++)
            {
                if (i < myConvertedResults.Length)
                {
                    allHarmonics[i].MyValue = myConvertedResults[i];
                    allHarmonics[i].IsComputed = true;
                }
            }

            // The plot and the bound collection must be changed on the dispatcher thread, so a
            // background caller marshals synchronously with Invoke.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() =>
                {
                    try
                    {
                        myHarmonicsChannel.Data.SetXYData(orders, myConvertedResults);
                        SetHarmonicOnUI();
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            else
            {
                myHarmonicsChannel.Data.SetXYData(orders, myConvertedResults);
                SetHarmonicOnUI();
            }

            UpdateYAxisRunInBack(MyRange.MyMin - 1, MyRange.MyMax - 1);
        }

        /// <summary>
        /// Expects spectrumComputer to be created and MyBufferedSelectedChannel to be set. It
        /// resets the measurement and harmonic computed flags and configures the evaluator's
        /// fundamental search from FundamentalMode and FrequencyRange. It then computes and
        /// publishes the results. The preview factor is the data rate, in samples per second, so at
        /// 1000 samples per second sample 500 reads 0.5 s.
        /// </summary>
        public void StartAnalysis(double[] dataArray)
        {
            IsBusy = true;

            MeasurementContainer container = new MeasurementContainer()
            {
                MyName = MyBufferedSelectedChannel.MyName,
                AssignedBrush = MyBufferedSelectedChannel.AssignedBrush,
            };

            for (int i = 0; i < MyMeasurements.Count; i++)
            {
                MyMeasurements[i].Container = MyBufferedSelectedChannel;
                MyMeasurements[i].IsComputed = false;
            }
            Container = MyBufferedSelectedChannel;
            BackupContainer = MyBufferedSelectedChannel;

            // The drawing colour is derived once from the channel's brush, before switching to the
            // UI thread.
            Color color = ColorConverters.GetColor(MyBufferedSelectedChannel.AssignedBrush.Color);

            for (int i = 0; i < allHarmonics.Count; i++)
                allHarmonics[i].IsComputed = false;

            spectrumComputer.Evaluator.FundamentalSelectionMode = FundamentalMode;
            spectrumComputer.Evaluator.MinFrequency = FrequencyRange.MyMin;
            spectrumComputer.Evaluator.MaxFrequency = FrequencyRange.MyMax;
            spectrumComputer.Evaluator.Compute(dataArray, true, false);

            GetSpectrumResults();
            previewSecToBin = bufferedDataRateDouble;
            previewBinToSec = 1 / previewSecToBin;
                // Colour and preview updates touch scope controls, so they run synchronously on
                // the dispatcher before StartAnalysis returns.
                AppResources.MyDispatcher.Invoke(() =>
                {
                    try
                    {
                        myHarmonicsChannel.Color = color;
                        harmonicsYAxis.DataView.ZeroLine.Pen.Color = color;


                        myPreviewChannel.Color = color;
                        previewYAxis.DataView.ZeroLine.Pen.Color = color;
                        DisplayPreviewData(dataArray);
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }

                }, System.Windows.Threading.DispatcherPriority.Normal);
               
        }

        
        /// <summary>
        /// A failure on one input is swallowed so that the remaining inputs are still cleared.
        /// </summary>
        private void ClearArrays()
        {
            for (int i = 0; i < mainViewModel.MyInputs.Count; i++)
            {
                try
                {
                    mainViewModel.MyInputs[i].AnalysisData = new double[0];
                }
                catch (Exception)
                { }
            }
        }


        /// <summary>
        /// THD+N is taken from the evaluator's THDPN. This must run while spectrumComputer is still
        /// alive, that is, before ClearSpectrumComputer. Publishing the harmonics then continues
        /// through DisplayHarmonicsSynched.
        /// </summary>
        private void GetSpectrumResults()
        {
            MyFrequency.MyValue = spectrumComputer.Evaluator.FundamentalFrequency;
            MyTHD.MyValue = spectrumComputer.Evaluator.THD;
            MyTHDN.MyValue = spectrumComputer.Evaluator.THDPN;
            MySNR.MyValue = spectrumComputer.Evaluator.SNR;
            MySINAD.MyValue = spectrumComputer.Evaluator.SINAD;
            myResults = spectrumComputer.Evaluator.HarmonicsAmplitudes;

            DisplayHarmonicsSynched();
        }


        /// <summary>
        /// Samples per second and its inverse, seconds per sample. Both stay at 1 until an analysis
        /// sets them.
        /// </summary>
        [NonSerialized]
        double previewSecToBin = 1;

        [NonSerialized]
        double previewBinToSec = 1;

        /// <summary>
        /// Plots previewData and stretches the sample axis to its last index, then refreshes the
        /// pan and division state.
        /// </summary>
        void DisplayPreviewData()
        {
            try
            {
                myPreviewChannel.Data.SetYData(previewData);
                previewXAxis.Max.Value = (double)previewData.Length - 1;
                previewXAxis.Max.DataValue = (double)previewData.Length - 1;
                SetNewXPositionDivision();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }


        [NonSerialized]
        double[] previewData = new double[0];

        /// <summary>
        /// The sample and value range currently shown on the preview, updated by every zoom. Zoom
        /// rectangles are mapped onto these values, and history entries store them for undo.
        /// </summary>
        [NonSerialized]
        double lastMinSample = 0;
        [NonSerialized]
        double lastMaxSample = 10;
        [NonSerialized]
        double lastMinValue = -1;
        [NonSerialized]
        double lastMaxValue = 1;
        /// <summary>
        /// The initial framing computed from the last analysed data, with margins added.
        /// </summary>
        [NonSerialized]
        double startMinSample = 0;
        [NonSerialized]
        double startMaxSample = 10;
        [NonSerialized]
        double startMinValue = -1;
        [NonSerialized]
        double startMaxValue = 1;

        /// <summary>
        /// Limits on the visible span. minXDiff and minYDiff are the smallest spans a zoom may
        /// show. A tenth of maxXDiff and maxYDiff caps the division size during right-drag zooming,
        /// and a tenth of the min values is its floor.
        /// </summary>
        [NonSerialized]
        double maxYDiff = 1;
        [NonSerialized]
        double minYDiff = 1;
        [NonSerialized]
        double maxXDiff = 1;
        [NonSerialized]
        double minXDiff = 1;


        /// <summary>
        /// Frames the whole record with a 20% margin above and below the value span; flat data gets
        /// ±1 instead. For data from -2 to 3: the span is 5, the frame -3..4, minYDiff 0.07 and
        /// maxYDiff 14. With 4096 samples, maxXDiff is 8192 and the X span is 0..4095. The preview
        /// zoom history is cleared because its entries refer to the previous data.
        /// </summary>
        void DisplayPreviewData(double[] data)
        {
            try
            {
                myPreviewChannel.Data.SetYData(data);

                GenericMethods.GetMinMaxValues(data, ref startMinValue, ref startMaxValue);
                startMinSample = 0;
                startMaxSample = (double)data.Length - 1;
                double delta = (startMaxValue - startMinValue);
                if (startMaxValue == startMinValue)
                {
                    startMaxValue = startMinValue + 1;
                    startMinValue -= 1;
                }
                else
                {
                    startMaxValue = (delta * 0.2) + startMaxValue;
                    startMinValue = startMinValue - (delta * 0.2);
                }
                delta = startMaxValue - startMinValue;
                maxYDiff = delta * 2;
                minYDiff = delta / 100;
                maxXDiff = data.Length * 2;
                minXDiff = 4;
                ZoomToLocationBothXYRunOnUI(startMinSample, startMaxSample, startMinValue, startMaxValue);

                AppResources.MyMainViewModel.ZoomingHistory.ClearPreviewAnalysisHistory();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }




        #region IZoomContainer Members

        #region ToWork
        /// <summary>
        /// Acts only when at least one edge moved inward, meaning a zoom in; other changes are left
        /// to the scope. The scope's own zoom is undone at once, and the equivalent range is
        /// computed on a pool thread under the change lock. That work is counted in
        /// MyQueuedChangesCounter the same way as ChangeAsync.
        /// </summary>
        void ZoomToLocationAsync(ZoomChangedEventArgs Args)
        {
            RealRanges ranges = new RealRanges()
            {
                XMax = Args.ZoomValues.XMax,
                XMin = Args.ZoomValues.XMin,
                XOldMax = Args.ZoomValues.XOldMax,
                XOldMin = Args.ZoomValues.XOldMin,
                YMax = Args.ZoomValues.YMax,
                YMin = Args.ZoomValues.YMin,
                YOldMax = Args.ZoomValues.YOldMax,
                YOldMin = Args.ZoomValues.YOldMin,
            };

            if (ranges.XMax < ranges.XOldMax ||
                ranges.XMin > ranges.XOldMin ||
                ranges.YMax < ranges.YOldMax ||
                ranges.YMin > ranges.YOldMin)
            {
                MyPreviewScope.UndoZoom();
                Task.Run(() =>
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }

                    try
                    {
                        ZoomToLocationRunOnAsync(ranges);
                    }
                    catch (TaskCanceledException)
                    { }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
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
        }

        void ZoomToLocationRunOnAsync(RealRanges ranges)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                ZoomToLocationRunInBack(ranges);
            }
        }

        /// <summary>
        /// Skipped while the recorded sample span is empty. The new rectangle is expressed as
        /// fractions of the scope's previous range and laid onto the last applied range. For
        /// example, with old X 0..10, a new X of 2..5 and last samples 0..1000, the result is
        /// 200..500. A history entry holding the range from before the change is created for the
        /// active mode before the new range is applied, so UndoZoom can restore it.
        /// </summary>
        void ZoomToLocationRunInBack(RealRanges ranges)
        {
            if (lastMinSample != lastMaxSample)
            {
                double oldMaxMinSample = ranges.XOldMax - ranges.XOldMin;
                double oldMaxMinValue = ranges.YOldMax - ranges.YOldMin;

                double minScaledSample = ranges.XMin / oldMaxMinSample;
                double maxScaledSample = ranges.XMax / oldMaxMinSample;
                double minScaledValue = (ranges.YMin + ranges.YOldMax) / oldMaxMinValue;
                double maxScaledValue = (ranges.YMax + ranges.YOldMax) / oldMaxMinValue;

                double lastMaxMinSadmple = lastMaxSample - lastMinSample;
                double lastMaxMinValue = lastMaxValue - lastMinValue;

                double currentMinSample = lastMinSample + minScaledSample * lastMaxMinSadmple;
                double currentMaxSample = lastMinSample + maxScaledSample * lastMaxMinSadmple;
                double currentMinValue = lastMinValue + minScaledValue * lastMaxMinValue;
                double currentMaxValue = lastMinValue + maxScaledValue * lastMaxMinValue;

                if (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode == ZoomModeTypes.Square)
                {
                    ZoomInternalOperation zoomOp = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                    zoomOp.Division1 = lastMinSample;
                    zoomOp.Division2 = lastMaxSample;
                    zoomOp.Position1 = lastMinValue;
                    zoomOp.Position2 = lastMaxValue;
                    zoomOp.ZoomMode = ZoomModeTypes.Square;
                    AppResources.MyDispatcher.Invoke(() => ZoomToLocationBothXYRunOnUI(currentMinSample, currentMaxSample, currentMinValue, currentMaxValue));
                }
                else
                {
                    if (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode == ZoomModeTypes.X)
                    {
                        ZoomInternalOperation zoomOp = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                        zoomOp.Division1 = lastMinSample;
                        zoomOp.Division2 = lastMaxSample;
                        zoomOp.ZoomMode = ZoomModeTypes.X;
                        AppResources.MyDispatcher.Invoke(() => ZoomToLocationXRunOnUI(currentMinSample, currentMaxSample));
                    }
                    else
                    {
                        ZoomInternalOperation zoomOp = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                        zoomOp.Position1 = lastMinValue;
                        zoomOp.Position2 = lastMaxValue;
                        zoomOp.ZoomMode = ZoomModeTypes.Y;
                        AppResources.MyDispatcher.Invoke(() => ZoomToLocationYRunOnUI(currentMinValue, currentMaxValue));
                    }
                }
            }
        }

        /// <summary>
        /// Sets X before Y; each half widens a too-narrow span and updates its own last range and
        /// pan state.
        /// </summary>
        void ZoomToLocationBothXYRunOnUI(double min, double max, double minVal, double maxVal)
        {
            try
            {
                ZoomToLocationXRunOnUI(min, max);
                ZoomToLocationYRunOnUI(minVal, maxVal);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// A span narrower than minXDiff is widened around its centre; for example, 100..102 with
        /// minXDiff 4 becomes 99..103. The seconds axis gets the same bounds multiplied by seconds
        /// per sample. The last range and the pan and division state are then refreshed.
        /// </summary>
        void ZoomToLocationXRunOnUI(double min, double max)
        {
            try
            {
                if (max - min < minXDiff)
                {
                    double center = (max + min) * 0.5;
                    max = center + minXDiff / 2;
                    min = center - minXDiff / 2;
                }
                previewDisplayedXAxis.Max.Value = max * previewBinToSec;
                previewDisplayedXAxis.Max.DataValue = previewDisplayedXAxis.Max.Value;
                previewDisplayedXAxis.Min.Value = min * previewBinToSec;
                previewDisplayedXAxis.Min.DataValue = previewDisplayedXAxis.Min.Value;
                previewXAxis.Max.Value = max;
                previewXAxis.Max.DataValue = max;
                previewXAxis.Min.Value = min;
                previewXAxis.Min.DataValue = min;
                lastMinSample = previewXAxis.Min.Value;
                lastMaxSample = previewXAxis.Max.Value;

                SetNewXPositionDivision();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Same widening rule using minYDiff; for example, 0.5..0.52 with minYDiff 0.07 becomes
        /// 0.475..0.545.
        /// </summary>
        void ZoomToLocationYRunOnUI(double minVal, double maxVal)
        {
            if (maxVal - minVal < minYDiff)
            {
                double center = (maxVal + minVal) * 0.5;
                maxVal = center + minYDiff / 2;
                minVal = center - minYDiff / 2;
            }
            previewYAxis.Max.DataValue = maxVal;
            previewYAxis.Max.Value = maxVal;
            previewYAxis.Min.DataValue = minVal;
            previewYAxis.Min.Value = minVal;
            lastMaxValue = maxVal;
            lastMinValue = minVal;
            SetNewYPositionDivision();
        }


        /// <summary>
        /// Replays the range stored when the history entry was created, using the axes that match
        /// its mode. Entries with any other mode are ignored.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation historyItem)
        {
            switch (historyItem.ZoomMode)
            {
                case ZoomModeTypes.Square:
                    AppResources.MyDispatcher.Invoke(() => ZoomToLocationBothXYRunOnUI(historyItem.Division1, historyItem.Division2, historyItem.Position1, historyItem.Position2));
                    break;
                case ZoomModeTypes.X:
                    AppResources.MyDispatcher.Invoke(() => ZoomToLocationXRunOnUI(historyItem.Division1, historyItem.Division2));
                    break;
                case ZoomModeTypes.Y:
                    AppResources.MyDispatcher.Invoke(() => ZoomToLocationYRunOnUI(historyItem.Position1, historyItem.Position2));
                    break;
            }
        }
        #endregion
        #endregion

        #region IScopeColorContainer Members

        /// <summary>
        /// Applies a theme colour to axis lines, tracks and fonts. The preview's sample-count X
        /// axis, previewXAxis, is not recoloured.
        /// </summary>
        public void SetColors(Color color)
        {
            //  HARMONICS
            harmonicsXAxis.Color = color;
            harmonicsXAxis.TrackColor = color;
            harmonicsXAxis.Font.Color = color;

            harmonicsYAxis.Color = color;
            harmonicsYAxis.TrackColor = color;
            harmonicsYAxis.Font.Color = color;


            //PREVIEW
            //displayed-visible
            previewDisplayedXAxis.Color = color;
            previewDisplayedXAxis.TrackColor = color;
            previewDisplayedXAxis.Font.Color = color;

            //both-visible
            previewYAxis.Color = color;
            previewYAxis.TrackColor = color;
            previewYAxis.Font.Color = color;
        }

        #endregion

        #region Key and Mouse Handling


        /// <summary>
        /// Calls both handlers once, so the preview scope matches the current history settings at
        /// the moment of subscription.
        /// </summary>
        public void SubscribeToZoomabilityChange()
        {
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += ZoomingHistory_IsZoomableChanged;
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += ZoomingHistory_ZoomModeChanged;
            ZoomingHistory_IsZoomableChanged(this, null);
            ZoomingHistory_ZoomModeChanged(this, null);
        }

        /// <summary>
        /// Maps the history's zoom mode onto the preview scope's mouse zoom mode; other modes leave
        /// it unchanged.
        /// </summary>
        void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
        {
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
            {
                case ZoomModeTypes.X:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.XZoom;
                    break;
                case ZoomModeTypes.Y:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.YZoom;
                    break;
                case ZoomModeTypes.Square:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.XYZoom;
                    break;
            }
        }


        /// <summary>
        /// Left-button panning is enabled only while the scope's own mouse zoom is off, so a left
        /// drag either zooms or pans, never both.
        /// </summary>
        void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
        {
            MyPreviewScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            if (MyScope != null)
                isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
        }

        #endregion

        #region Mouse and key handlers for the previewScope

        /// <summary>
        /// The preview scope, assigned in InititalizeScopeDragFunctionality; the mouse and key
        /// handlers below work on it.
        /// </summary>
        [NonSerialized]
        private Scope MyScope;

        /// <summary>
        /// The position is the left edge in samples, and the view spans ten divisions; position 100
        /// with division 50 shows 100..600.
        /// </summary>
        void SetXAxis(double position, double division)
        {
            ZoomToLocationXRunOnUI(position, position + division*10);
        }

        /// <summary>
        /// The Y position is the negated centre, and the view spans ten divisions; position 2 with
        /// division 0.4 shows -4..0.
        /// </summary>
        void SetYAxis(double position, double division)
        {
            double delta = division * 10 * 0.5;
            ZoomToLocationYRunOnUI(-position - delta, -position + delta);
        }

        /// <summary>
        /// Derives the pan state back from the axis: the left edge, a tenth of the span as the
        /// division, and a tenth of a division as the arrow step. A span of 0..1000 gives position
        /// 0, division 100 and step 10.
        /// </summary>
        void SetNewXPositionDivision()
        {
            myPositionX = previewXAxis.Min.Value;
            myDivisionX = (previewXAxis.Max.Value - previewXAxis.Min.Value)/10;
            myPositionXSmallChange = myDivisionX / 10;
        }

        /// <summary>
        /// A span of -1..3 gives position -1, the negated centre, with division 0.4 and step 0.04.
        /// </summary>
        void SetNewYPositionDivision()
        {
            myPositionY = -((previewYAxis.Min.Value + previewYAxis.Max.Value) / 2);
            myDivisionY = (previewYAxis.Max.Value - previewYAxis.Min.Value) / 10;
            myPositionYSmallChange = myDivisionY / 10;
        }

        [NonSerialized]
        double myDivisionX = 1;

        [NonSerialized]
        double myPositionX = 0;

        [NonSerialized]
        double myDivisionY = 1;

        [NonSerialized]
        double myPositionY = 0;

        [NonSerialized]
        double myPositionXSmallChange = 0.1;

        [NonSerialized]
        double myPositionYSmallChange = 0.1;

        void SetCursorType()
        {
        }

        void InititalizeScopeDragFunctionality()
        {
            MyScope = MyPreviewScope;
            MyScope.MouseWheel += MyScope_MouseWheel;
            MyScope.MouseClick += MyScope_MouseClick;
            MyScope.MouseEnter += MyScope_MouseEnter;

            MyScope.MouseLeave += MyScope_MouseLeave;

            MyScope.MouseDown += MyScope_MouseDown;
            MyScope.MouseUp += MyScope_MouseUp;
            MyScope.MouseMove += MyScope_MouseMove;
            MyScope.PreviewKeyDown += MyScope_PreviewKeyDown;
        }

        /// <summary>
        /// Arrow keys are marked as input keys so the scope receives them instead of focus
        /// navigation; other keys are left unmarked. Up and down change the Y position by one step,
        /// so with -1..3 a press of Up gives position -0.96 and a view of -1.04..2.96. Left and
        /// right shift the X window by a tenth of a division.
        /// </summary>
        void MyScope_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = true;
            if (e.KeyData == Keys.Up)
            {
                double newPos = myPositionY + myPositionYSmallChange;
                SetYAxis(newPos, myDivisionY);
            }
            else
            {
                if (e.KeyData == Keys.Down)
                {
                    double newPos = myPositionY - myPositionYSmallChange;
                    SetYAxis(newPos, myDivisionY);
                }
                else
                {
                    if (e.KeyData == Keys.Left)
                    {
                        double newPos = myPositionX - myPositionXSmallChange;
                        SetXAxis(newPos, myDivisionX);
                    }
                    else
                    {
                        if (e.KeyData == Keys.Right)
                        {
                            double newPos = myPositionX + myPositionXSmallChange;
                            SetXAxis(newPos, myDivisionX);
                        }
                        else
                            e.IsInputKey = false;
                    }
                }
            }
        }

        void MyScope_MouseClick(object sender, EventArgs e)
        {
            isMouseInside = true;
        }

        void MyScope_MouseLeave(object sender, EventArgs e)
        {
            MouseLeave();
        }

        [NonSerialized]
        bool mouseLeftPressed = false;

        [NonSerialized]
        bool mouseRightPressed = false;

        [NonSerialized]
        bool mouseMiddlePressed = false;

        [NonSerialized]
        bool isMouseInside = false;

        /// <summary>
        /// Clears all button flags so that a button released outside the control does not leave a
        /// drag running when the cursor returns.
        /// </summary>
        public void MouseLeave()
        {
            try
            {
                isMouseInside = false;
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
                SetCursorType();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        void MyScope_MouseEnter(object sender, EventArgs e)
        {
            MouseEnter();
        }

        public void MouseEnter()
        {
            try
            {
                isMouseInside = true;
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
                SetCursorType();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        /// <summary>
        /// Shifts the Y window one step according to the wheel direction. This happens only while
        /// the cursor is inside and no button is held; if the cursor is found outside, the event is
        /// treated as leaving.
        /// </summary>
        void MyScope_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (isMouseInside)
            {
                try
                {
                    if (MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
                    {
                        if (mouseLeftPressed || mouseRightPressed || mouseMiddlePressed)
                            return;

                        if (e.Delta > 0)
                        {
                            double newPos = myPositionY + myPositionYSmallChange;
                            SetYAxis(newPos, myDivisionY);
                        }
                        else
                        {
                            double newPos = myPositionY - myPositionYSmallChange;
                            SetYAxis(newPos, myDivisionY);
                        }

                    }
                    else
                        MouseLeave();
                }
                catch (Exception err)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.Message);
                }
            }
        }



        /// <summary>
        /// Times the gap between right-button presses to detect a double press.
        /// </summary>
        [NonSerialized]
        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Captured at each button press: the press location in pixels, plus the division, position
        /// and click point in divisions that later drag moves are computed against.
        /// </summary>
        [NonSerialized]
        Point pressedLocation;

        [NonSerialized]
        double baseXDivision = 1;

        [NonSerialized]
        double pointOfClickX = 0;

        [NonSerialized]
        double pointOfClickY = 0;

        [NonSerialized]
        double baseYDivision = 1;

        [NonSerialized]
        double baseYPosition = 0;

        [NonSerialized]
        double baseYPositionForDivRef = 0;

        [NonSerialized]
        double baseXPosition = 0;

        [NonSerialized]
        double baseXPositionForDivRef = 0;



        /// <summary>
        /// Stores the X value under the click, position + click × division, so a later zoom keeps
        /// that value under the cursor. For example, division 100, position 0 and a click 3
        /// divisions in give 300; a new division of 50 gives position 150, and 150 + 3 × 50 is
        /// still 300.
        /// </summary>
        void SetXAxisDragZoomReferences(double pointOfClick)
        {
            baseXDivision = myDivisionX;
            pointOfClickX = pointOfClick;
            baseXPositionForDivRef = baseXDivision * pointOfClick + myPositionX;
        }

        /// <summary>
        /// The click point counts divisions from the centre, +5 at the top and -5 at the bottom.
        /// The stored reference is the negated value under the cursor, and it stays fixed while the
        /// division changes.
        /// </summary>
        void SetYAxisDragZoomReferences(double pointOfClick)
        {
            baseYDivision = myDivisionY;
            pointOfClickY = pointOfClick;
            baseYPositionForDivRef = myPositionY - baseYDivision * pointOfClick;
        }






        /// <summary>
        /// Updates the button flags on release. If another button is still held, its drag
        /// references are re-based on the release location, so the remaining drag continues from
        /// where the cursor is.
        /// </summary>
        void MyScope_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == System.Windows.Forms.MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = false;

                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    mouseRightPressed = false;
                else
                    if (e.Button == System.Windows.Forms.MouseButtons.Middle)
                        mouseMiddlePressed = false;

                pressedLocation = e.Location;

                xDelta = 1;
                yDelta = 1;
                // The click point in divisions: Y runs from +5 at the top of the data area to -5
                // at its bottom, X from 0 at the left to 10 at the right. For example, with a
                // height of 300 px, a click 75 px down gives (0.5 - 0.25) × 10 = 2.5.
                double yHit = pressedLocation.Y - MyScope.DataView.Top;
                double pointOfClickY = ((0.5 - yHit / MyScope.DataView.Height) * 10);

                double xHit = pressedLocation.X - MyScope.DataView.Left;
                double pointOfClickX = (xHit / MyScope.DataView.Width) * 10;

                if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(pointOfClickX);
                    SetYAxisDragZoomReferences(pointOfClickY);
                }
                else
                {
                    if (mouseLeftPressed)
                    {
                        xPositionDelta = MyScope.Width / 10;
                        yPositionDelta = MyScope.Height / 10;
                        baseYPosition = myPositionY;
                        baseXPosition = myPositionX;
                    }
                }

                SetCursorType();
            }
            catch (Exception err)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.Message);
            }
        }

        /// <summary>
        /// A press inside marks the cursor as inside. A left press counts only while left-click
        /// panning is enabled. A right press is checked for a double press, and the drag references
        /// are then captured for whichever mode applies.
        /// </summary>
        void MyScope_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                isMouseInside = true;
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == System.Windows.Forms.MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = true;

                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    mouseRightPressed = true;
                    // Two right presses within the system double-click time undo the last preview
                    // zoom; otherwise timing restarts from this press. Zoom-none is then selected
                    // in the zooming history.
                    sw.Stop();
                    int doubleClickTime = SystemInformation.DoubleClickTime;
                    int doubleClickTimeHeigth = SystemInformation.DoubleClickSize.Height;
                    int doubleClickTimeWidth = SystemInformation.DoubleClickSize.Width;
                    // Clamps the elapsed time into the int range before comparing it with the
                    // double-click time.
                    int elapsedMS = sw.Elapsed.TotalMilliseconds > Int32.MaxValue ? Int32.MaxValue : (int)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();

                    if (elapsedMS <= doubleClickTime && elapsedMS > 0)
                        AppResources.MyMainViewModel.ZoomingHistory.UndoLastPreviewAnalysisZoomAsync();
                    else
                        sw.Start();

                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
                }
                else
                {
                    if (e.Button == System.Windows.Forms.MouseButtons.Middle)
                        mouseMiddlePressed = true;
                }


                pressedLocation = e.Location;

                xDelta = 1;
                yDelta = 1;
                double yHit = pressedLocation.Y - MyScope.DataView.Top;
                double pointOfClickY = ((0.5 - yHit / MyScope.DataView.Height) * 10);

                double xHit = pressedLocation.X - MyScope.DataView.Left;
                double pointOfClickX = (xHit / MyScope.DataView.Width) * 10;

                if (mouseRightPressed)
                {
                    SetYAxisDragZoomReferences(pointOfClickY);
                    SetXAxisDragZoomReferences(pointOfClickX);
                }
                else
                {
                    if (mouseLeftPressed)
                    {
                        // Pixels per division, which a left-drag pan uses to convert a pixel drag
                        // into divisions.
                        xPositionDelta = MyScope.DataView.Width / 10;
                        yPositionDelta = MyScope.DataView.Height / 10;
                        baseYPosition = myPositionY;
                        baseXPosition = myPositionX;
                    }
                }

                SetCursorType();
            }
            catch (Exception err)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.Message);
            }
        }


        /// <summary>
        /// Clears all button flags, but only when the cursor is outside the scope, so a drag in
        /// progress inside it is not interrupted.
        /// </summary>
        public void ReleaseAllButtons()
        {
            if (!MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
            {
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
                SetCursorType();
            }
        }


        /// <summary>
        /// Left alone pans, right alone zooms both axes, and both together zoom only Y. Nothing
        /// happens until the cursor has entered or clicked the scope.
        /// </summary>
        void MyScope_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (isMouseInside)
                {

                    if (mouseLeftPressed)
                    {
                        if (mouseRightPressed)
                            MouseMoveLeftRightPressed(e.X, e.Y);
                        else
                            MouseMoveLeftPressed(e.X, e.Y);
                    }
                    else
                    {
                        if (mouseRightPressed)
                        {
                            MouseMoveRightPressed(e.X, e.Y);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err.Message);
            }
        }

        /// <summary>
        /// Pixels per zoom exponent step, reset to 1 on each press.
        /// </summary>
        [NonSerialized]
        double xDelta = 0;

        [NonSerialized]
        double yDelta = 0;

        /// <summary>
        /// Each pixel of horizontal drag scales the X division by 1.005 relative to the press, so
        /// 100 px gives about 1.647 times. The result is clamped to minXDiff/10..maxXDiff/10, and
        /// the position is recomputed so the clicked value stays under the cursor. Vertical drag
        /// follows the same rule with the Y limits and the Y reference.
        /// </summary>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
        {
            deltaX = deltaX - pressedLocation.X;
            deltaY = deltaY - pressedLocation.Y;

            if (Math.Abs(deltaX) >= xDelta)
            {
                double newDivision = baseXDivision * Math.Pow(1.005, (double)deltaX / xDelta);
                if (newDivision < minXDiff / 10)
                    newDivision = minXDiff / 10;
                else
                    if (newDivision > maxXDiff / 10)
                        newDivision = maxXDiff / 10;

                if (myDivisionX != newDivision)
                {
                    myDivisionX = newDivision;
                    myPositionX = baseXPositionForDivRef - newDivision * pointOfClickX;
                    SetXAxis(myPositionX, myDivisionX);
                }
            }

            if (Math.Abs(deltaY) >= yDelta)
            {
                double newDivision = baseYDivision * Math.Pow(1.005, (double)deltaY / yDelta);
                if (newDivision > maxYDiff / 10)
                    newDivision = maxYDiff / 10;
                else
                    if (newDivision < minYDiff / 10)
                        newDivision = minYDiff / 10;

                if (myDivisionY != newDivision)
                {
                    myDivisionY = newDivision;
                    myPositionY = baseYPositionForDivRef + newDivision * pointOfClickY;
                    SetYAxis(myPositionY, myDivisionY);
                }
            }
        }



        /// <summary>
        /// Pixels per division, set at a left press and used to turn pan drags into division units.
        /// </summary>
        [NonSerialized]
        double xPositionDelta;

        [NonSerialized]
        double yPositionDelta;

        void MyScope_MouseDoubleClick(object sender, System.EventArgs e)
        {
            AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
        }



        /// <summary>
        /// Pans by the drag distance converted to divisions relative to the press. For example, 60
        /// px right with 60 px per division and a division of 100 moves the X position back by 100,
        /// so the content follows the cursor. Y is handled the same way through the negated-centre
        /// position.
        /// </summary>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
        {
            deltaY = deltaY - pressedLocation.Y;
            deltaX = deltaX - pressedLocation.X;

            myPositionY = baseYPosition - deltaY * myDivisionY / yPositionDelta;
            SetYAxis(myPositionY, myDivisionY);

            myPositionX = baseXPosition - deltaX / xPositionDelta * myDivisionX;
            SetXAxis(myPositionX, myDivisionX);
        }




        /// <summary>
        /// With both buttons held, only vertical drag zooms; it uses the same scaling and clamping
        /// as the right-drag Y zoom.
        /// </summary>
        public void MouseMoveLeftRightPressed(int deltaX, int deltaY)
        {
            deltaY = deltaY - pressedLocation.Y;
            if (Math.Abs(deltaY) >= yDelta)
            {
                double newDivision = baseYDivision * Math.Pow(1.005, (double)deltaY / yDelta);
                if (newDivision > maxYDiff / 10)
                    newDivision = maxYDiff / 10;
                else
                    if (newDivision < minYDiff / 10)
                        newDivision = minYDiff / 10;

                if (myDivisionY != newDivision)
                {
                    myDivisionY = newDivision;
                    myPositionY = baseYPositionForDivRef + newDivision * pointOfClickY;
                    SetYAxis(myPositionY, myDivisionY);
                }
            }
        }

        /// <summary>
        /// False at start; ZoomingHistory_IsZoomableChanged sets it to the opposite of the scope's
        /// own mouse zoom.
        /// </summary>
        [NonSerialized]
        bool isLeftClickEnabled = false;
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }


        #endregion


        #region Flags and event handlers

        /// <summary>
        /// Each command runs on a pool thread. The shared counter is raised before the work and
        /// lowered in finally, so it counts work in progress even when a command fails. Every
        /// command's method takes LockChanges, so they execute one at a time. Unknown commands do
        /// nothing, and errors are logged.
        /// </summary>
        public void ChangeAsync(AnalysisManagerAsyncCommands command)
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
                        case AnalysisManagerAsyncCommands.ChangeScopeSize:
                            ChangeHarmonicsWidthRunOnAync();
                            break;

                        case AnalysisManagerAsyncCommands.Analyze:
                            AnalyzeSynched();
                            break;
                        case AnalysisManagerAsyncCommands.DisplayHarmonics:
                            DisplayHarmonicsSynched();
                            break;
                        case AnalysisManagerAsyncCommands.SetLimits:
                            SetLimitsRunOnAsync();
                            break;
                        case AnalysisManagerAsyncCommands.UnitsChanged:
                            SetHarmonicUnitsAsync();
                            break;
                    }
                }
                catch (TaskCanceledException)
                { }
                catch (Exception err)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err);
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
        /// Parameterless delegate for dispatcher calls, used to queue UpdateHarmonicsViewablityUI
        /// with BeginInvoke.
        /// </summary>
        private delegate void EmptyDelegate();
        

        #endregion

    }
}
