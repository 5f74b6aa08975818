/*
 * Runs a single-channel harmonic analysis and shows it on two plot controls: a bar plot of
 * harmonic amplitudes and a zoomable preview of the analysed samples. Analysis starts from
 * ComputeCommand, which queues work through ChangeAsync onto a background task. That task collects
 * samples from the selected channel, runs SpectrumComputerVM, fills the measurement objects and
 * the 50 HarmonicViewModel rows, and then marshals plot updates to AppResources.MyDispatcher.
 * Unit, range and scope-size changes go through the same queue, and every queued command takes
 * BasicFlagsAndLocks.LockChanges, so they run one at a time. Mouse, wheel and keyboard handlers on
 * the preview plot pan and zoom it in "division" units. Each zoom is recorded in the shared
 * ZoomingHistory so it can be undone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using Ixvotix.PlotLab;
using GeneralItems.Classes;
using GeneralItems.Enums;
using System.Threading;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Methods;
using GeneralItems.IxvotixWrappers;
using FourierTransformLibrary;
using norleZo.ApplicationWide;
using norleZo.Channels;
using norleZo.ScopeSettings;
using norleZo.Inputs;
using norleZo.Operations;
using norleZo.Helpers;
using Zooming.Enums;
using Zooming.Helpers;
using System.Windows.Forms;
using Measurements.Interfaces;
using Measurements.Components.SingleChannel;
using Measurements.Components.SingleChannel.BaseClass;
using SharedOnlineAndViewer.Helpers;

namespace norleZo.Helpers
{
    /// <summary>
    /// Only the fields without NonSerialized survive serialization: the harmonic units, the
    /// fundamental modes, the frequency and harmonic ranges, and the shared spectrum/harmonic scope
    /// settings. DeSerialize copies those values from a deserialized instance into a live one. All
    /// plot objects, results and mouse state are rebuilt by the constructor instead.
    /// </summary>
    [Serializable]
    public class AnalysisManager : BindableBase, IDisposable, SharedOnlineAndViewer.Interfaces.IHarmonicAndSpectrumScopeContainer, Zooming.Interfaces.IZoomContainer
    {
        #region Variables
        /// <summary>
        /// Taken from the constructor argument. The view model itself is read from the static
        /// AppResources.MyMainViewModel, not from this instance.
        /// </summary>
        [NonSerialized]
        AppResources myAppResources;
        [NonSerialized]
        MainViewModelMulti mainViewModel;

        /// <summary>
        /// myResults holds the raw harmonic amplitudes returned by the evaluator.
        /// myConvertedResults holds the same values converted to MyHarmonicUnit; it is what the bar
        /// plot, the table rows and the y-axis limits read. Both start empty, so the y-axis update
        /// does nothing until the first analysis has produced data.
        /// </summary>
        [NonSerialized]
        double[] myResults = new double[0];
        [NonSerialized]
        double[] myConvertedResults = new double[0];

        /// <summary>
        /// Set from the length of myResults each time harmonics are displayed. It sizes the private
        /// copy made in DisplayHarmonicsSynched.
        /// </summary>
        [NonSerialized]
        uint availableHarmonics = 0;

        [NonSerialized]
        ObservableCollection<Input> inputs;

        /// <summary>
        /// True from the start of StartAnalysis until AnalyzeSynched finishes. While it is set, the
        /// unit, range and scope-size handlers do not queue their own commands. The analysis
        /// refreshes those views itself when it ends.
        /// </summary>
        [NonSerialized]
        bool IsBusy = false;

        /// <summary>
        /// Fixed list of 50 rows for harmonic orders 1 to 50, created once and never replaced.
        /// Index i holds order i + 1. The visible subset is copied into MyObservableResults for
        /// binding.
        /// </summary>
        [NonSerialized]
        List<HarmonicViewModel> allHarmonics = new List<HarmonicViewModel>();

        /// <summary>
        /// Snapshot of the channel chosen for analysis, taken when an analysis starts. The preview
        /// label and the channel colours keep using it even if the user later selects another
        /// channel.
        /// </summary>
        [NonSerialized]
        Channel _MyBufferedSelectedChannel;

        /// <summary>
        /// Not marked NonSerialized, so these shared window and spectrum settings are saved with
        /// the object. DeSerialize restores them.
        /// </summary>
        SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicsScope;

        /// <summary>
        /// The single data channel on each plot control, created in InitializeChannel. The harmonic
        /// channel is drawn in value (bar) mode.
        /// </summary>
        [NonSerialized]
        ScopeChannel myHarmonicsChannel;
        [NonSerialized]
        ScopeChannel myPreviewChannel;

        /// <summary>
        /// The extra axes that the channels draw against. On the preview plot, previewXAxis is in
        /// sample indices and previewDisplayedXAxis shows the same span in seconds.
        /// </summary>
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
        #endregion

        /// <summary>
        /// Order matters here. The plots must exist before the axes, the axes before the channels,
        /// and the harmonics x axis before InitializeRange, which writes its limits directly.
        /// InitializeUnits and InitializeCommands run late, so no queued command can fire before
        /// the plots and rows are ready. InititalizeScopeDragFunctionality runs last because it
        /// assigns MyScope, which SubscribeToZoomabilityChange later relies on. Any exception is
        /// logged and the instance is left partly built.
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
                // Created before the colour theme is applied. InitializeSpectumComputer reads its
                // MyWindowType when each analysis starts.
                MySharedSpectrumHarmonicScope = new SharedSpectrumHarmonicScope();
                mainViewModel.MyColorThemeVM.AdjustScopeColors(MyHarmonicScope, false);
                mainViewModel.MyColorThemeVM.AdjustScopeColors(MyPreviewScope, false);
                InitializeUnits();
                InitializeCommands();
                InititalizeScopeDragFunctionality();
            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Live view of the channel manager's connected channels. It is not cached, so bindings
        /// always see the current collection.
        /// </summary>
        public ObservableCollection<Channel> MyChannels => AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels;

        public Channel MyBufferedSelectedChannel
        {
            get { return _MyBufferedSelectedChannel; }
            set
            {
                _MyBufferedSelectedChannel = value;
                OnPropertyChanged("MyBufferedSelectedChannel");
            }
        }

        public SharedSpectrumHarmonicScope MySharedSpectrumHarmonicScope
        {
            get { return _MySharedSpectrumHarmonicsScope; }
            set
            {
                _MySharedSpectrumHarmonicsScope = value;
                OnPropertyChanged("MySharedSpectrumHarmonicScope");
            }
        }

        #region Commands
        [NonSerialized]
        DelegateCommandManual<object> _ComputeCommand;

        public DelegateCommandManual<object> ComputeCommand
        {
            get { return _ComputeCommand; }
            set { _ComputeCommand = value; }
        }
        /// <summary>
        /// Always enabled. Overlapping requests are serialized by LockChanges inside
        /// AnalyzeSynched, not refused here.
        /// </summary>
        private bool ComputeCommand_CanExecute(object obj)
        {
            return true;
        }

        private void ComputeCommand_Execute(object obj)
        {
            // Returns at once. The analysis runs on a thread-pool task and shows its own modal
            // busy window.
            ChangeAsync(AnalysisManagerAsyncCommands.Analyze);
        }

        private void InitializeCommands()
        {
            // OnCanExecuteChanged is raised once so bound controls query the always-true
            // CanExecute right after the command is created.
            ComputeCommand = new DelegateCommandManual<object>(ComputeCommand_Execute, ComputeCommand_CanExecute);
            ComputeCommand.OnCanExecuteChanged();
        }

        #endregion

        #region Concurrent Runner
        /// <summary>
        /// Each call starts a fresh Task.Run, so commands may start out of order. They still run
        /// one at a time because each handler locks BasicFlagsAndLocks.LockChanges.
        /// MyQueuedChangesCounter counts tasks in flight: it is raised on entry and lowered in
        /// finally under LockWorkerCounter, so it returns to its old value even when a command
        /// throws. TaskCanceledException is swallowed quietly. Any other exception is logged and
        /// never reaches the caller.
        /// </summary>
        public void ChangeAsync(AnalysisManagerAsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter += 1;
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
                        // Values outside the five handled commands do nothing but still raise and
                        // lower the counter.
                        default:
                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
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

        #region Show Harmonics
        bool _IsHarmonicsViewed;

        public bool IsHarmonicsViewed
        {
            get { return _IsHarmonicsViewed; }
            set
            {
                // The UI update and notification run only on a real change, so setting the same
                // value twice does not touch the plot.
                if (_IsHarmonicsViewed != value)
                {
                    _IsHarmonicsViewed = value;
                    UpdateHarmonicsViewablity();
                    OnPropertyChanged("IsHarmonicsViewed");
                }


            }
        }

        /// <summary>
        /// Called from the setter on whatever thread set the property. Off the UI thread it uses
        /// BeginInvoke, so the setter returns before the harmonics plot is hidden or shown. The
        /// range, size and data paths use the blocking Invoke instead.
        /// </summary>
        private void UpdateHarmonicsViewablity()
        {
            if (Dispatcher.CurrentDispatcher == AppResources.MyDispatcher)
                UpdateHarmonicsViewablityUI();
            else
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(UpdateHarmonicsViewablityUI));
        }
        private void UpdateHarmonicsViewablityUI()
        {
            try
            {
                MyHarmonicScope.Visible = _IsHarmonicsViewed;
            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region Harmonic Units
        [NonSerialized]
        HarmonicsUnitType _MyHarmonicUnit;

        TwoStateSingleSelectableCollection _MyHarmonicUnits;

        public HarmonicsUnitType MyHarmonicUnit
        {
            get { return _MyHarmonicUnit; }
            set
            {
                _MyHarmonicUnit = value;
                OnPropertyChanged("MyHarmonicUnit");
            }
        }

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
        /// The three unit items are added after the handler is attached. No item is marked selected
        /// here, so MyHarmonicUnit keeps its field default until a selection arrives, either from
        /// the user or from MyHarmonicUnits.DeSerialize.
        /// </summary>
        void InitializeUnits()
        {
            MyHarmonicUnits = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyHarmonicUnits.SelectionUpdated += new EventHandler<EventArgs>(MyHarmonicUnits_SelectionUpdated);

            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.dBp });
            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.Percentage });
            MyHarmonicUnits.AddItem(new HarmonicsUnit() { MyUnit = HarmonicsUnitType.Decimal });
        }

        /// <summary>
        /// The new unit is stored even during an analysis. Only the reconversion is skipped while
        /// IsBusy is set; the running analysis converts with the latest unit when it reaches
        /// SetData.
        /// </summary>
        private void MyHarmonicUnits_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyHarmonicUnits.MySelectedItem != null)
                MyHarmonicUnit = (MyHarmonicUnits.MySelectedItem as HarmonicsUnit).MyUnit;

            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.UnitsChanged);
        }
        /// <summary>
        /// Reconverts the stored raw amplitudes under LockChanges, so a unit change cannot
        /// interleave with an analysis writing myResults.
        /// </summary>
        private void SetHarmonicUnitsAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                SetData();
            }
        }
        #endregion

        #region Digit 

        [NonSerialized]
        HarmonicsDisplayFormType _MyDisplayForm;

        /// <summary>
        /// Setter raises no change notification. The value is set in InitializeDisplayForms and by
        /// the selection handler, and nothing shown here reads it.
        /// </summary>
        public HarmonicsDisplayFormType MyDisplayForm
        {
            get { return _MyDisplayForm; }
            set { _MyDisplayForm = value; }
        }

        TwoStateSingleSelectableCollection _MyDisplayForms;

        public TwoStateSingleSelectableCollection MyDisplayForms
        {
            get { return _MyDisplayForms; }
            set
            {
                _MyDisplayForms = value;
                OnPropertyChanged("MyDisplayForms");
            }
        }

        private void MyDisplayForms_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyDisplayForms.MySelectedItem != null)
                MyDisplayForm = (MyDisplayForms.MySelectedItem as HarmonicDisplayForm).MyForm;
        }

        /// <summary>
        /// The first item (Rectangular) is marked selected and copied into MyDisplayForm before the
        /// handler is attached. That handler therefore only ever sees later user changes.
        /// </summary>
        void InitializeDisplayForms()
        {
            MyDisplayForms = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDisplayForms.AddItem(new HarmonicDisplayForm() { MyForm = HarmonicsDisplayFormType.Rectangular });
            MyDisplayForms.AddItem(new HarmonicDisplayForm() { MyForm = HarmonicsDisplayFormType.Polar });
            MyDisplayForms.MyItems[0].IsSelected = true;
            MyDisplayForm = (MyDisplayForms.MyItems[0] as HarmonicDisplayForm).MyForm;
            MyDisplayForms.SelectionUpdated += new EventHandler<EventArgs>(MyDisplayForms_SelectionUpdated);
        }

        #endregion

        #region Observable Form

        [NonSerialized]
        ObservableCollection<HarmonicViewModel> _MyObservableResults;

        public ObservableCollection<HarmonicViewModel> MyObservableResults
        {
            get { return _MyObservableResults; }
            set
            {
                _MyObservableResults = value;
                OnPropertyChanged("MyObservableResults");
            }
        }

        /// <summary>
        /// Builds orders 1 to 50, all visible and not yet computed. Then it fills the bound
        /// collection so the table has rows before any analysis.
        /// </summary>
        private void InitializeTabularViewModel()
        {
            MyObservableResults = new ObservableCollection<HarmonicViewModel>();

            for (int i = 0; i < 50; i++)
            {
                allHarmonics.Add(new HarmonicViewModel() { IsComputed = false, IsVisible = true, MyOrder = i + 1 });
            }
            SetHarmonicOnUI();
        }

        /// <summary>
        /// Clears and rebuilds the bound collection from the IsVisible flags. The order always
        /// follows allHarmonics. Because it changes an ObservableCollection, it must run on the UI
        /// thread; every shown caller either runs there or marshals first.
        /// </summary>
        private void SetHarmonicOnUI()
        {
            MyObservableResults.Clear();
            for (int ic = 0; ic < allHarmonics.Count; ic++)
            {
                if (allHarmonics[ic].IsVisible)
                    MyObservableResults.Add(allHarmonics[ic]);
            }
        }
        #endregion

        #region Measurements
        [NonSerialized]
        ObservableCollection<Measurement> _MyMeasurements;

        public ObservableCollection<Measurement> MyMeasurements
        {
            get { return _MyMeasurements; }
            set
            {
                _MyMeasurements = value;
                OnPropertyChanged("MyMeasurements");
            }
        }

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
        Freq _MyFrequency;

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
        Period _MyPeriod;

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
        THD _MyTHD;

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
        THDN _MyTHDN;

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
        SINAD _MySINAD;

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
        SNR _MySNR;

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
        /// The six measurements are created once and kept in a fixed order. StartAnalysis resets
        /// each one's IsComputed flag and points its Container at the analysed channel.
        /// GetSpectrumResults fills five of the values and DisplayHarmonicsSynched derives the
        /// period.
        /// </summary>
        private void InitializeMeasurements()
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
        #endregion

        #region Ixvotix Scope

        [NonSerialized]
        Ixvotix.PlotLab.Scope _MyFFTScope;

        public Ixvotix.PlotLab.Scope MyFFTScope
        {
            get { return _MyFFTScope; }
            set { _MyFFTScope = value; }
        }

        [NonSerialized]
        Ixvotix.PlotLab.Scope _MyHarmonicScope;

        public Ixvotix.PlotLab.Scope MyHarmonicScope
        {
            get { return _MyHarmonicScope; }
            set { _MyHarmonicScope = value; }
        }

        [NonSerialized]
        Ixvotix.PlotLab.Scope _MyPreviewScope;

        public Ixvotix.PlotLab.Scope MyPreviewScope
        {
            get { return _MyPreviewScope; }
            set { _MyPreviewScope = value; }
        }
        /// <summary>
        /// The harmonics plot reacts to resizing so bar widths follow its width. The preview plot
        /// keeps the control's own mouse rectangle zoom but disables its wheel and keyboard zoom,
        /// because the wheel and arrow keys are handled by this class. It also routes ZoomChanged
        /// here so every zoom is recomputed and recorded in ZoomingHistory.
        /// </summary>
        void InitializeIxvotixScope()
        {
            MyHarmonicScope = new Ixvotix.PlotLab.Scope();
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyHarmonicScope, 10, 10);
            (MyHarmonicScope.Controls[0] as Label).Text = "Harmonics";
            MyHarmonicScope.SizeChanged += (s, e) => MyHarmonicsScope_SizeChanged(s, e);

            MyPreviewScope = new Ixvotix.PlotLab.Scope();
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyPreviewScope, 10, 10);
            (MyPreviewScope.Controls[0] as Label).Text = "Data";

            MyPreviewScope.Zooming.MouseWheelEnabled = false;

            MyPreviewScope.Zooming.KeyboardZoom = false;
            MyPreviewScope.Zooming.MouseZoom = true;
            MyPreviewScope.ShowFocus = false;

            MyPreviewScope.Zooming.HoldOnZoom = false;
            MyPreviewScope.Zooming.HoldWhileZooming = false;

            this.MyPreviewScope.CustomMouseHitLabel += MyPreviewScope_CustomMouseHitLabel;
            this.MyPreviewScope.ZoomChanged += MyPreviewScope_ZoomChanged;

            AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(MyPreviewScope);
        }

        /// <summary>
        /// Called by the plot after the user drags a zoom rectangle. The handler converts the
        /// request into this class's own limits rather than keeping the control's zoom.
        /// </summary>
        private void MyPreviewScope_ZoomChanged(object Sender, ZoomChangedEventArgs Args)
        {
            ZoomToLocationAsync(Args);
        }

        /// <summary>
        /// Turns the hovered point into a two-line label. XValue is a sample index, so it is
        /// divided by the sample rate. For example, sample 24000 at 48000 Hz shows as 0.5 s. The
        /// unit suffix is used only for Input channels; other channels get an empty unit string.
        /// Before any analysis the buffered channel is null and the default label is kept.
        /// </summary>
        private void MyPreviewScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
        {
            try
            {
                if (_MyBufferedSelectedChannel != null)
                {
                    double fSample = MyBufferedSelectedChannel.Info.SampleRateDouble;
                    string u = MyBufferedSelectedChannel is Input ? (MyBufferedSelectedChannel as Input).MyUnits : string.Empty;
                    Args.AxisLabel = $@"{GenericMethods.FormatDoublePrePostFormat("time: ", "s", Args.XValue / fSample, 3)}, {Environment.NewLine}{GenericMethods.FormatDoublePrePostFormat("value: ", u, Args.YValue, 3)}";
                }
            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(
                     this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Resizes made during an analysis are not queued. The analysis recomputes bar widths
        /// through SetLimits only when the range changes, so a resize while busy keeps the old
        /// width until the next resize or range change.
        /// </summary>
        private void MyHarmonicsScope_SizeChanged(object sender, EventArgs e)
        {
            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.ChangeScopeSize);

        }
        #endregion

        #region Range
        /// <summary>
        /// Selected harmonic orders, 1-based and inclusive. It is serialized and restored by
        /// DeSerialize. Its MinMaxChanged event drives the visible rows, the x-axis limits and the
        /// bar width.
        /// </summary>
        RangeInt _MyRange;

        public RangeInt MyRange
        {
            get { return _MyRange; }
            set
            {
                _MyRange = value;
                OnPropertyChanged("MyRange");
            }
        }

        [NonSerialized]
        int _MyRangeDiff;

        public int MyRangeDiff
        {
            get { return _MyRangeDiff; }
            set
            {
                _MyRangeDiff = value;
                OnPropertyChanged("MyRangeDiff");
            }
        }

        /// <summary>
        /// The first layout is applied synchronously with 0-based indices 0 and 49, covering orders
        /// 1 to 50. At this point the result arrays are empty, so only the rows, the x axis and the
        /// bar width are set.
        /// </summary>
        void InitializeRange()
        {
            MyRange = new RangeInt(1, 50);
            MyRange.MinMaxChanged += new EventHandler<EventArgs>(MyRange_MinMaxChanged);
            SetLimitsRunOnUI(0, 49);
        }

        /// <summary>
        /// MyRangeDiff is the inclusive count of selected orders. For example, orders 3 to 7 give 7
        /// − 3 + 1 = 5. It is updated even while busy, but the layout refresh is queued only when
        /// no analysis is running.
        /// </summary>
        private void MyRange_MinMaxChanged(object sender, EventArgs e)
        {
            if (!IsBusy)
                ChangeAsync(AnalysisManagerAsyncCommands.SetLimits);

            MyRangeDiff = MyRange.MyMax - MyRange.MyMin + 1;
        }
        private void SetLimitsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                SetLimitsRunInBack();
            }
        }

        /// <summary>
        /// The loop starts with lMin 2 and lMax 1, so it always reads the range at least once. It
        /// then rereads until it sees a pair with min not above max, converting both to 0-based
        /// indices. Rows below, inside and above that span get their IsVisible set. For example,
        /// orders 3 to 7 hide rows 0 and 1, show rows 2 to 6, and hide rows 7 to 49. The plot and
        /// the bound collection are then updated on the UI thread with a blocking Invoke.
        /// </summary>
        private void SetLimitsRunInBack()
        {
            int lMin = 2, lMax = 1;
            while (lMin > lMax)
            {

                lMax = MyRange.MyMax - 1;
                lMin = MyRange.MyMin - 1;
            }
            for (int i = 0; i < lMin; i++)
                allHarmonics[i].IsVisible = false;
            for (int i = lMin; i <= lMax; i++)
                allHarmonics[i].IsVisible = true;
            for (int i = lMax + 1; i < allHarmonics.Count; i++)
                allHarmonics[i].IsVisible = false;
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() =>
                {
                    SetLimitsRunOnUI(lMin, lMax);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            else
                SetLimitsRunOnUI(lMin, lMax);
        }

        /// <summary>
        /// Order k is drawn at x = k, that is at index + 1. Padding the limits by half a bar
        /// centres the end bars. For example, indices 0 to 49 give the axis 0.5 to 50.5. DataValue
        /// and Value are both set so the data view and the displayed limits match. The bar width
        /// and y limits are then recomputed for the new span.
        /// </summary>
        private void SetLimitsRunOnUI(int min, int max)
        {
            try
            {
                SetHarmonicOnUI();
                if (harmonicsXAxis != null)
                {
                    harmonicsXAxis.Min.DataValue = min + 0.5;
                    harmonicsXAxis.Min.Value = min + 0.5;
                    harmonicsXAxis.Max.DataValue = max + 1.5;
                    harmonicsXAxis.Max.Value = max + 1.5;
                }
                ChangeHarmonicsRunInBack(max - min + 1);
                UpdateYAxisRunInBack(min, max);

            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }


        #endregion

        #region Channel
        /// <summary>
        /// Both channels draw against axis index 1 on x and on y. Only the harmonics channel is put
        /// in value mode, so its points are drawn as bars at each order.
        /// </summary>
        void InitializeChannel()
        {
            MyHarmonicScope.Channels.Add();
            myHarmonicsChannel = MyHarmonicScope.Channels[0];
            myHarmonicsChannel.ChannelMode = Ixvotix.PlotLab.ScopeChannelMode.Value;
            myHarmonicsChannel.XAxisIndex = 1;
            myHarmonicsChannel.YAxisIndex = 1;

            MyPreviewScope.Channels.Add();
            myPreviewChannel = MyPreviewScope.Channels[0];
            myPreviewChannel.XAxisIndex = 1;
            myPreviewChannel.YAxisIndex = 1;
        }
        /// <summary>
        /// Reads the same consistent min/max pair as SetLimitsRunInBack, but only refreshes the bar
        /// width.
        /// </summary>
        private void ChangeHarmonicsWidthRunOnAync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                int lMin = 2, lMax = 1;
                while (lMin > lMax)
                {

                    lMax = MyRange.MyMax - 1;
                    lMin = MyRange.MyMin - 1;
                }
                ChangeHarmonicsRunInBack(lMax - lMin + 1);
            }
        }

        /// <summary>
        /// Shares the plot width among twice as many slots as there are bars, so bars and gaps are
        /// about equal. The result is clamped to 1..10 pixels. For example, a 600-pixel plot with
        /// 50 orders gives 600 / 100 = 6, while 5 orders gives 60, which is clamped to 10. The
        /// fraction is cut to an int on the UI thread.
        /// </summary>
        private void ChangeHarmonicsRunInBack(int range)
        {

            double channelWidth = ((MyHarmonicScope.Width) / (range * 2.0));

            if (channelWidth > 10) channelWidth = 10;
            else if (channelWidth < 1) channelWidth = 1;

            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() =>
                {
                    ChangeHarmonicsRunOnUI(channelWidth);
                }, System.Windows.Threading.DispatcherPriority.Normal);
            else
                ChangeHarmonicsRunOnUI(channelWidth);
        }

        private void ChangeHarmonicsRunOnUI(double width)
        {
            try
            {
                if (myHarmonicsChannel != null)
                    myHarmonicsChannel.Width = (int)width;

            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region Y Axis 
        /// <summary>
        /// Each plot gets one additional y axis. It is set up the same way on both: calculated
        /// ticks, a dashed zero line, and wheel, pan and toolbar off. This leaves y-axis changes
        /// only to this class's code.
        /// </summary>
        void InitializeYAxis()
        {
            MyHarmonicScope.YAxis.AdditionalAxes.Add();
            harmonicsYAxis = MyHarmonicScope.YAxis.AdditionalAxes[0].Axis;
            IxvotixMethods.InitializeYAxis(harmonicsYAxis);
            harmonicsYAxis.AxisLabel.Text = "Value";
            harmonicsYAxis.Visible = true;
            harmonicsYAxis.MajorTicks.Mode = MajorTicksMode.Caculated;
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
            previewYAxis.MajorTicks.Mode = MajorTicksMode.Caculated;
            previewYAxis.DataView.ZeroLine.Visible = true;
            previewYAxis.DataView.ZeroLine.Pen.Style = Vcl.PenStyle.Dash;
            previewYAxis.Zooming.MouseWheelEnabled = false;
            previewYAxis.Zooming.MousePan = false;
            previewYAxis.ToolBar.Visible = false;
        }
        /// <summary>
        /// The preview view currently shown: x in sample indices, y in signal values.
        /// ZoomToLocationXRunOnUI and ZoomToLocationYRunOnUI write it, and every new zoom rectangle
        /// is mapped onto it. The start values hold the initial view computed for each new data
        /// set.
        /// </summary>
        [NonSerialized]
        double lastMinSample = 0;
        [NonSerialized]
        double lastMaxSample = 10;
        [NonSerialized]
        double lastMinValue = -1;
        [NonSerialized]
        double lastMaxValue = +1;
        [NonSerialized]
        double startMinSample = 0;
        [NonSerialized]
        double startMaxSample = 10;
        [NonSerialized]
        double startMinValue = -1;
        [NonSerialized]
        double startMaxValue = +1;
        /// <summary>
        /// Limits on the preview span, set by DisplayPreviewData. The minimum ones are enforced in
        /// the zoom methods. Drag zooming clamps the per-division size to a tenth of each.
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
        /// The requested indices are clamped to the last available harmonic. For example, with 10
        /// results and maxX 49, maxX becomes 9. The y limits then come only from the computed,
        /// visible values. With no results yet, nothing changes.
        /// </summary>
        private void UpdateYAxisRunInBack(int minX, int maxX)
        {
            if (myConvertedResults.Length != 0)
            {
                minX = myConvertedResults.Length <= minX ? myConvertedResults.Length - 1 : minX;
                maxX = myConvertedResults.Length <= maxX ? myConvertedResults.Length - 1 : maxX;
                double min, max;
                GenericMethods.GetMinMaxValues(myConvertedResults, out min, out max, minX, maxX);
                if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                    AppResources.MyDispatcher.Invoke(() =>
                    {
                        UpdateYAxisRunOnUI(min, max);
                    }, System.Windows.Threading.DispatcherPriority.Normal);
                else
                    UpdateYAxisRunOnUI(min, max);
            }
        }
        /// <summary>
        /// Examples: min 2, max 8 become 0 to 8, and the 5% margin of 0.4 gives −0.4 to 8.4. Min
        /// −3, max −1 become −3 to 0. All zeros become −0.5 to 0.5 and then −0.55 to 0.55, so the
        /// axis never has zero height. The axis title is set to the unit's enum name.
        /// </summary>
        private void UpdateYAxisRunOnUI(double min, double max)
        {
            try
            {
                // When all values share a sign, the axis is extended to include zero, so bars always
                // grow from the zero line.
                bool minIsPositive = min > 0 && max > 0;
                bool maxIsNegative = min < 0 && max < 0;
                bool minAndMaxAreZero = min == 0 && max == 0;
                if (maxIsNegative)
                    max = 0;
                else if (minIsPositive)
                    min = 0;
                else if (minAndMaxAreZero)
                {
                    min = -0.5;
                    max = +0.5;
                }
                double diff = (max - min) * 0.05;
                harmonicsYAxis.Min.DataValue = min - diff;
                harmonicsYAxis.Min.Value = min - diff;
                harmonicsYAxis.Max.DataValue = max + diff;
                harmonicsYAxis.Max.Value = max + diff;
                harmonicsYAxis.AxisLabel.Text = MyHarmonicUnit.ToString();

            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion

        #region X Axis
        /// <summary>
        /// The harmonics x axis and previewXAxis use the additional x axis already there after the
        /// plot setup call. On the preview plot a second one is added for the time display, which
        /// ZoomToLocationXRunOnUI keeps in seconds next to the sample-index axis.
        /// </summary>
        void InitializeXAxis()
        {
            harmonicsXAxis = MyHarmonicScope.XAxis.AdditionalAxes[0].Axis;
            harmonicsXAxis.AxisLabel.Text = "Order";
            harmonicsXAxis.Visible = true;
            harmonicsXAxis.Zooming.MousePan = false;
            harmonicsXAxis.Zooming.MouseWheelEnabled = false;
            harmonicsXAxis.ToolBar.Visible = false;
            harmonicsXAxis.MajorTicks.Mode = MajorTicksMode.Caculated;

            previewXAxis = MyPreviewScope.XAxis.AdditionalAxes[0].Axis;
            MyPreviewScope.XAxis.AdditionalAxes.Add();
            previewDisplayedXAxis = MyPreviewScope.XAxis.AdditionalAxes[1].Axis;
            IxvotixMethods.InitializeXAxis(previewDisplayedXAxis);
            previewDisplayedXAxis.AxisLabel.Text = "Time (s)";
            previewDisplayedXAxis.Visible = true;
            previewDisplayedXAxis.MajorTicks.Mode = MajorTicksMode.Caculated;
            previewDisplayedXAxis.Zooming.MousePan = false;
            previewDisplayedXAxis.Zooming.MouseWheelEnabled = false;
            previewDisplayedXAxis.ToolBar.Visible = false;
        }

        #endregion

        #region Spectrum Computer
        /// <summary>
        /// Reads the buffered order and sample rate, so it must run after AnalyzeSynched has copied
        /// them from the source info. The window type comes from the shared scope settings at that
        /// moment.
        /// </summary>
        void InitializeSpectumComputer()
        {
            spectrumComputer = new SpectrumComputerVM(MySharedSpectrumHarmonicScope.MyWindowType, 1d, bufferedOrder, 50, bufferedDataRateDouble);
        }
        /// <summary>
        /// A computer is created and disposed for every analysis, so settings from one run never
        /// carry over to the next.
        /// </summary>
        void ClearSpectrumComputer()
        {
            spectrumComputer.Dispose();
            spectrumComputer = null;
        }

        /// <summary>
        /// Copies the evaluator's scalar results into the measurement objects and takes its
        /// harmonic amplitude array as myResults. Display follows at once. This runs while
        /// AnalyzeSynched already holds LockChanges, and DisplayHarmonicsSynched locks it again;
        /// this works because Monitor locks are re-entrant for the owning thread.
        /// </summary>
        void GetSpectrumResults()
        {
            MyFrequency.MyValue = spectrumComputer.Evaluator.FundamentalFrequency;
            MyTHD.MyValue = spectrumComputer.Evaluator.THD;
            MyTHDN.MyValue = spectrumComputer.Evaluator.THDPN;
            MySNR.MyValue = spectrumComputer.Evaluator.SNR;
            MySINAD.MyValue = spectrumComputer.Evaluator.SINAD;

            myResults = spectrumComputer.Evaluator.HarmonicsAmplitudes;
            DisplayHarmonicsSynched();
        }

        [NonSerialized]
        SpectrumComputerVM spectrumComputer;
        #endregion

        /// <summary>
        /// Lock order is LockChanges, then LockSpatialDisplay, then LockSpectralDisplay. Any other
        /// code taking these locks together must use the same order, or the two could deadlock. The
        /// channel and its source info are sampled once at the player's current time. For an
        /// Operation, the first input's info supplies order, size and sample rate. Failures, and
        /// channels that report analysis as impossible, end in one error dialog shown after the
        /// busy window closes. IsBusy is cleared on every path.
        /// </summary>
        private void AnalyzeSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                string message = string.Empty;
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Analysis in progress ............";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        lock (BasicFlagsAndLocks.LockSpectralDisplay)
                        {
                            double currentTime = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.CurrentTime;
                            MyBufferedSelectedChannel = mainViewModel.MyChannelManager.SelectedChannelAnalysis;
                            if (MyBufferedSelectedChannel.Info.IsAnalysisPossible)
                            {
                                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Collecting Data ............";
                                SourceInfo info;
                                if (MyBufferedSelectedChannel is Input)
                                    info = MyBufferedSelectedChannel.Info;
                                else
                                    info = (MyBufferedSelectedChannel as Operation).AllInputs[0].Info;
                                bufferedOrder = (uint)info.DetailedOrder;
                                bufferedSize = info.DetailedSize;
                                bufferedHalfSize = info.DetailedHalfSize;
                                bufferedDataRateDouble = info.SampleRateDouble;
                                bufferedDataRateDecimal = info.SampleRateDecimal;


                                // Data is collected before the inputs' AnalysisData arrays are
                                // reset. A null result skips the computation silently, with no
                                // message.
                                var dataArray = MyBufferedSelectedChannel.CollectDataForAnalysis(currentTime);
                                ClearArrays();
                                if (dataArray != null)
                                {
                                    mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Performing Computations ............";
                                    InitializeSpectumComputer();
                                    StartAnalysis(dataArray);
                                    ClearSpectrumComputer();
                                }
                            }
                            else
                            {
                                message = MyBufferedSelectedChannel.Info.AnalysisImpossibleMessage;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                    message = e.Message;
                }
                IsBusy = false;
                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
                if (message != string.Empty)
                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel(@"Error in Computation!", message, System.Windows.MessageBoxButton.OK));
            }
        }

        /// <summary>
        /// Gives every input an empty AnalysisData array after collection. Exceptions from single
        /// inputs are ignored so the rest are still cleared.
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
                {
                }
            }
        }

        /// <summary>
        /// Replaces myResults with a private copy of the same length, so later conversions do not
        /// write into the evaluator's array. The period is 1 divided by the measured fundamental.
        /// </summary>
        private void DisplayHarmonicsSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                availableHarmonics = (uint)myResults.Length;
                MyPeriod.MyValue = 1 / MyFrequency.MyValue;
                double[] data = new double[availableHarmonics];
                for (uint i = 0; i < availableHarmonics; i++)
                {
                    data[i] = myResults[i];
                }
                myResults = data;
                SetData();
            }
        }

        /// <summary>
        /// Converts the raw amplitudes into the selected unit, into myConvertedResults. It then
        /// writes the first n values into the rows and marks them computed. Rows beyond the result
        /// count keep IsComputed false, as StartAnalysis reset them. The x values are the 1-based
        /// orders, so result index 0 plots at x = 1, matching the half-bar padding of the x axis.
        /// The plot update runs on the UI thread, and then the y limits are refit to the selected
        /// range.
        /// </summary>
        private void SetData()
        {
            if (myResults.Length != 0)
                UnitConverter.ConvertMITNSByRef(ref myResults, MyHarmonicUnit, ref myConvertedResults);
            double[] x = new double[myConvertedResults.Length];
            for (int i = 0; i < myConvertedResults.Length; i++)
                x[i] = i + 1;

            for (int i = 0; i < allHarmonics.Count; i++)
            {
                if (i < myConvertedResults.Length)
                {
                    allHarmonics[i].MyValue = myConvertedResults[i];
                    allHarmonics[i].IsComputed = true;
                }
            }

            inputs = AppResources.MyMainViewModel.MyInputs;

            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(() =>
                {
                    try
                    {
                        myHarmonicsChannel.Data.SetXYData(x, myConvertedResults);
                        SetHarmonicOnUI();
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
            else
            {
                myHarmonicsChannel.Data.SetXYData(x, myConvertedResults);
                SetHarmonicOnUI();
            }
            UpdateYAxisRunInBack(MyRange.MyMin - 1, MyRange.MyMax - 1);
        }
        /// <summary>
        /// Public, but it needs spectrumComputer and MyBufferedSelectedChannel already set, so it
        /// only works between InitializeSpectumComputer and ClearSpectrumComputer inside
        /// AnalyzeSynched. It sets IsBusy and points the measurements at the channel. It passes the
        /// fundamental mode and frequency window to the evaluator, computes, and then colours both
        /// plots with the channel's brush colour before drawing the preview.
        /// </summary>
        public void StartAnalysis(double[] dataArray)
        {
            IsBusy = true;

            IMeasurementContainer measurementContainer = new MeasurementContainer() { MyName = MyBufferedSelectedChannel.MyName, AssignedBrush = MyBufferedSelectedChannel.AssignedBrush };
            for (int i = 0; i < MyMeasurements.Count; i++)
            {
                MyMeasurements[i].Container = MyBufferedSelectedChannel;
                MyMeasurements[i].IsComputed = false;
            }

            Container = MyBufferedSelectedChannel;
            BackupContainer = MyBufferedSelectedChannel;
            Color c = ColorConverters.GetColor(MyBufferedSelectedChannel.AssignedBrush.Color);

            for (int i = 0; i < allHarmonics.Count; i++)
                allHarmonics[i].IsComputed = false;

            spectrumComputer.Evaluator.FundamentalSelectionMode = FundamentalMode;
            spectrumComputer.Evaluator.MinFrequency = FrequencyRange.MyMin;
            spectrumComputer.Evaluator.MaxFrequency = FrequencyRange.MyMax;
            spectrumComputer.Evaluator.Compute(dataArray, true, false);
            GetSpectrumResults();

            // previewSecToBin is the sample rate and previewBinToSec its inverse. For example,
            // 48000 Hz gives about 20.8 µs per sample; the time axis multiplies sample indices by
            // this.
            previewSecToBin = MyBufferedSelectedChannel.Info.SampleRateDouble;
            previewBinToSec = 1 / previewSecToBin;
            // The UI work runs through a blocking Invoke, so the preview is drawn before
            // AnalyzeSynched closes the busy window.
            AppResources.MyDispatcher.Invoke(() =>

            {
                try
                {
                    myHarmonicsChannel.Color = c;
                    harmonicsYAxis.DataView.ZeroLine.Pen.Color = c;

                    myPreviewChannel.Color = c;
                    previewYAxis.DataView.ZeroLine.Pen.Color = c;

                    DisplayPreviewData(dataArray);
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
            , System.Windows.Threading.DispatcherPriority.Normal);
        }

        #region Fundamentals
        TwoStateSingleSelectableCollection _FundamentalModes;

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
        FundamentalSelectionModeTypes _FundamentalMode;

        public FundamentalSelectionModeTypes FundamentalMode
        {
            get { return _FundamentalMode; }
            set { _FundamentalMode = value; }
        }
        RangeDouble _FrequencyRange;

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
        /// FrequencyRange starts as a default RangeDouble. It is passed to the evaluator on every
        /// analysis, whichever mode is chosen. No mode is selected here; FundamentalMode keeps its
        /// field default until a selection event or FundamentalModes.DeSerialize.
        /// </summary>
        private void InitializeFundamentalSelection()
        {
            FrequencyRange = new RangeDouble();
            FundamentalModes = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            FundamentalModes.SelectionUpdated += new EventHandler<EventArgs>(FundamentalModes_SelectionUpdated);
            FundamentalModes.AddItem(new FundamentalSelectionModes() { Mode = FundamentalSelectionModeTypes.MaxPower, MyName = "Fundamental has the maximum power" });
            FundamentalModes.AddItem(new FundamentalSelectionModes() { Mode = FundamentalSelectionModeTypes.Range, MyName = "Fundamental range is known" });
        }

        /// <summary>
        /// IsRangeEnabled is true only for the Range mode, so the frequency range input can be
        /// enabled only when it applies.
        /// </summary>
        private void FundamentalModes_SelectionUpdated(object sender, EventArgs e)
        {
            FundamentalMode = (FundamentalModes.MySelectedItem as FundamentalSelectionModes).Mode;
            IsRangeEnabled = FundamentalMode == FundamentalSelectionModeTypes.Range;
        }
        #endregion

        #region Spectrum

        public bool IsSpectrumViewed { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        #endregion

        #region Preview Scope 

        /// <summary>
        /// Conversion factors between preview sample indices and seconds. They are set per analysis
        /// in StartAnalysis.
        /// </summary>
        [NonSerialized]
        double previewSecToBin = 1, previewBinToSec = 1;

        [NonSerialized]
        double[] previewData = new double[0];
        /// <summary>
        /// Redraws the stored previewData and stretches the sample axis to its last index. It then
        /// re-derives the keyboard and drag units from the new x limits.
        /// </summary>
        void DisplayPreviewData()
        {
            try
            {
                myPreviewChannel.Data.SetYData(previewData);
                previewXAxis.Max.Value = (previewData.Length - 1);
                previewXAxis.Max.DataValue = previewXAxis.Max.Value;
                SetNewXPositionDivision();

            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }
        /// <summary>
        /// Sets the starting view from the data range padded by 20% on each side. For example, data
        /// from −1 to 1 gives −1.4 to 1.4. A flat signal at v gets v−1 to v+1 instead. The padded
        /// height then limits y zoom to between 1/100 and 2 times that height; for the example
        /// these are 0.028 and 5.6. X zoom is limited to between 4 samples and twice the data
        /// length. Zoom history is cleared because older entries refer to the previous data.
        /// </summary>
        private void DisplayPreviewData(double[] data)
        {
            try
            {
                myPreviewChannel.Data.SetYData(data);
                GenericMethods.GetMinMaxValues(data, out startMinValue, out startMaxValue);
                startMinSample = 0;
                startMaxSample = data.Length - 1;
                double diff;
                diff = startMaxValue - startMinValue;
                if (startMaxValue == startMinValue)
                {
                    startMaxValue = startMinValue + 1;
                    startMinValue = startMinValue - 1;

                }
                else
                {
                    startMaxValue = diff * 0.2 + startMaxValue;
                    startMinValue = startMinValue - diff * 0.2;
                }
                diff = startMaxValue - startMinValue;
                maxYDiff = diff * 2;
                minYDiff = diff / 100;
                maxXDiff = data.Length * 2;
                minXDiff = 4;
                ZoomToLocationBothXYRunOnUI(startMinSample, startMaxSample, startMinValue, startMaxValue);
                AppResources.MyMainViewModel.ZoomingHistory.ClearPreviewAnalysisHistory();
            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Only a rectangle that narrows some side is handled. The control's own zoom is undone at
        /// once, and the request is recomputed on a worker task against this class's limits. A zoom
        /// that widens every side gets no response here. The task counts itself in
        /// MyQueuedChangesCounter like the ChangeAsync tasks.
        /// </summary>
        private void ZoomToLocationAsync(ZoomChangedEventArgs Args)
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
                YOldMin = Args.ZoomValues.YOldMin
            };
            if ((ranges.XMax < ranges.XOldMax) || (ranges.XMin > ranges.XOldMin) || (ranges.YMax < ranges.YOldMax || ranges.YMin > ranges.YOldMin))
            {
                MyPreviewScope.UndoZoom();
                Task.Run(() =>
                {

                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter += 1;
                    }
                    try
                    {
                        ZoomToLocationRunOnAsync(ranges);
                    }
                    catch (TaskCanceledException)
                    { }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }
                    finally
                    {
                        lock (BasicFlagsAndLocks.LockWorkerCounter)
                        {
                            BasicFlagsAndLocks.MyQueuedChangesCounter -= 1;
                        }
                    }
                });
            }


        }

        private void ZoomToLocationRunOnAsync(RealRanges ranges)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                ZoomToLocationRunInBack(ranges);
            }

        }

        /// <summary>
        /// The rectangle is turned into fractions of the old display. For x: XMin / width. For y:
        /// (Y + YOldMax) / height. For example, an old y display of −5 to 5 maps −5 to 0 and 5 to
        /// 1. Those fractions are applied to the last sample and value view. For example, x
        /// fractions 0.25 and 0.5 of samples 0..1000 give 250..500. A zero-width sample view is
        /// left unchanged. Before applying, the current view is stored in a new history entry for
        /// the active zoom mode, so UndoZoom can restore it.
        /// </summary>
        private void ZoomToLocationRunInBack(RealRanges ranges)
        {
            if (lastMinSample == lastMaxSample)
            {
                return;
            }

            double ChannelYDisplayHeight = ranges.YOldMax - ranges.YOldMin;
            double ChannelXDisplayWidth = (ranges.XOldMax - ranges.XOldMin);
            double xMin = (ranges.XMin) / ChannelXDisplayWidth;
            double xMax = (ranges.XMax) / ChannelXDisplayWidth;
            double yMin = (ranges.YMin + ranges.YOldMax) / ChannelYDisplayHeight;
            double yMax = (ranges.YMax + ranges.YOldMax) / ChannelYDisplayHeight;

            double diffSample = lastMaxSample - lastMinSample;
            double diffValue = lastMaxValue - lastMinValue;

            double currentMinSample = lastMinSample + xMin * diffSample;
            double currentMaxSample = lastMinSample + xMax * diffSample;
            double currentMinValue = lastMinValue + yMin * diffValue;
            double currentMaxValue = lastMinValue + yMax * diffValue;
            if (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode == ZoomModeTypes.BothXY)
            {
                ZoomInternalOperation zoomInternal = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                zoomInternal.Division1 = lastMinSample;
                zoomInternal.Division2 = lastMaxSample;
                zoomInternal.Position1 = lastMinValue;
                zoomInternal.Position2 = lastMaxValue;
                zoomInternal.ZoomMode = ZoomModeTypes.BothXY;
                AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationBothXYRunOnUI(currentMinSample, currentMaxSample, currentMinValue, currentMaxValue)));
            }

            else if (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode == ZoomModeTypes.X)
            {
                ZoomInternalOperation zoomInternal = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                zoomInternal.Division1 = lastMinSample;
                zoomInternal.Division2 = lastMaxSample;
                zoomInternal.ZoomMode = ZoomModeTypes.X;
                AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationXRunOnUI(currentMinSample, currentMaxSample)));

            }
            else
            {
                ZoomInternalOperation zoomInternal = AppResources.MyMainViewModel.ZoomingHistory.GetNewPreviewAnalysisOperation();
                zoomInternal.Position1 = lastMinValue;
                zoomInternal.Position2 = lastMaxValue;
                zoomInternal.ZoomMode = ZoomModeTypes.Y;
                AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationYRunOnUI(currentMinValue, currentMaxValue)));
            }



        }


        private void ZoomToLocationBothXYRunOnUI(double min, double max, double minVal, double maxVal)
        {
            try
            {
                ZoomToLocationXRunOnUI(min, max);
                ZoomToLocationYRunOnUI(minVal, maxVal);
            }
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// A span below minXDiff is widened about its centre. For example, with the 4-sample
        /// minimum, 100..101 becomes 98.5..102.5. The time axis shows the same span in seconds
        /// through previewBinToSec, and the last sample view is updated for later zoom mapping.
        /// Must run on the UI thread.
        /// </summary>
        private void ZoomToLocationXRunOnUI(double min, double max)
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
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// A value span below minYDiff is widened about its centre like the x case. The last value
        /// view is updated, and the division and position units used by keys, wheel and drag are
        /// re-derived.
        /// </summary>
        private void ZoomToLocationYRunOnUI(double minVal, double maxVal)
        {
            try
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
            catch (Exception e)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Restores the limits saved before a zoom: Division1/2 are the sample bounds and
        /// Position1/2 the value bounds. The limits go through the same UI-thread zoom methods, so
        /// the minimum spans still apply. ZoomModeTypes.None entries are ignored.
        /// </summary>
        public void UndoZoom(Zooming.Helpers.ZoomInternalOperation historyItem)
        {
            switch (historyItem.ZoomMode)
            {
                case ZoomModeTypes.BothXY:
                    AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationBothXYRunOnUI(historyItem.Division1, historyItem.Division2, historyItem.Position1, historyItem.Position2)));
                    break;
                case ZoomModeTypes.X:
                    AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationXRunOnUI(historyItem.Division1, historyItem.Division2)));
                    break;

                case ZoomModeTypes.Y:
                    AppResources.MyDispatcher.Invoke((Action)(() => ZoomToLocationYRunOnUI(historyItem.Position1, historyItem.Position2)));
                    break;
            }
        }

        /// <summary>
        /// Applies one colour to the four visible axes. previewXAxis, the sample-index axis, is not
        /// recoloured.
        /// </summary>
        public void SetColors(Color color)
        {
            harmonicsXAxis.Color = color;
            harmonicsXAxis.TrackColor = color;
            harmonicsXAxis.Font.Color = color;

            harmonicsYAxis.Color = color;
            harmonicsYAxis.TrackColor = color;
            harmonicsYAxis.Font.Color = color;

            previewDisplayedXAxis.Color = color;
            previewDisplayedXAxis.TrackColor = color;
            previewDisplayedXAxis.Font.Color = color;

            previewYAxis.Color = color;
            previewYAxis.TrackColor = color;
            previewYAxis.Font.Color = color;
        }

        /// <summary>
        /// Attaches to the shared zoom history and calls both handlers once, so the current
        /// zoomability and mode take effect at once. It uses MyScope, so it must be called after
        /// the constructor.
        /// </summary>
        public void SubscribeToZoomabilityChange()
        {
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += new EventHandler<EventArgs>(ZoomingHistory_IsZoomableChanged);
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += new EventHandler<EventArgs>(ZoomingHistory_ZoomModeChanged);
            ZoomingHistory_IsZoomableChanged(this, null);
            ZoomingHistory_ZoomModeChanged(this, null);

        }

        /// <summary>
        /// Maps the shared zoom mode onto the preview plot's rectangle mode. None leaves the
        /// previous mode in place; right-click selects None through ZoomingHistory.
        /// </summary>
        private void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
        {
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
            {
                case Zooming.Enums.ZoomModeTypes.BothXY:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.BothXY;
                    break;
                case Zooming.Enums.ZoomModeTypes.X:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.X;
                    break;
                case Zooming.Enums.ZoomModeTypes.Y:
                    MyPreviewScope.Zooming.Mode = DisplayZoomMode.Y;
                    break;
                case Zooming.Enums.ZoomModeTypes.None:
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Left-button panning is enabled only when mouse zoom is off, so a left drag is either a
        /// zoom rectangle or a pan, never both.
        /// </summary>
        private void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
        {
            MyPreviewScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
        }

        /// <summary>
        /// The view is ten divisions wide, starting at position. For example, position 100 and
        /// division 20 show samples 100 to 300.
        /// </summary>
        private void SetXAxis(double position, double division)
        {
            double max = position + division * 10;

            double min = position;

            ZoomToLocationXRunOnUI(min, max);
        }

        /// <summary>
        /// Position is the negated centre of the value view, and the view is ten divisions tall.
        /// For example, position −1 and division 0.6 show −2 to 4.
        /// </summary>
        private void SetYAxis(double position, double division)
        {
            double mid = division * 10 * 0.5;
            double max = -position + mid;
            double min = -position - mid;

            ZoomToLocationYRunOnUI(min, max);
        }

        /// <summary>
        /// Inverse of SetXAxis. For example, samples 0 to 1000 give position 0, division 100 and a
        /// small step of 10. That step is what the Left and Right keys move by.
        /// </summary>
        private void SetNewXPositionDivision()
        {
            myPositionX = previewXAxis.Min.Value;
            myDivisionX = (previewXAxis.Max.Value - previewXAxis.Min.Value) / 10;
            myPositionXSmallChange = (myDivisionX) / 10;
        }

        /// <summary>
        /// Inverse of SetYAxis. For example, −2 to 4 gives position −1, division 0.6 and a small
        /// step of 0.06, used by the Up and Down keys and the wheel.
        /// </summary>
        private void SetNewYPositionDivision()
        {
            myPositionY = -(previewYAxis.Min.Value + previewYAxis.Max.Value) / 2;
            myDivisionY = (previewYAxis.Max.Value - previewYAxis.Min.Value) / 10;
            myPositionYSmallChange = (myDivisionY) / 10;
        }

        private void SetCursorType()
        {
        }


        /// <summary>
        /// Points MyScope at the preview plot and connects the mouse and keyboard handlers.
        /// Together they pan and zoom by editing the division and position values directly.
        /// </summary>
        private void InititalizeScopeDragFunctionality()
        {
            MyScope = MyPreviewScope;
            MyScope.MouseWheel += new System.Windows.Forms.MouseEventHandler(MyScope_MouseWheel);
            MyScope.MouseClick += (s, e) => MyScope_MouseClick(s, e);
            MyScope.MouseEnter += (s, e) => MyScope_MouseEnter(s, e);
            MyScope.MouseLeave += (s, e) => MyScope_MouseLeave(s, e);

            MyScope.MouseDown += new System.Windows.Forms.MouseEventHandler(MyScope_MouseDown);
            MyScope.MouseUp += new System.Windows.Forms.MouseEventHandler(MyScope_MouseUp);
            MyScope.MouseMove += new System.Windows.Forms.MouseEventHandler(MyScope_MouseMove);

            MyScope.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(MyScope_PreviewKeyDown);
        }

        /// <summary>
        /// Marking the arrows as input keys keeps them from moving focus, so they reach this
        /// handler. Up adds a small step to the position, which lowers both y limits. For example,
        /// a 0.6 division moves the view by 0.06. Left and Right shift the x start by a tenth of a
        /// division. Other keys are left to normal handling.
        /// </summary>
        private void MyScope_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = true;

            if (e.KeyData == System.Windows.Forms.Keys.Up)
            {
                double newPosY = myPositionY + myPositionYSmallChange;
                SetYAxis(newPosY, myDivisionY);
            }
            else if (e.KeyData == System.Windows.Forms.Keys.Down)
            {
                double newPosY = myPositionY - myPositionYSmallChange;
                SetYAxis(newPosY, myDivisionY);
            }
            else if (e.KeyData == System.Windows.Forms.Keys.Left)
            {
                double newPosX = myPositionX - myPositionXSmallChange;
                SetXAxis(newPosX, myDivisionX);
            }
            else if (e.KeyData == System.Windows.Forms.Keys.Right)
            {
                double newPosX = myPositionX + myPositionXSmallChange;
                SetXAxis(newPosX, myDivisionX);
            }
            else
                e.IsInputKey = false;
        }

        [NonSerialized]
        Stopwatch sw = new Stopwatch();

        private void MyScope_MouseClick(object sender, EventArgs e)
        {
            isMouseInside = true;
        }

        private void MyScope_MouseLeave(object sender, EventArgs e)
        {
            MouseLeave();
        }
        /// <summary>
        /// Clears all pressed-button flags, so a drag cannot continue after the cursor leaves and
        /// comes back.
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void MyScope_MouseEnter(object sender, EventArgs e)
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
        /// <summary>
        /// The wheel moves the y view by a tenth of a division per notch, in the same direction as
        /// the arrow keys. It is ignored while any button is held. A wheel event with the cursor
        /// outside the control is treated as leaving.
        /// </summary>
        private void MyScope_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (isMouseInside)
            {
                try
                {

                    if (MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
                    {
                        if ((mouseLeftPressed || mouseRightPressed) || mouseMiddlePressed)
                            return;

                        if (e.Delta > 0)
                        {
                            double newPosY = myPositionY + myPositionYSmallChange;
                            SetYAxis(newPosY, myDivisionY);

                        }
                        else
                        {
                            double newPosY = myPositionY - myPositionYSmallChange;
                            SetYAxis(newPosY, myDivisionY);
                        }

                    }
                    else
                        MouseLeave();
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
                }

            }
        }

        /// <summary>
        /// Stores the data position under the click so zooming keeps that point fixed. For example,
        /// division 100, position 0 and a click 3 divisions in give a reference of 300. A later
        /// division of 50 then sets the position to 300 − 150 = 150.
        /// </summary>
        private void SetXAxisDragZoomReferences(double pointOfClick)
        {
            baseXDivision = myDivisionX;
            pointOfClickX = pointOfClick;
            baseXPositionForDivRef = baseXDivision * pointOfClick + myPositionX;
        }

        /// <summary>
        /// Y version of the fixed-point reference. Here the click is measured in divisions above
        /// the centre, and the sign matches SetYAxis's negated position.
        /// </summary>
        private void SetYAxisDragZoomReferences(double pointOfClick)
        {
            baseYDivision = myDivisionY;
            pointOfClickY = pointOfClick;
            baseYPositionForDivRef = myPositionY - baseYDivision * pointOfClick;
        }
        /// <summary>
        /// The released button's flag is cleared, and the drag references are re-based at the
        /// release point with the current view. Any button still held continues from there without
        /// a jump.
        /// </summary>
        private void MyScope_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else if (e.Button == System.Windows.Forms.MouseButtons.Left && isLeftClickEnabled)
                    mouseLeftPressed = false;

                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                    mouseRightPressed = false;
                else if (e.Button == System.Windows.Forms.MouseButtons.Middle)
                    mouseMiddlePressed = false;

                pressedLocation = e.Location;
                xDelta = 1f;
                yDelta = 1f;

                double yHit = pressedLocation.Y - MyScope.DataView.Top;
                double clickValueY = (0.5f - yHit / MyScope.DataView.Height) * 10;

                double xHit = pressedLocation.X - MyScope.DataView.Left;
                double clickValueX = xHit / MyScope.DataView.Width * 10;

                if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(clickValueX);
                    SetYAxisDragZoomReferences(clickValueY);
                }
                else if (mouseLeftPressed)
                {
                    xPositionDelta = MyScope.Width / 10;
                    yPositionDelta = MyScope.Height / 10;
                    baseYPosition = myPositionY;
                    baseXPosition = myPositionX;
                }

                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
        /// <summary>
        /// A right press within the system double-click time of the previous one undoes the last
        /// preview zoom. Otherwise the stopwatch starts timing. Every right press also switches the
        /// shared zoom mode to None. Click coordinates are turned into divisions: x from 0 at the
        /// data view's left to 10 at its right, and y from +5 at its top to −5 at its bottom. A
        /// right press stores zoom references; a left press stores the pan start and the pixels per
        /// division.
        /// </summary>
        private void MyScope_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                isMouseInside = true;
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else if (e.Button == System.Windows.Forms.MouseButtons.Left && isLeftClickEnabled)
                    mouseLeftPressed = true;

                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    mouseRightPressed = true;
                    sw.Stop();
                    int doubleClickTime = SystemInformation.DoubleClickTime;
                    int deltaHeight = SystemInformation.DoubleClickSize.Height;
                    int deltaWidth = SystemInformation.DoubleClickSize.Width;
                    // Elapsed milliseconds are capped at Int32.MaxValue before the cast. A fresh
                    // stopwatch reads zero, which never counts as a double click.
                    int interval = sw.Elapsed.TotalMilliseconds > Int32.MaxValue ? Int32.MaxValue : (int)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();
                    if (interval <= doubleClickTime && interval > 0)
                        AppResources.MyMainViewModel.ZoomingHistory.UndoLastPreviewAnalysisZoomAsync();
                    else
                        sw.Start();
                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();

                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Middle)
                    mouseMiddlePressed = true;

                pressedLocation = e.Location;
                xDelta = 1f;
                yDelta = 1f;

                double yHit = pressedLocation.Y - MyScope.DataView.Top;
                double clickValueY = (0.5f - yHit / MyScope.DataView.Height) * 10;

                double xHit = pressedLocation.X - MyScope.DataView.Left;
                double clickValueX = xHit / MyScope.DataView.Width * 10;

                if (mouseRightPressed)
                {
                    SetYAxisDragZoomReferences(clickValueY);
                    SetXAxisDragZoomReferences(clickValueX);
                }
                else if (mouseLeftPressed)
                {
                    xPositionDelta = MyScope.DataView.Width / 10;
                    yPositionDelta = MyScope.DataView.Height / 10;
                    baseYPosition = myPositionY;
                    baseXPosition = myPositionX;
                }


                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Releases the buttons only when the cursor is outside the plot. While it is inside, the
        /// normal up events clear them.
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
        /// Left alone pans, right alone zooms both axes, and left with right zooms only y. Moves
        /// before a click or enter sets isMouseInside are ignored.
        /// </summary>
        private void MyScope_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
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
                    else if (mouseRightPressed)
                        MouseMoveRightPressed(e.X, e.Y);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Each pixel of travel scales the division by 0.5%, because xDelta and yDelta are 1. For
        /// example, 100 pixels right gives 1.005^100 ≈ 1.65 times the division, so the view widens.
        /// The division is clamped to a tenth of the min/max span limits. The position is
        /// recomputed from the fixed-point reference so the clicked point stays put. Moves under
        /// one pixel change nothing.
        /// </summary>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
        {
            deltaX -= pressedLocation.X;
            deltaY -= pressedLocation.Y;

            if (Math.Abs(deltaX) >= xDelta)
            {
                double newDiv = baseXDivision * Math.Pow(1.005, deltaX / xDelta);
                if (newDiv < minXDiff / 10)
                    newDiv = minXDiff / 10;
                else if (newDiv > maxXDiff / 10)
                    newDiv = maxXDiff / 10;
                if (myDivisionX != newDiv)
                {
                    myDivisionX = newDiv;
                    myPositionX = baseXPositionForDivRef - (newDiv * pointOfClickX);
                    SetXAxis(myPositionX, myDivisionX);
                }
            }

            if (Math.Abs(deltaY) >= yDelta)
            {
                double newDiv = baseYDivision * Math.Pow(1.005, deltaY / yDelta);
                if (newDiv > maxYDiff / 10)
                    newDiv = maxYDiff / 10;
                else if (newDiv < minYDiff / 10)
                    newDiv = minYDiff / 10;
                if (myDivisionY != newDiv)
                {
                    myDivisionY = newDiv;
                    myPositionY = baseYPositionForDivRef + (newDiv * pointOfClickY);
                    SetYAxis(myPositionY, myDivisionY);
                }
            }
        }
        /// <summary>
        /// Shifts the view by the pixel offset divided by pixels per division. For example, with 50
        /// pixels per division, dragging 100 pixels right moves the x start back by two divisions,
        /// so the trace follows the cursor.
        /// </summary>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
        {
            deltaY -= pressedLocation.Y;
            deltaX -= pressedLocation.X;

            myPositionY = baseYPosition - (deltaY * myDivisionY / yPositionDelta);
            SetYAxis(myPositionY, myDivisionY);

            myPositionX = baseXPosition - (deltaX / xPositionDelta * myDivisionX);
            SetXAxis(myPositionX, myDivisionX);
        }



        /// <summary>
        /// Same y scaling and clamping as the right-button zoom. X is left unchanged while both
        /// buttons are held.
        /// </summary>
        public void MouseMoveLeftRightPressed(int deltaX, int deltaY)
        {
            deltaY -= pressedLocation.Y;
            if (Math.Abs(deltaY) >= yDelta)
            {
                double newDiv = baseYDivision * Math.Pow(1.005, deltaY / yDelta);
                if (newDiv > maxYDiff / 10)
                    newDiv = maxYDiff / 10;
                else if (newDiv < minYDiff / 10)
                    newDiv = minYDiff / 10;
                if (myDivisionY != newDiv)
                {
                    myDivisionY = newDiv;
                    myPositionY = baseYPositionForDivRef + (newDiv * pointOfClickY);
                    SetYAxis(myPositionY, myDivisionY);
                }
            }
        }

        /// <summary>
        /// Drag state shared by the mouse handlers. It holds the press point, the per-pixel scale
        /// step, the button flags, and the base position and division captured at press time.
        /// myDivision and myPosition always describe the current preview view;
        /// SetNewXPositionDivision and SetNewYPositionDivision re-derive them after each zoom.
        /// </summary>
        [NonSerialized]
        Point pressedLocation;
        [NonSerialized]
        double xDelta = 0, yDelta = 0;

        [NonSerialized]
        Scope MyScope;

        [NonSerialized]
        bool isMouseInside = false;

        [NonSerialized]
        double baseXDivision = 1;

        [NonSerialized]
        bool mouseLeftPressed = false, mouseRightPressed = false, mouseMiddlePressed = false;

        [NonSerialized]
        bool isLeftClickEnabled = false;

        [NonSerialized]
        double baseXPosition = 0, xPositionDelta = 0, yPositionDelta = 0;

        [NonSerialized]
        double baseYDivision = 1;
        [NonSerialized]
        double baseYPosition = 0;
        [NonSerialized]
        double myDivisionX = 1;
        [NonSerialized]
        double myPositionX = 0;
        [NonSerialized]
        double myDivisionY = 1;
        [NonSerialized]
        double myPositionY = 0;
        [NonSerialized]
        double myPositionXSmallChange = 0.1, myPositionYSmallChange = 0.1;
        [NonSerialized]
        double baseYPositionForDivRef = 0;
        [NonSerialized]
        double pointOfClickX = 0, pointOfClickY = 0;
        [NonSerialized]
        double baseXPositionForDivRef = 0;
        #endregion



        #region Analysis Settings Serializer
        /// <summary>
        /// Copies saved settings into this live instance. Units and the shared scope settings fall
        /// back to their own defaults when missing. The harmonic ranges are taken only when units
        /// were saved; otherwise every row becomes visible. Fundamental modes and frequency range
        /// are passed on as given. Row visibility is copied only when the source's row list exists.
        /// After any outcome, even a logged exception, the visible rows and MyRangeDiff are rebuilt
        /// from the current state.
        /// </summary>
        public void DeSerialize(AnalysisManager source)
        {
            try
            {
                if (source != null)
                {
                    if (source.MyHarmonicUnits != null)
                        MyHarmonicUnits.DeSerialize(source.MyHarmonicUnits);
                    else
                        MyHarmonicUnits.DeSerialize(null);

                    if (source.MyHarmonicUnits != null)
                    {
                        if (source.allHarmonics != null)
                        {
                            for (int i = 0; i < allHarmonics.Count; i++)
                            {
                                allHarmonics[i].IsVisible = source.allHarmonics[i].IsVisible;

                            }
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
                        {
                            allHarmonics[i].IsVisible = true;

                        }
                    }
                    if (source.MySharedSpectrumHarmonicScope != null)
                        MySharedSpectrumHarmonicScope.DeSerialize(source.MySharedSpectrumHarmonicScope);
                    else
                        MySharedSpectrumHarmonicScope.DeSerialize(null);
                    FundamentalModes.DeSerialize(source.FundamentalModes);
                    FrequencyRange.DeSerialize(source.FrequencyRange);

                }
                else
                {
                    MyHarmonicUnits.DeSerialize(null);
                    for (int i = 0; i < allHarmonics.Count; i++)
                    {
                        allHarmonics[i].IsVisible = true;

                    }
                    MySharedSpectrumHarmonicScope.DeSerialize(null);
                    FundamentalModes.DeSerialize(null);
                    FrequencyRange.DeSerialize(null);
                }
            }
            catch (Exception e1)
            {
                GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e1);
            }
            SetHarmonicOnUI();
            MyRangeDiff = MyRange.MyMax - MyRange.MyMin + 1;
        }
        #endregion



        public void Dispose()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copied from the source info at the start of each analysis. InitializeSpectumComputer
        /// reads order and sample rate from these copies rather than from the channel.
        /// </summary>
        [NonSerialized]
        uint bufferedOrder;
        [NonSerialized]
        int bufferedSize;
        [NonSerialized]
        int bufferedHalfSize;
        [NonSerialized]
        double bufferedDataRateDouble;
        [NonSerialized]
        decimal bufferedDataRateDecimal;

        /// <summary>
        /// Parameterless delegate type used to pass UpdateHarmonicsViewablityUI to
        /// Dispatcher.BeginInvoke.
        /// </summary>
        delegate void EmptyDelegate();
    }
}
