/*
 * Keeps the shared frequency axis of the spectrum display: a plot control, a ladder of
 * Hz-per-division steps, a start position in Hz and the FFT unit. It turns mouse, keyboard and
 * zoom events on that control into changes of those values and of the connected channels' own
 * spectral scopes. The constructor builds the control, header, position, ladder, cursor labels,
 * units and commands in that order while inLockMode is set. UpdateDataRate fills the ladder from
 * the data rate and selects an entry; the selection reaches MyDivision, whose setter recomputes
 * the position limits and sends the visible range to the horizontal axis manager, and position
 * changes take the same path through their ValueUpdated subscription. Unit changes made outside
 * lock mode and all zoom requests run on pool tasks that count themselves in the shared
 * queued-changes counter and take LockChanges before LockSpectralDisplay.
 */
#region Using Directives

using Ixvotix.PlotLab;

using norleZo.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using GeneralItems.Classes;
using GeneralItems.Enums;
using GeneralItems.Methods;
using GeneralItems.FlagsAndLocks;
using Zooming.Interfaces;
using Zooming.Helpers;
using Zooming.Enums;
using norleZo.Channels;
using norleZo.Inputs;
using norleZo.Operations;

using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;

using norleZo.Helpers;

#endregion // Using Directives

namespace norleZo.ScopeSettings
    {
	/// <summary>
	/// Of the fields declared here only _MyUnits, _MyDivision, _MyPosition and
	/// _ShouldAllBeDisplayed lack NonSerialized, so a deserialized copy has no plot, handlers or
	/// commands; DeSerialize copies those values into a live instance built by the constructor.
	/// </summary>
	[Serializable]
	public class SharedSpectrumScope : BindableBase, SharedOnlineAndViewer.Interfaces.IScopeContainer, IZoomContainer
		{
		/// <summary>
		/// Kept from the constructor argument; the rest of the class reaches shared state through
		/// the static AppResources members instead.
		/// </summary>
		[NonSerialized]
        private AppResources myAppResources;
		/// <summary>
		/// Cached from AppResources.MyMainViewModel in the constructor and used to walk the
		/// connected channels.
		/// </summary>
		[NonSerialized]
		private MainViewModelMulti mainViewModel;
        [NonSerialized]
        SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicScope;
        /// <summary>
        /// Taken from the main view model at construction; the setter raises a change notification
        /// only when a different instance is assigned.
        /// </summary>
        public SharedSpectrumHarmonicScope MySharedSpectrumHarmonicScope
            {
            get { return _MySharedSpectrumHarmonicScope; }
            set
                {
                if (_MySharedSpectrumHarmonicScope != value)
                    {
                    _MySharedSpectrumHarmonicScope = value;
                    OnPropertyChanged("MySharedSpectrumHarmonicScope");
                    }
                }
            }
		/// <summary>
		/// Hosts the header view docked at the top of the plot; MyScope_SizeChanged keeps its width
		/// equal to the plot's.
		/// </summary>
		[NonSerialized]
		SharedOnlineAndViewer.Views.WinformHost slider;
        /// <summary>
        /// While true, assigning MyUnit revalidates units on the calling path, marshalled to the
        /// dispatcher when needed, instead of queuing ChangeAsync. The constructor, DeSerialize,
        /// UpdateDataRate and SetAxisForValues set it for their duration.
        /// </summary>
        [NonSerialized] 
		private bool inLockMode = true;
        /// <summary>
        /// Order matters: the plot must exist before the header replaces its first child control,
        /// MyPosition must exist before a division is selected because the MyDivision setter reads
        /// it, and the cursor labels must exist before the unit list, whose selection path writes
        /// myScopeLabelY. If a step throws, the error is logged and the later steps, including
        /// clearing inLockMode, are skipped.
        /// </summary>
        public SharedSpectrumScope(AppResources myAppResources)
            {
            try
                {
                inLockMode = true;
                this.myAppResources = myAppResources;
                mainViewModel = AppResources.MyMainViewModel;
                MySharedSpectrumHarmonicScope = AppResources.MyMainViewModel.MySharedSpectrumHarmonicScope;
                InititalizeScope();
                InititalizeXAxis();
                InititalizeTopSliders();
                InititalizePosition();
                // The ladder stays empty until UpdateDataRate fills it; its selection handler
                // copies a selected entry into MyDivision.
                MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
                MyDivisions.SelectionUpdated += new EventHandler<EventArgs>(MyDivisions_SelectionUpdated);
                InititalizeScopeCursorMarkings();
                InititalizeUnits();
                InititalizeCommands();
                // Applies the current colour theme to the new plot.
                mainViewModel.MyColorThemeVM.AdjustScopeColors(MyScope, false);
                inLockMode = false;
                ErrorFileStream.Write("Spectrum Scope Creation Successful");
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        /// <summary>
        /// Copies the persisted values of a deserialized copy into this live instance, keeping this
        /// instance's own MyPosition object and its ValueUpdated subscription. A null source or
        /// null member falls back to position 0, division 0.1 and a reset unit list. The division
        /// goes only into the divisionValue field, which UpdateDataRate uses as its target when
        /// MyDivision is still null.
        /// </summary>
        public void DeSerialize(SharedSpectrumScope source)
            {
            // Lock mode makes the unit change caused by MyUnits.DeSerialize apply synchronously;
            // it is cleared after the catch, so an exception does not leave it set.
            inLockMode = true;
            try
                {
                if (source != null)
                    {
                    // Writing MyPosition.MyValue reaches ValidateAxisRunInBack through the
                    // ValueUpdated subscription.
                    if (source.MyPosition != null)
                        MyPosition.MyValue = source.MyPosition.MyValue;
                    else
                        MyPosition.MyValue = 0;
                    if (source.MyDivision != null)
                        divisionValue = source.MyDivision.MyValue;
                    else
                        divisionValue = 0.1;
                    if (source.MyUnits != null)
                        MyUnits.DeSerialize(source.MyUnits);
                    else
                        MyUnits.DeSerialize((TwoStateSingleSelectableCollection)null);
                    // Goes through the property setter, which shows or hides the plot on the UI
                    // dispatcher only when the value differs.
                    ShouldAllBeDisplayed = source.ShouldAllBeDisplayed;
                    }
                else
                    {
                    MyPosition.MyValue = 0;
                    divisionValue = 0.1;
                    MyUnits.DeSerialize((TwoStateSingleSelectableCollection)null);
                    ShouldAllBeDisplayed = false;
                    }
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            inLockMode = false;
            }
        /// <summary>
        /// Runs the command on a pool task and returns at once. The shared queued-changes counter
        /// is raised under LockWorkerCounter before the work and lowered in finally, so it balances
        /// even when the work throws; TaskCanceledException is dropped without logging and other
        /// exceptions are logged. Only ChangeUnits does work; any other value still passes through
        /// the counter.
        /// </summary>
        public void ChangeAsync(SharedSpectrumScopeAsyncCommands command)
            {
            Task.Run(() =>
                {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                try
                    {
                    switch (command)
                        {
                        case SharedSpectrumScopeAsyncCommands.ChangeUnits:
                            ValidateUnitsRunOnAsync();
                            break;
                        default:
                            break;
                        }
                    }
                catch (TaskCanceledException)
                    {
                    }
                catch (Exception ex)
                    {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    }
                finally
                    {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                });
            }
        #region Units
        /// <summary>
        /// Not serialized; it is restored through the selection of the serialized MyUnits list.
        /// </summary>
        [NonSerialized]
        FFTUnitType _MyUnit;
        TwoStateSingleSelectableCollection _MyUnits;
        /// <summary>
        /// Fallback division target for UpdateDataRate when MyDivision is null; DeSerialize sets
        /// it. ValidateAxisRunInBack declares a local of the same name, which hides this field
        /// there.
        /// </summary>
        [NonSerialized]
        double divisionValue = 0;
        [NonSerialized]
        double currentMax;
        [NonSerialized]
        double currentMin;
        /// <summary>
        /// Highest data rate passed to UpdateDataRate, kept as double for the ladder bound and
        /// MaximumPosition, and as decimal for GetSmallestDivision.
        /// </summary>
        [NonSerialized]
        double maxPresentDataRateDouble;
        [NonSerialized]
        decimal maxPresentDataRateDecimal;
        /// <summary>
        /// When false, selecting a ladder entry only updates myXSelectedDivisionIndex, so
        /// ValidateAxisDueDivisionsRunInBack can highlight the nearest entry without replacing a
        /// division value that lies between entries.
        /// </summary>
        [NonSerialized] 
        bool shouldDivisionItemRaiseEvent = true;
        /// <summary>
        /// Lowest ladder value, used to clamp divisions produced by dragging, zooming and fitting;
        /// it holds 0.1 until UpdateDataRate first runs.
        /// </summary>
        [NonSerialized]
        double minPossibleDivision = 0.1;
        /// <summary>
        /// Set to the last ladder entry UpdateDataRate adds and used as the upper clamp; it holds
        /// 100 before that.
        /// </summary>
        [NonSerialized]
        double maxPossibleDivision = 100;
        /// <summary>
        /// Index of the selected ladder entry, read by the increase and decrease division commands
        /// to pick the neighbour.
        /// </summary>
        [NonSerialized]
        int myXSelectedDivisionIndex;
        [NonSerialized]
        int mySelectedUnitIndex;
        /// <summary>
        /// One tenth of the current division in Hz, set by the MyDivision setter; left-button
        /// panning multiplies it by the pixel distance divided by xPositionDelta.
        /// </summary>
        [NonSerialized]
        double positionChange = 0;
        /// <summary>
        /// Serialized, but DeSerialize reads only its value.
        /// </summary>
        DoublePrePostFormat _MyDivision;
        [NonSerialized]
        TwoStateSingleSelectableCollection _MyDivisions;
        /// <summary>
        /// The setter has no equality check, so each assignment revalidates. In lock mode the
        /// labels and channel scopes update before the setter returns; otherwise ChangeAsync queues
        /// the update and also has every connected channel redraw its spectrum.
        /// </summary>
        public FFTUnitType MyUnit
            {
            get { return _MyUnit; }
            set
                {
                _MyUnit = value;
                if (inLockMode)
                    ValidateUnitsRunInBack();
                else
                    ChangeAsync(SharedSpectrumScopeAsyncCommands.ChangeUnits);
                }
            }
        /// <summary>
        /// The SelectionUpdated subscription made in InititalizeUnits belongs to the instance
        /// created there, not to an instance assigned later through this setter.
        /// </summary>
        public TwoStateSingleSelectableCollection MyUnits
            {
            get { return _MyUnits; }
            set
                {
                _MyUnits = value;
                OnPropertyChanged("MyUnits");
                }
            }
        /// <summary>
        /// Entry 0 is FFTValue, shown in dB, and entry 1 is Amplitude, shown in A.
        /// </summary>
        void InititalizeUnits()
            {
            MyUnits = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyUnits.SelectionUpdated += new EventHandler<EventArgs>(MyUnits_SelectionUpdated);
            MyUnits.AddItem(new FFTUnit() { MyUnit = FFTUnitType.FFTValue});
            MyUnits.AddItem(new FFTUnit() { MyUnit = FFTUnitType.Amplitude});
            }
        /// <summary>
        /// A cleared selection is ignored, so MyUnit keeps its last value.
        /// </summary>
        void MyUnits_SelectionUpdated(object sender, EventArgs e)
            {
            if (MyUnits.MySelectedItem != null)
                {
                mySelectedUnitIndex = MyUnits.MySelectedIndex;
                MyUnit = (MyUnits.MySelectedItem as FFTUnit).MyUnit;
                }
            }
        /// <summary>
        /// Takes LockChanges and then LockSpectralDisplay, the same order ZoomToLocationRunOnAsync
        /// uses; code that takes both should keep it. With both held it updates the labels and then
        /// asks each connected channel's spectral scope to redraw.
        /// </summary>
        void ValidateUnitsRunOnAsync()
            {
            lock (BasicFlagsAndLocks.LockChanges)
                {
                lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                    ValidateUnitsRunInBack();
                    for (int x = 0; x < mainViewModel.MyChannelManager.ConnectedChannels.Count; x++)
                        {
                        if (mainViewModel.MyChannelManager.ConnectedChannels[x].MySpectralScope != null)
                            mainViewModel.MyChannelManager.ConnectedChannels[x].MySpectralScope.DisplayDataRunOnAsync();
                        }
                    }
                }
            }
        /// <summary>
        /// Clears the spectral zoom history first, then runs the UI part directly on the app
        /// dispatcher thread or through a synchronous Invoke from any other thread, so the caller
        /// continues only after the labels are updated.
        /// </summary>
        void ValidateUnitsRunInBack()
            {
            if (AppResources.MyMainViewModel.ZoomingHistory != null)
                AppResources.MyMainViewModel.ZoomingHistory.ClearSpectralHistory();
            if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                AppResources.MyDispatcher.Invoke(new Action(delegate { ValidateUnitsRunOnUI(); }));
            else
                ValidateUnitsRunOnUI();
            }
        /// <summary>
        /// Amplitude gives an "A" Y postfix; FFTValue and any other value fall through to "dB". It
        /// then sets IsPreviousSpectrumInvalid and forwards the call to each connected channel's
        /// spectral scope.
        /// </summary>
        void ValidateUnitsRunOnUI()
            {
            try
                {
                switch (MyUnit)
                    {
                    case FFTUnitType.Amplitude:
                        myScopeLabelY.MyPostFix = "A";
                        break;
                    default:
                    case FFTUnitType.FFTValue:
                        myScopeLabelY.MyPostFix = "dB";
                        break;
                    }
                AppFlagsAndLocks.IsPreviousSpectrumInvalid = true;
                for (int x = 0; x < mainViewModel.MyChannelManager.ConnectedChannels.Count; x++)
                    {
                    if (mainViewModel.MyChannelManager.ConnectedChannels[x].MySpectralScope != null)
                        mainViewModel.MyChannelManager.ConnectedChannels[x].MySpectralScope.ValidateUnitsRunOnUI();
                    }
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        #endregion Units
        void InititalizeXAxis()
            {
            }
        /// <summary>
        /// Brings the ladder selection in line with MyDivision and then revalidates the axis. If
        /// MyDivision is itself a ladder entry nothing is selected; otherwise an entry with an
        /// equal value, or failing that the nearest one, is selected with handler updates
        /// suppressed so MyDivision keeps its own value. Example: ladder 1, 2, 5, 10 and division
        /// 3.4 give distances 2.4, 1.4, 1.6 and 6.6, so entry 2 is highlighted while the axis still
        /// uses 3.4.
        /// </summary>
        void ValidateAxisDueDivisionsRunInBack()
            {
            if (MyDivision != null && MyPosition != null)
                {
                double lookFor = MyDivision.MyValue;
                double currentStart = MyPosition.MyValue;
                bool found = false;
                double minDif = Double.PositiveInfinity;
                int minDifIndex = -1;
                double tempDif = 0;
                for (int x = 0; x < MyDivisions.MyItems.Count; x++)
                    {
                    // An entry found here needs no selection change.
                    if (MyDivisions.MyItems[x] == MyDivision)
                        {
                        found = true;
                        break;
                        }
                    else
                        {
                        double tempValue = (MyDivisions.MyItems[x] as DoublePrePostFormat).MyValue;
                        // An exact value match ends the search with that index; found stays false,
                        // so that entry is still selected below.
                        if (tempValue == lookFor)
                            {
                            minDifIndex = x;
                            break;
                            }
                        tempDif = Math.Abs(tempValue - lookFor);
                        // Strict comparison keeps the earlier, smaller entry on a tie: with 1 and
                        // 2 in the ladder, 1.5 selects 1.
                        if (tempDif < minDif)
                            {
                            minDif = tempDif;
                            minDifIndex = x;
                            }
                        }
                    }
                // On an empty ladder nothing is selected, but the axis is still revalidated.
                if (!found && MyDivisions.MyItems.Count > 0)
                    {
                    if (minDifIndex < 0)
                        minDifIndex = 0;
                    shouldDivisionItemRaiseEvent = false;
                    MyDivisions.MyItems[minDifIndex].IsSelected = true;
                    shouldDivisionItemRaiseEvent = true;
                    }
                ValidateAxisRunInBack();
                }
            }
        /// <summary>
        /// The visible range is ten divisions starting at the position: division 100 and position
        /// 50 show 50 to 1050 Hz. The position limits are (rate − 10 × division) / 2 and −5 ×
        /// division, so a rate of 48000 with division 1000 allows −5000 to 19000. SmallChange is a
        /// tenth of a division and LargeChange one division. Finally MyPositionEditable mirrors the
        /// position; its setter writes back only when the two differ.
        /// </summary>
        void ValidateAxisRunInBack()
            {
            if (MyDivision != null && MyPosition != null)
                {
                double divisionValue = MyDivision.MyValue;
                double posValue = MyPosition.MyValue;
                double max = posValue + 10 * divisionValue;
                double min = posValue;
                MaximumPosition = (maxPresentDataRateDouble - 10 * divisionValue) / 2;
                MinimumPosition = -(10 * divisionValue) / 2;
                SmallChange = divisionValue / 10;
                LargeChange = divisionValue;
                // AnglePerValue times SmallChange is always 15; with SmallChange 100 it is 0.15.
                AnglePerValue = 15 / SmallChange;
                ValidateXAxisRunInBack(min, max);
                MyPositionEditable = MyPosition.MyValue;
                }
            }
        /// <summary>
        /// From a non-UI thread the update is posted with BeginInvoke and this method returns
        /// before it runs. The arguments are passed positionally as minimum then maximum.
        /// </summary>
        public void ValidateXAxisRunInBack(double minVal, double maxVal)
            {
            if (MyScope.InvokeRequired)
                MyScope.BeginInvoke(new TwoDoublesDelegate(ValidateXAxisRunOnUI), new object[] { minVal, maxVal });
            else
                ValidateXAxisRunOnUI(minVal, maxVal);
            }
        /// <summary>
        /// Hands the range to the horizontal axis input manager; failures are logged.
        /// </summary>
        void ValidateXAxisRunOnUI(double minVal, double maxVal)
            {
            try
                {
                AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.SetSpectrumXAxis(minVal, maxVal);
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        /// <summary>
        /// Rebuilds the ladder for a new data rate and selects the entry closest to the current
        /// division, or to divisionValue when no division exists yet. It starts at the value from
        /// GetSmallestDivision, then takes that value times successive
        /// AppConstants.SecondsAndHzMultipliers entries, beginning after the index
        /// GetSmallestDivision returned, and stops when a value exceeds a tenth of the rate or the
        /// multipliers run out. minPossibleDivision and maxPossibleDivision become the first and
        /// last values added.
        /// </summary>
        public void UpdateDataRate(decimal maxSampleRate, decimal minSampleRate)
            {
            inLockMode = true;
            try
                {
                maxPresentDataRateDecimal = maxSampleRate;
                maxPresentDataRateDouble = (double)maxPresentDataRateDecimal;
                double currentDivision = divisionValue;
                if (MyDivision != null)
                    currentDivision = MyDivision.MyValue;
                MyDivisions.Clear();
                // A tenth of the rate keeps ten divisions within the data rate: 48000 allows at
                // most 4800 Hz per division.
                double maxPossibleDivisionVar = maxPresentDataRateDouble / 10;
                int indexIn = 0;
                double minDiv = GetSmallestDivision(out indexIn);
                double minDeltaDivision = Math.Abs(minDiv - currentDivision);
                int minDeltaDivisionIndex = 0;
                int minDeltaDivisionOutIndex = 0;
                minPossibleDivision = minDiv;
                double tempDividsionValue = minDiv;
                while (tempDividsionValue <= maxPossibleDivisionVar && indexIn < AppConstants.SecondsAndHzMultipliers.Length)
                    { 
                    // Strict comparison keeps the earlier entry on ties. Example: with entries 10,
                    // 20, 50 and 100 and a previous division of 40, the distances are 30, 20, 10
                    // and 60, so 50 is selected.
                    if (Math.Abs(tempDividsionValue - currentDivision) < minDeltaDivision)
                        {
                        minDeltaDivision = Math.Abs(tempDividsionValue - currentDivision);
                        minDeltaDivisionOutIndex = minDeltaDivisionIndex;
                        }
                    MyDivisions.AddItem(new DoublePrePostFormat() {MyPostFix = "Hz / Div", MyPreFix = "Divs: ", MyValue = tempDividsionValue });
                    maxPossibleDivision = tempDividsionValue;
					if (++indexIn >= AppConstants.SecondsAndHzMultipliers.Length)
                        break;
                    tempDividsionValue = minDiv * AppConstants.SecondsAndHzMultipliers[indexIn];
                    minDeltaDivisionIndex++;
                    }
                // Selecting the entry goes through MyDivisions_SelectionUpdated into MyDivision,
                // which recomputes the axis. If no value was added, indexing entry 0 throws and
                // the catch logs it.
                MyDivisions.MyItems[minDeltaDivisionOutIndex].IsSelected = true;
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            inLockMode = false;
            }
        /// <summary>
        /// The value must not be null, since its MyValue is read. _MyDivision is assigned before
        /// MyDivisionEditable, so the editable setter sees the same value and does not build
        /// another division. Every assignment, even of an equal value, resynchronises the ladder
        /// selection and the axis.
        /// </summary>
        public DoublePrePostFormat MyDivision
            {
            get { return _MyDivision; }
            set
                {
                _MyDivision = value;
                positionChange = MyDivision.MyValue / 10;
                MyDivisionEditable = value.MyValue;
                ValidateAxisDueDivisionsRunInBack();
                OnPropertyChanged("MyDivision");
                }
            }
        /// <summary>
        /// Records the index for the division commands even when shouldDivisionItemRaiseEvent
        /// suppresses the MyDivision update.
        /// </summary>
        void MyDivisions_SelectionUpdated(object sender, EventArgs e)
            {
            if (MyDivisions.MySelectedItem != null)
                {
                myXSelectedDivisionIndex = MyDivisions.MySelectedIndex;
                if (shouldDivisionItemRaiseEvent)
                    MyDivision = MyDivisions.MySelectedItem as DoublePrePostFormat;
                }
            }
        public TwoStateSingleSelectableCollection MyDivisions
            {
            get { return _MyDivisions; }
            set
                {
                _MyDivisions = value;
                OnPropertyChanged("MyDivisions");
                }
            }        
        /// <summary>
        /// Finds the power of ten at or below a coarse step, rate / AppConstants.CoarseSize,
        /// returns it, and reports in one2FiveIndex whether the step lies above 5, above 2 or
        /// neither times that power. The exponent comes from the invariant "E1" string, whose
        /// one-digit mantissa is rounded, so a step of 9.96 formats as 1.0E+001 and yields 10,
        /// above the step, with index 0. A step of 0.03 formats as 3.0E-002, the sign turns the
        /// parsed 2 into −2, one is 0.01, and 0.02 &lt; 0.03 &lt; 0.05 gives index 1.
        /// </summary>
        double GetSmallestDivision(out int one2FiveIndex)
            {
            decimal min = maxPresentDataRateDecimal / (decimal)AppConstants.CoarseSize;
            string scientificString = min.ToString("E1", CultureInfo.InvariantCulture);
            int index = scientificString.IndexOf('E');
            // Skips the 'E' and its sign, leaving only the exponent digits.
            string numString = scientificString.Substring(index + 2);
            double powerOfTen = Double.Parse(numString);
            if (scientificString[index + 1] == '-')
                powerOfTen *= -1;
            // For min = 2500 the exponent is 3, so one = 1000, two = 2000 and five = 5000. Since
            // two < min < five, the index is 1 and the next ladder value is taken from the
            // multiplier at index 2.
            decimal one = (decimal)Math.Pow(10, powerOfTen);
            decimal two = one * 2;
            decimal five = one * 5;
            if (five < min)
                one2FiveIndex = 2;
            else if (two < min)
                one2FiveIndex = 1;
            else
                one2FiveIndex = 0;
            return (double)one;
            }
        /// <summary>
        /// Serialized start frequency of the visible range. The ValueUpdated subscription belongs
        /// to the instance made in InititalizePosition, so the rest of the class changes MyValue
        /// rather than replacing the object.
        /// </summary>
        DoublePrePostFormat _MyPosition;
        public DoublePrePostFormat MyPosition
            {
            get { return _MyPosition; }
            set
                {
                if (_MyPosition != value)
                    {
                    _MyPosition = value;
                    OnPropertyChanged("MyPosition");
                    }
                }
            }
        [NonSerialized]
        DelegateCommandManual<object> _IncreasePositionCommand;
        /// <summary>
        /// Created in InititalizeCommands; the keyboard, wheel and middle-drag handlers execute it
        /// as well as bindings.
        /// </summary>
        public DelegateCommandManual<object> IncreasePositionCommand
            {
            get { return _IncreasePositionCommand; }
            set { _IncreasePositionCommand = value; }
            }
        [NonSerialized]
        DelegateCommandManual<object> _DecreasePositionCommand;
        public DelegateCommandManual<object> DecreasePositionCommand
            {
            get { return _DecreasePositionCommand; }
            set { _DecreasePositionCommand = value; }
            }
        [NonSerialized]
        DelegateCommandManual<object> _ZeroPositionCommand;
        public DelegateCommandManual<object> ZeroPositionCommand
            {
            get { return _ZeroPositionCommand; }
            set { _ZeroPositionCommand = value; }
            }
        /// <summary>
        /// Needs a selected ladder entry and a position object; the execute handler itself reads
        /// MyDivision.
        /// </summary>
        bool IncreasePositionCommand_CanExecute(object obj)
            {
            if (MyDivisions.MySelectedItem != null && MyPosition != null)
                return true;
            else
                return false;
            }
        bool DecreasePositionCommand_CanExecute(object obj)
            {
            if (MyDivisions.MySelectedItem != null && MyPosition != null)
                return true;
            else
                return false;
            }
        bool ZeroPositionCommand_CanExecute(object obj)
            {
            return true;
            }
        /// <summary>
        /// Steps by a tenth of the division, the same as SmallChange: division 1000 moves 100 Hz.
        /// </summary>
        void IncreasePositionCommand_Execute(object obj)
            {
            MyPosition.MyValue += MyDivision.MyValue / 10;
            }
        void DecreasePositionCommand_Execute(object obj)
            {
            MyPosition.MyValue -= MyDivision.MyValue / 10;
            }
        /// <summary>
        /// ZeroPositionCommand can always execute.
        /// </summary>
        void ZeroPositionCommand_Execute(object obj)
            {
            MyPosition.MyValue = 0;
            }
        /// <summary>
        /// Each position change, from any source, recomputes the limits and sends the new range to
        /// the axis.
        /// </summary>
        void MyXPosition_ValueUpdated(object sender, EventArgs e)
            {
            ValidateAxisRunInBack();
            }
        [NonSerialized]
        Scope _MyScope;
        public Scope MyScope
            {
            get { return _MyScope; }
            set { _MyScope = value; }
            }
        /// <summary>
        /// Channel last reported under the pointer by OverChannel; clicks select it and cursor
        /// labels read its units.
        /// </summary>
        [NonSerialized]
        Channels.Channel mouseOverSelectionChannel;
        /// <summary>
        /// Pointer location at the last press or release; drag handlers measure distances from it
        /// and middle-button dragging advances it.
        /// </summary>
        [NonSerialized]
        Point pressedLocation;
        [NonSerialized]
        int pressedTimeHeight;
        [NonSerialized]
        int pressedTimeWidth;
        [NonSerialized]
        int pressedTimeTop;
        [NonSerialized]
        int pressedTimeLeft;
        /// <summary>
        /// Pixel distance per middle-button position step.
        /// </summary>
        [NonSerialized]
        double moveMinDeltaXPosition;
        [NonSerialized]
        double moveMinDeltaYPosition;
        [NonSerialized]
        double moveMinDeltaXDivision;
        [NonSerialized]
        double moveMinDeltaYDivision;
        private void SetCursorType()
            {
            }
        [NonSerialized]
        double _MaximumPosition;
        [NonSerialized]
        double _MinimumPosition;
        [NonSerialized]
        double _AnglePerValue;
        /// <summary>
        /// The plot starts hidden and is shown through ShouldAllBeDisplayed. The label text set
        /// here belongs to the first child control, which InititalizeTopSliders removes right
        /// after. Built-in keyboard and wheel zoom stay off; mouse zoom is switched later by
        /// ZoomingHistory_IsZoomableChanged, and zoom results arrive in MyScope_ZoomChanged.
        /// </summary>
        void InititalizeScope()
            {
            MyScope = new Scope();
			AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(MyScope);
			MyScope.Visible = false;
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyScope, 10, 10);
            (MyScope.Controls[0] as Label).Text = "Spectrum";
            MyScope.SizeChanged += new EventHandler(MyScope_SizeChanged);
            MyScope.CustomMouseHitLabel += new CustomMouseLabelEvent(MyScope_CustomMouseHitLabel);
            MyScope.LeaveChannel += new EventHandler(MyScope_LeaveChannel);
            MyScope.OverChannel += new OverChannelEvent(MyScope_OverChannel);
            MyScope.MouseWheel += new MouseEventHandler(MyScope_MouseWheel);
            MyScope.MouseClick += new EventHandler(MyScope_MouseClick);
            MyScope.MouseEnter += new EventHandler(MyScope_MouseEnter);
            MyScope.MouseLeave += new EventHandler(MyScope_MouseLeave);
            MyScope.MouseDown += new MouseEventHandler(MyScope_MouseDown);
            MyScope.MouseUp += new MouseEventHandler(MyScope_MouseUp);
            MyScope.MouseMove += new MouseEventHandler(MyScope_MouseMove);
            MyScope.Zooming.MouseZoom = false;
            MyScope.Zooming.MouseWheelEnabled = false;
            MyScope.Zooming.KeyboardZoom = false;
            MyScope.ShowFocus = false;
            MyScope.Zooming.HoldOnZoom = false;
            MyScope.Zooming.HoldWhileZooming = false;
            MyScope.ZoomChanged += new ZoomChangedEvent(MyScope_ZoomChanged);
            MyScope.PreviewKeyDown += new PreviewKeyDownEventHandler(MyScope_PreviewKeyDown);
            }
        /// <summary>
        /// Up and Down shift every channel's spectral trace, Left and Right step the shared
        /// frequency position by a tenth of a division. Only these four keys are marked as input
        /// keys, so all others keep their default handling.
        /// </summary>
        void MyScope_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
            {
            e.IsInputKey = true;
            if (e.KeyData == Keys.Up)
                {
                AppResources.MyMainViewModel.MyChannelManager.IncreasePositionAllSpectral();
                }
            else if (e.KeyData == Keys.Down)
                {
                AppResources.MyMainViewModel.MyChannelManager.DecreasePositionAllSpectral();
                }
            else if (e.KeyData == Keys.Left)
                {
                DecreasePositionCommand.Execute(null);
                }
            else if (e.KeyData == Keys.Right)
                {
                IncreasePositionCommand.Execute(null);
                }
            else
                {
                e.IsInputKey = false;
                }
            }
		/// <summary>
		/// Last channel index reported by OverChannel; the search below runs only when the index
		/// changes, and −1 forces it on the first report.
		/// </summary>
		[NonSerialized]
		int lastSelection = -1;
        /// <summary>
        /// Args.ChannelIndex counts from 0 while MyChannelIndex counts from 1, so index 2 matches
        /// the channel with MyChannelIndex 3. With no match, mouseOverSelectionChannel keeps the
        /// previous channel.
        /// </summary>
        void MyScope_OverChannel(object Sender, OverChannelEventArgs Args)
            {
            try
                {
				if (lastSelection != Args.ChannelIndex)
					{
					lastSelection = Args.ChannelIndex;
					for (int x = 0; x < mainViewModel.MyChannelManager.ConnectedChannels.Count; x++)
						{
						if (lastSelection == (mainViewModel.MyChannelManager.ConnectedChannels[x].MyChannelIndex - 1))
							{  
							mouseOverSelectionChannel = mainViewModel.MyChannelManager.ConnectedChannels[x];
							break;
							}
						}
					}
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                }
            }
        [NonSerialized]
        bool isMouseInside = false;
        /// <summary>
        /// Selects the hovered channel only if it is still connected, marking its group as
        /// temporarily selected, and then selects the second entry of TypeOfScopes whether or not a
        /// channel was hovered.
        /// </summary>
        void MyScope_MouseClick(object sender, EventArgs e)
            {
            try
                {
                isMouseInside = true;
                if (mouseOverSelectionChannel != null)
                    {
					if (mainViewModel.MyChannelManager.ConnectedChannels.Contains(mouseOverSelectionChannel))
						{
						mainViewModel.MyChannelManager.SelectedChannel = mouseOverSelectionChannel;
						mouseOverSelectionChannel.MyChannelGroup.IsTemporarySelected = true;
						}
                    }
				AppResources.MyMainViewModel.TypeOfScopes.MyItems[1].IsSelectedItem = true;
                }
            catch (Exception ex)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        void MyScope_LeaveChannel(object sender, EventArgs e)
            {
            }
        void MyScope_MouseLeave(object sender, EventArgs e)
            {
            MouseLeave();
            }
        /// <summary>
        /// Clears every button flag so a drag does not resume when the pointer comes back;
        /// MyScope_MouseWheel also calls it when the pointer is outside the plot.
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
        /// <summary>
        /// Zoom results from the plot are handed to ZoomToLocationAsync; exceptions are logged with
        /// their message.
        /// </summary>
        void MyScope_ZoomChanged(object Sender, ZoomChangedEventArgs Args)
            {
            try
                {
                ZoomToLocationAsync(Args);  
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
        /// <summary>
        /// Starts with no buttons marked pressed, so a press that began outside the plot does not
        /// start a drag.
        /// </summary>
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
        /// Wheel events count only while the pointer is really inside the client area; otherwise
        /// the leave handling runs. The step is applied to the selected channel's spectral scope,
        /// not to this shared one, and is ignored while any button is held; a positive delta
        /// increases.
        /// </summary>
        void MyScope_MouseWheel(object sender, MouseEventArgs e)
            {
            if (isMouseInside)
                {
                try
                    {
                    if (MyScope.ClientRectangle.Contains(MyScope.PointToClient(Control.MousePosition)))
                        {
                        Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                        if (ch != null)
                            if (ch.MySpectralScope != null)
                                {
                                if (mouseLeftPressed || mouseRightPressed || mouseMiddlePressed)
                                    return;
                                if (e.Delta > 0)
                                    ch.MySpectralScope.IncreasePositionCommand.Execute(null);
                                else
                                    ch.MySpectralScope.DecreasePositionCommand.Execute(null);
                                }
                        }
                    else
                        MouseLeave();
                    }
                catch (Exception ex)
                    {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                    }
                }
            }
        /// <summary>
        /// Stores the division, the click point in divisions from the left edge (0 to 10) and the
        /// frequency under the pointer, division × point + position. Division 100, position 0 and
        /// point 4 give 400 Hz, which MouseMoveRightPressed keeps under the pointer while the
        /// division changes.
        /// </summary>
        void SetXAxisDragZoomReferences(double pointOfClick)
            {
            baseXDivision = MyDivision.MyValue;
            this.pointOfClick = pointOfClick;
            baseXPositionForDivRef = baseXDivision * pointOfClick + MyPosition.MyValue;
            }
        [NonSerialized]
        bool mouseLeftPressed = false;
        [NonSerialized]
        bool mouseRightPressed = false;
        [NonSerialized]
        bool mouseMiddlePressed = false;
        /// <summary>
        /// True only while plot mouse zoom is off; left-button panning is possible only then.
        /// </summary>
        [NonSerialized]
        bool isLeftClickEnabled = false;
        /// <summary>
        /// Pixel thresholds for drag steps, reset to 1 on each press and release.
        /// </summary>
        [NonSerialized]
        double xDelta = 0;
        [NonSerialized]
        double yDelta = 0;
        [NonSerialized]
        double baseXDivision = 1;
        /// <summary>
        /// Position at the moment of the left press; panning is computed from it rather than
        /// accumulated per move.
        /// </summary>
        [NonSerialized]
        double baseXPosition = 0;
        /// <summary>
        /// Pixels per panning unit, set on press and release.
        /// </summary>
        [NonSerialized]
        double xPositionDelta = 0;
        [NonSerialized]
        double yPositionDelta = 0;
        [NonSerialized]
        double pointOfClick = 0;
        [NonSerialized]
        double baseXPositionForDivRef = 0;
        /// <summary>
        /// Measures the time between right presses to detect a right double-click.
        /// </summary>
        [NonSerialized]
        Stopwatch sw = new Stopwatch();
        /// <summary>
        /// Clears the flag of the released button, then recomputes drag references from the release
        /// point for any button still held, so the remaining drag continues from here. When left
        /// clicking is disabled, the left flag is cleared whichever button is released.
        /// </summary>
        void MyScope_MouseUp(object sender, MouseEventArgs e)
            {
            try
                {
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = false;
                if (e.Button == MouseButtons.Right)
                    mouseRightPressed = false;
                else if (e.Button == MouseButtons.Middle)
                    mouseMiddlePressed = false;
                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                // realY maps the data view top to 5, its middle to 0 and its bottom to −5; realX
                // maps the left edge to 0 and the right edge to 10.
                double pointY = pressedLocation.Y - MyScope.DataView.Top;
                double realY = 0.5 - pointY / MyScope.DataView.Height;
                realY *= 10;
                double pointX = pressedLocation.X - MyScope.DataView.Left;
                double realX = pointX / MyScope.DataView.Width;
                realX *= 10;
                if (mouseLeftPressed && mouseRightPressed)
                    {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpectral(realY);
                    SetXAxisDragZoomReferences(realX);
                    }
                else if (mouseLeftPressed)
                    {
                    // Pixels per panning unit are a tenth of the data view size: a 600-pixel view
                    // gives 60.
                    xPositionDelta = MyScope.DataView.Width / 10;
                    yPositionDelta = MyScope.DataView.Height / 10;
                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpectralPosition();
                    baseXPosition = MyPositionEditable;
                    }
                else if (mouseRightPressed)
                    {
                    SetXAxisDragZoomReferences(realX);
                    Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (ch != null)
                        if (ch.MySpectralScope != null)
                            ch.MySpectralScope.SetPressedTimeDivision(realY);
                    }
                SetCursorType();
                }
            catch (Exception ex)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        /// <summary>
        /// A left press is recorded only when left clicking is enabled. A right press compares the
        /// time since the previous right press with the system double-click time: 300 ms against a
        /// 500 ms setting undoes the last spectral zoom and leaves the timer stopped, so a third
        /// press starts timing afresh, while a first or slow press restarts the timer. Every right
        /// press then calls SelectZoomNone.
        /// </summary>
        void MyScope_MouseDown(object sender, MouseEventArgs e)
            {
            try
                {
                isMouseInside = true;
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = true;
                if (e.Button == MouseButtons.Right)
                    {
                    mouseRightPressed = true;
                    sw.Stop();
                    int doubleClickTime = SystemInformation.DoubleClickTime;
                    int elapsedTime;
                    // TotalMilliseconds is clamped before the cast so a long gap cannot overflow
                    // int.
                    if (sw.Elapsed.TotalMilliseconds > int.MaxValue)
                        elapsedTime = Int32.MaxValue;
                    else
                        elapsedTime = (int)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();
                    if (elapsedTime <= doubleClickTime && elapsedTime > 0)
                        AppResources.MyMainViewModel.ZoomingHistory.UndoLastSpectralZoomAsync();
                    else
                        sw.Start();
                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
                    }
                else if (e.Button == MouseButtons.Middle)
                    mouseMiddlePressed = true;
                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                double pointY = pressedLocation.Y - MyScope.DataView.Top;
                double realY = 0.5 - pointY / MyScope.DataView.Height;
                realY *= 10;
                double pointX = pressedLocation.X - MyScope.DataView.Left;
                double realX = pointX / MyScope.DataView.Width;
                realX *= 10;
                // With both buttons held, all channels take realY as their vertical division
                // reference and the X drag references are stored for MouseMoveLeftRightPressed.
                if (mouseLeftPressed && mouseRightPressed)
                    {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpectral(realY);
                    SetXAxisDragZoomReferences(realX);
                    }
                else if (mouseLeftPressed)
                    {
                    // Integer division: an 850-pixel control gives 8 pixels per panning unit.
                    xPositionDelta = MyScope.Width / 100;
                    yPositionDelta = MyScope.Height / 100;
                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpectralPosition();
                    baseXPosition = MyPositionEditable;
                    }
                else if (mouseRightPressed)
                    {
                    // A right press alone anchors the X division drag and gives the selected
                    // channel its vertical reference.
                    SetXAxisDragZoomReferences(realX);
                    Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (ch != null)
                        if (ch.MySpectralScope != null)
                            ch.MySpectralScope.SetPressedTimeDivision(realY);
                    }
                SetCursorType();
                }
            catch (Exception ex)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        /// <summary>
        /// Clears the button flags only when the pointer is outside the plot, for use when a
        /// release may have happened elsewhere.
        /// </summary>
        public void ReleaseAllButtons()
            {
            if (!MyScope.ClientRectangle.Contains(MyScope.PointToClient(Control.MousePosition)))
                {
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
                SetCursorType();
                }
            }
        /// <summary>
        /// Both buttons change the vertical division of all channels, left alone pans, right alone
        /// scales both axes. Moves with no pressed button, or with only the middle one, do nothing
        /// here.
        /// </summary>
        void MyScope_MouseMove(object sender, MouseEventArgs e)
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
                        if (mouseRightPressed)
                            MouseMoveRightPressed(e.X, e.Y);
                    }
                }
            catch (Exception ex)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        /// <summary>
        /// Takes pointer coordinates and turns them into distances from pressedLocation; the Y part
        /// is forced to 0. Once the X distance reaches moveMinDeltaXPosition the anchor moves by
        /// the whole distance and one position step is taken in the drag direction, however far the
        /// pointer went.
        /// </summary>
        public void MouseMoveMiddlePressed(int deltaX, int deltaY)
            {
            deltaX -= pressedLocation.X;
            deltaY = 0; // deltaY = 0 means don't implement for Y
            Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            if (Math.Abs(deltaX) >= moveMinDeltaXPosition)
                {
                int tempVal = (int)Math.Floor(deltaX / moveMinDeltaXPosition);
                pressedLocation.X += deltaX;
                if (_IncreasePositionCommand.CanExecute(null))
                    {
                    if (tempVal > 0)
                        IncreasePositionCommand.Execute(null);
                    else
                        DecreasePositionCommand.Execute(null);
                    }
                }
            if (Math.Abs(deltaY) >= moveMinDeltaYPosition && ch != null && ch.MySpectralScope != null)
                {
                int tempVal = (int)Math.Floor(deltaY / moveMinDeltaYPosition);
                pressedLocation.Y += deltaY;
                if (ch.MySpectralScope.IncreasePositionCommand.CanExecute(null))
                    {
                    if (tempVal < 0)
                        ch.MySpectralScope.IncreasePositionCommand.Execute(tempVal);
                    else
                        ch.MySpectralScope.DecreasePositionCommand.Execute(-tempVal);
                    }
                }
            }
        /// <summary>
        /// Takes pointer coordinates and measures from the press point. With xDelta at 1, each
        /// pixel multiplies the division by 1.005 relative to the value at the press, so 100 pixels
        /// right turn 100 Hz into about 164.7 Hz and 100 pixels left into about 60.7 Hz, clamped to
        /// the ladder range. The position is then set so the clicked frequency stays under the
        /// pointer: 400 Hz at point 4 with division 164.7 gives about −258.8. Vertical movement
        /// goes to the selected channel's ChangeDivision.
        /// </summary>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
            {
            deltaX -= pressedLocation.X;
            deltaY -= pressedLocation.Y;
            if (Math.Abs(deltaX) >= xDelta)
                {
                double currentVal = baseXDivision * Math.Pow(1.005, deltaX / xDelta);
                if (currentVal < minPossibleDivision)
                    currentVal = minPossibleDivision;
                else
                    if (currentVal > maxPossibleDivision)
                        currentVal = maxPossibleDivision;
                // The new division borrows its prefix and postfix from the first ladder entry, so
                // the ladder must not be empty.
                DoublePrePostFormat oldDivCopy = MyDivisions.MyItems[0] as DoublePrePostFormat;
                if (MyDivision.MyValue != currentVal)
                    {
                    MyDivision = new DoublePrePostFormat()
                        {
                        MyPostFix = oldDivCopy.MyPostFix,
                        MyPreFix = oldDivCopy.MyPreFix,
                        MyValue = currentVal
                        };
                    }
                MyPosition.MyValue = baseXPositionForDivRef - currentVal * pointOfClick;
                }
            Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            if (Math.Abs(deltaY) >= yDelta && ch != null && ch.MySpectralScope != null)
                {
                ch.MySpectralScope.ChangeDivision(deltaY, yDelta);
                }
            }
        /// <summary>
        /// Takes pointer coordinates and measures from the press point. The vertical distance
        /// divided by yPositionDelta is passed to all channels. Horizontally the position starts
        /// from baseXPosition and drops by positionChange for each xPositionDelta pixels moved
        /// right: 40 pixels at 8 pixels per unit with positionChange 10 lower it by 50 Hz.
        /// </summary>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
            {
            deltaY -= pressedLocation.Y;
            deltaX -= pressedLocation.X;
            AppResources.MyMainViewModel.MyChannelManager.IncreasePositionSpectralAllChannels(deltaY / yPositionDelta);
            MyPosition.MyValue = baseXPosition - deltaX / xPositionDelta * positionChange;
            }
        /// <summary>
        /// The threshold is tested on the raw Y coordinate, before the press point is subtracted;
        /// the distance from the press point then goes to every channel through
        /// ChangeDivisionsSpectral.
        /// </summary>
        public void MouseMoveLeftRightPressed(int deltaX, int deltaY)
            {
            if (Math.Abs(deltaY) >= yDelta)
                {
                deltaY -= pressedLocation.Y;
                AppResources.MyMainViewModel.MyChannelManager.ChangeDivisionsSpectral(deltaY, yDelta);
                }
            }
        /// <summary>
        /// Cursor readout formats; unit validation also rewrites the Y postfix.
        /// </summary>
        [NonSerialized]
        DoublePrePostFormat myScopeLabelX;
        [NonSerialized]
        DoublePrePostFormat myScopeLabelY;
        /// <summary>
        /// Builds the cursor readout. Before the ladder has produced a division it shows only the
        /// raw Y value. An Input channel supplies itself and an Operation its first input; the X
        /// value is divided by that input's HzToBinConverter, so 200 with a converter of 2 reads
        /// 100. The Y postfix is dB in FFTValue mode, otherwise the hovered Input's unit string, or
        /// empty for other channels. Without such an input only the Y part is shown.
        /// </summary>
        void MyScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
            {
            try
                {
                if (MyDivision != null)
                    {
                    Input currentInput = null;
                    if (mouseOverSelectionChannel is Input)
                        currentInput = mouseOverSelectionChannel as Input;
                    else if (mouseOverSelectionChannel is Operation)
                        currentInput = (mouseOverSelectionChannel as Operation).AllInputs[0];
                    string tempStr = string.Empty;
                    if (MyUnit == FFTUnitType.FFTValue)
                        tempStr = "dB";
                    else if (mouseOverSelectionChannel != null)
                        {
                        if (mouseOverSelectionChannel is Input)
                            tempStr = (mouseOverSelectionChannel as Input).MyUnits;
                        }
                    myScopeLabelY.MyPostFix = tempStr;
                    myScopeLabelY.MyValue = Args.YValue;
                    if (currentInput == null)
                        Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
                    else
                        {
                        myScopeLabelX.MyValue = Args.XValue / (double)currentInput.MyHABIV.HzToBinConverter;
                        Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelX, 2) + GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
                        }
                    }
                else
                    {
                    Args.AxisLabel = Args.YValue.ToString();
                    }
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        void MyScope_MouseDoubleClick(object sender, EventArgs e)
            {
            AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
            }
        /// <summary>
        /// Keeps the header host as wide as the plot.
        /// </summary>
        void MyScope_SizeChanged(object sender, EventArgs e)
            {
            slider.Width = MyScope.Width;
            }
        /// <summary>
        /// Fits the frequency axis to the range with a 2% margin: division = range × 1.02 / 10,
        /// clamped to the ladder, and the position is min less 1% of the range. For 100 to 1100 the
        /// division is 102 and the position 90, showing 90 to 1110 Hz. Equal bounds select the
        /// largest ladder entry and set the position to min − 1. Arguments come maximum first.
        /// </summary>
        public void SetAxisForValues(double max, double min)
            {
            inLockMode = true;
            if (max == min)
                {
                MyDivisions.MyItems[MyDivisions.MyItems.Count - 1].IsSelected = true;
                MyPosition.MyValue = min - 1;
                }
            else
                {
                double currentRange = max - min;
                double deltaCurrentRange = currentRange * 0.02;
                double tempVal = (currentRange + deltaCurrentRange) / 10;
                tempVal = tempVal > maxPossibleDivision ? maxPossibleDivision : tempVal < minPossibleDivision ? minPossibleDivision : tempVal;
                DoublePrePostFormat oldDiv = MyDivisions.MyItems[0] as DoublePrePostFormat;
                MyDivision = new DoublePrePostFormat() { MyPreFix = oldDiv.MyPreFix, MyPostFix = oldDiv.MyPostFix, MyValue = tempVal };
                MyPosition.MyValue = min - deltaCurrentRange / 2;
                }
            inLockMode = false;
            }
        /// <summary>
        /// Upper position limit from ValidateAxisRunInBack; MyPositionEditable clamps to it.
        /// </summary>
        public double MaximumPosition
            {
            get { return _MaximumPosition; }
            set
                {
                _MaximumPosition = value;
                OnPropertyChanged("MaximumPosition");
                }
            }
        /// <summary>
        /// Lower position limit, −5 divisions, set by ValidateAxisRunInBack.
        /// </summary>
        public double MinimumPosition
            {
            get { return _MinimumPosition; }
            set
                {
                _MinimumPosition = value;
                OnPropertyChanged("MinimumPosition");
                }
            }
        /// <summary>
        /// Both change steps hold 1 until ValidateAxisRunInBack first sets them.
        /// </summary>
        [NonSerialized]
        double _SmallChange = 1;
        public double SmallChange
            {
            get { return _SmallChange; }
            set
                {
                _SmallChange = value;
                OnPropertyChanged("SmallChange");
                }
            }
        [NonSerialized]
        double _LargeChange = 1;
        public double LargeChange
            {
            get { return _LargeChange; }
            set
                {
                _LargeChange = value;
                OnPropertyChanged("LargeChange");
                }
            }
        /// <summary>
        /// Set by ValidateAxisRunInBack so that one SmallChange step corresponds to 15.
        /// </summary>
        public double AnglePerValue
            {
            get { return _AnglePerValue; }
            set
            {
                _AnglePerValue = value;
                OnPropertyChanged("AnglePerValue");
            }
        }
        /// <summary>
        /// Created once with value 0; the ValueUpdated subscription makes every later position
        /// change revalidate the axis.
        /// </summary>
        void InititalizePosition()
            {
            MyPosition = new DoublePrePostFormat() { MyPostFix = "Hz", MyPreFix = "Pos: ", MyValue = 0 };
            MyPosition.ValueUpdated += new EventHandler<EventArgs>(MyXPosition_ValueUpdated);
            }
        /// <summary>
        /// Replaces the plot's first child control with a hosted header of height 32, bound to the
        /// main view model and docked at the top. Controls[0] after the removal is the control that
        /// followed the removed one, or the new host if none did; it is docked at the top and sized
        /// 3000 by 32.
        /// </summary>
        void InititalizeTopSliders()
            {
            SharedOnlineAndViewer.Views.SpectralHeaderForCursors xSlider = new SharedOnlineAndViewer.Views.SpectralHeaderForCursors();
            xSlider.DataContext = AppResources.MyMainViewModel;
            MyScope.Controls.RemoveAt(0);
            xSlider.Height = 32;
            slider = new SharedOnlineAndViewer.Views.WinformHost(xSlider);
            slider.Height = 32;
            slider.Dock = DockStyle.Top;
            MyScope.Controls.Add(slider);
            MyScope.Controls[0].Dock = DockStyle.Top;
            MyScope.Controls[0].Size = new Size(3000, 32);
            }
        /// <summary>
        /// The X readout postfix ends with a comma because the Y readout is appended to it.
        /// </summary>
        void InititalizeScopeCursorMarkings()
            {
            myScopeLabelX = new DoublePrePostFormat() { MyPostFix = "Hz, ", MyPreFix = "f: ", MyValue = 0 };
            myScopeLabelY = new DoublePrePostFormat() { MyPostFix = string.Empty, MyPreFix = "Value: ", MyValue = 0 };
            }
        /// <summary>
        /// Mirrors the plot's visibility for bindings; SetScopeVisibilty sets it.
        /// </summary>
        [NonSerialized]
        bool _IsAreaVisible = false;
        public bool IsAreaVisible
            {
            get { return _IsAreaVisible; }
            set
                {
                _IsAreaVisible = value;
                OnPropertyChanged("IsAreaVisible");
                }
            }
        /// <summary>
        /// Serialized. The setter acts only on a change and applies it directly on the app
        /// dispatcher thread, or posts it with BeginInvoke from other threads, where the change
        /// notification can come before the plot's visibility changes.
        /// </summary>
        bool _ShouldAllBeDisplayed = false;
        public bool ShouldAllBeDisplayed
            {
            get { return _ShouldAllBeDisplayed; }
            set
                {
                if (_ShouldAllBeDisplayed != value)
                    {
                    _ShouldAllBeDisplayed = value;
                    if (Dispatcher.CurrentDispatcher == AppResources.MyDispatcher)
                        SetScopeVisibilty();
                    else
                        AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(SetScopeVisibilty));
                    OnPropertyChanged("ShouldAllBeDisplayed");
                    }
                }
            }
        /// <summary>
        /// Reads the field when it runs, so a posted call applies the latest value. IsAreaVisible
        /// is set before the plot is shown and cleared after it is hidden.
        /// </summary>
        void SetScopeVisibilty()
            {
            try
                {
                bool isVisible = _ShouldAllBeDisplayed;
                if (isVisible)
                    {
                    IsAreaVisible = true;
                    MyScope.Visible = true;
                    }
                else
                    {
                    MyScope.Visible = false;
                    IsAreaVisible = false;
                    }
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        private delegate void EmptyDelegate();
        private delegate void TwoDoublesDelegate(double max, double min);
        #region IZoomContainer Members
        /// <summary>
        /// Acts only when at least one edge moved inward; a zoom that only widens or keeps the
        /// range is ignored. The plot's own zoom is undone at once, and the zoom is applied by
        /// changing division and position on a pool task with the same counter and exception
        /// handling as ChangeAsync, working on this copy of the ranges rather than on the event
        /// arguments.
        /// </summary>
        private void ZoomToLocationAsync(ZoomChangedEventArgs Args)
            {
            RealRanges ranges = new RealRanges();
            ranges.XMax = Args.ZoomValues.XMax;
            ranges.XMin = Args.ZoomValues.XMin;
            ranges.XOldMax = Args.ZoomValues.XOldMax;
            ranges.XOldMin = Args.ZoomValues.XOldMin;
            ranges.YMax = Args.ZoomValues.YMax;
            ranges.YMin = Args.ZoomValues.YMin;
            ranges.YOldMax = Args.ZoomValues.YOldMax;
            ranges.YOldMin = Args.ZoomValues.YOldMin;
            if (ranges.XMax < ranges.XOldMax || ranges.XMin > ranges.XOldMin || ranges.YMax < ranges.YOldMax || ranges.YMin > ranges.YOldMin)
                {
                MyScope.UndoZoom();
                Task.Run(() =>
                    {
					lock (BasicFlagsAndLocks.LockWorkerCounter)
						BasicFlagsAndLocks.MyQueuedChangesCounter++;
					try
						{
						ZoomToLocationRunOnAsync(ranges);
						}
					catch (TaskCanceledException)
						{
						/* Ignore task canceled exceptions */
						}
					catch (Exception ex)
						{
						ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
						}
					finally
						{
						lock (BasicFlagsAndLocks.LockWorkerCounter)
							BasicFlagsAndLocks.MyQueuedChangesCounter--;
						}
                    });
                }
            }
        /// <summary>
        /// Same lock order as ValidateUnitsRunOnAsync: LockChanges, then LockSpectralDisplay.
        /// </summary>
        private void ZoomToLocationRunOnAsync(RealRanges ranges)
            {
            lock (BasicFlagsAndLocks.LockChanges)
                {
                lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                    ZoomToLocationRunInBack(ranges);
                    }
                }
            }
        /// <summary>
        /// The X values are treated as division counts on the 0-to-10 grid: the new division is
        /// division × (XMax − XMin) / 10, clamped to the ladder range, and the position moves by
        /// division × XMin. With division 100, position 0, XMin 2 and XMax 4 the result is division
        /// 20 and position 200, showing 200 to 400 Hz. The history item keeps the old division and
        /// position for UndoZoomX. BothAxes also adjusts the channels' vertical ranges, XAxis
        /// leaves them alone, and every other mode adjusts only them.
        /// </summary>
        private void ZoomToLocationRunInBack(RealRanges ranges)
            {
            ZoomInternalOperation itemToUndo = AppResources.MyMainViewModel.ZoomingHistory.GetNewSpectralOperation();
            itemToUndo.ZoomMode = AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode;
            if (itemToUndo.ZoomMode == ZoomModeTypes.BothAxes || itemToUndo.ZoomMode == ZoomModeTypes.XAxis)
                {
                double currentDiv = MyDivision.MyValue;
                DoublePrePostFormat oldDiv = MyDivisions.MyItems[0] as DoublePrePostFormat;
                double tempVal = currentDiv * 0.1 * (ranges.XMax - ranges.XMin);
                tempVal = tempVal > maxPossibleDivision ? maxPossibleDivision : tempVal < minPossibleDivision ? minPossibleDivision : tempVal;
                MyDivision = new DoublePrePostFormat() { MyPostFix = oldDiv.MyPostFix, MyPreFix = oldDiv.MyPreFix, MyValue = tempVal };

                itemToUndo.Division1 = currentDiv;
                // Setting MyDivision above leaves MyPosition unchanged, since MyPositionEditable
                // already equals it, so this records the pre-zoom position.
                itemToUndo.Position1 = MyPosition.MyValue;
                if (itemToUndo.ZoomMode == ZoomModeTypes.BothAxes)
                    AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpectrum(ranges.YMin, ranges.YMax, itemToUndo);
                MyPosition.MyValue = currentDiv * ranges.XMin + MyPosition.MyValue;
                }
            else
                AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpectrum(ranges.YMin, ranges.YMax, itemToUndo);
            }
        /// <summary>
        /// Each of the five commands pairs an execute handler with a can-execute check defined in
        /// this class.
        /// </summary>
        private void InititalizeCommands()
            {
            IncreaseDivisionsCommand = new DelegateCommandManual<object>(IncreaseDivisionsCommand_Execute, IncreaseDivisionsCommand_CanExecute);
            DecreaseDivisionsCommand = new DelegateCommandManual<object>(DecreaseDivisionsCommand_Execute, DecreaseDivisionsCommand_CanExecute);
            IncreasePositionCommand = new DelegateCommandManual<object>(IncreasePositionCommand_Execute, IncreasePositionCommand_CanExecute);
            DecreasePositionCommand = new DelegateCommandManual<object>(DecreasePositionCommand_Execute, DecreasePositionCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);
            }
        [NonSerialized]
        DelegateCommandManual<object> _IncreaseDivisionsCommand;
        public DelegateCommandManual<object> IncreaseDivisionsCommand
            {
            get { return _IncreaseDivisionsCommand; }
            set { _IncreaseDivisionsCommand = value; }
            }

        [NonSerialized]
        DelegateCommandManual<object> _DecreaseDivisionsCommand;
        public DelegateCommandManual<object> DecreaseDivisionsCommand
            {
            get { return _DecreaseDivisionsCommand; }
            set { _DecreaseDivisionsCommand = value; }
            }

        /// <summary>
        /// Allows a step up only from a selected entry below the last one.
        /// </summary>
        bool IncreaseDivisionsCommand_CanExecute(object obj)
            {
            if (MyDivisions.MySelectedItem != null)
                {
                if (myXSelectedDivisionIndex < MyDivisions.MyItems.Count - 1)
                    return true;
                }
            return false;
            }

        /// <summary>
        /// Allows a step down only from a selected entry above the first one.
        /// </summary>
        bool DecreaseDivisionsCommand_CanExecute(object obj)
            {
            if (MyDivisions.MySelectedItem != null)
                {
                if (myXSelectedDivisionIndex > 0)
                    return true;
                }
            return false;
            }

        /// <summary>
        /// Selecting the neighbour raises MyDivisions_SelectionUpdated, which assigns MyDivision;
        /// an index out of range is caught and logged.
        /// </summary>
        void IncreaseDivisionsCommand_Execute(object obj)
            {
            try
                {
                MyDivisions.MyItems[myXSelectedDivisionIndex + 1].IsSelected = true;
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }

        void DecreaseDivisionsCommand_Execute(object obj)
            {
            try
                {
                MyDivisions.MyItems[myXSelectedDivisionIndex - 1].IsSelected = true;
                }
            catch (Exception e)
                {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        [NonSerialized]
        double _MyDivisionEditable;
        /// <summary>
        /// Value typed by the user. NaN and infinity are dropped without a notification. Other
        /// values are clamped between the first and last ladder entries, so 7 on a ladder starting
        /// at 10 becomes 10, and a new division with the selected entry's prefix and postfix is
        /// assigned; with no selected entry only the stored value changes. The notification carries
        /// the clamped value.
        /// </summary>
        public double MyDivisionEditable
            {
            get { return _MyDivisionEditable; }
            set
                {
                if (_MyDivisionEditable != value)
                    {
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        return;
                    _MyDivisionEditable = value;
                    if (MyDivision != null && MyDivision.MyValue != _MyDivisionEditable && !double.IsNaN(_MyDivisionEditable) && !double.IsInfinity(_MyDivisionEditable))
                        {
                        DoublePrePostFormat oldDiv = MyDivisions.MySelectedItem as DoublePrePostFormat;
                        try
                            {
                            if((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable)
                            _MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                            else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable)
                                _MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                            }
                        catch (Exception e)
                            {
                            ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                            }
                        if(oldDiv != null)
                            {
                            MyDivision = new DoublePrePostFormat
                                {
                                MyPostFix = oldDiv.MyPostFix,
                                MyPreFix = oldDiv.MyPreFix,
                                MyValue = _MyDivisionEditable
                                };
                            }
                        }
                    OnPropertyChanged("MyDivisionEditable");
                    }
                }
            }
        [NonSerialized]
        double _MyPositionEditable;
        /// <summary>
        /// Value typed by the user. NaN and infinity are dropped. Other values are clamped to
        /// MinimumPosition and MaximumPosition, so 25000 against limits of −5000 and 19000 becomes
        /// 19000, and written to MyPosition; the resulting axis validation sets this property to
        /// the same value, which ends the round trip.
        /// </summary>
        public double MyPositionEditable
            {
            get { return _MyPositionEditable; }
            set
                {
                if (_MyPositionEditable != value)
                    {
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        return;
                    _MyPositionEditable = value;
                    if (MyPosition.MyValue != _MyPositionEditable && !double.IsNaN(_MyPositionEditable) && !double.IsInfinity(_MyPositionEditable))
                        {
                        if (_MinimumPosition > _MyPositionEditable)
                            _MyPositionEditable = _MinimumPosition;
                        else if (_MaximumPosition < _MyPositionEditable)
                            _MyPositionEditable = MaximumPosition;
                        MyPosition.MyValue = _MyPositionEditable;
                        }
                    OnPropertyChanged("MyPositionEditable");
                    }
                }
            }
        /// <summary>
        /// Returns an error message for MyDivisionEditable or MyPositionEditable when it holds NaN,
        /// and null for any other name or value.
        /// </summary>
        public string this[string columnName]
            {
            get
                {
                String result = null;

                if (columnName == "MyDivisionEditable")
                    {
                    if (double.IsNaN(MyDivisionEditable))
                        result = "Divisions are not correct";
                    }
                else if (columnName == "MyPositionEditable")
                    {
                    if (double.IsNaN(MyPositionEditable))
                        result = "Position Invalid";
                    }
                return result;
                }
            }
        #endregion // IZoomContainer Members
        #region IZoomContainer Members
        /// <summary>
        /// Replays the mode recorded when the zoom was made; None and unlisted modes do nothing.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation historyItem)
            {
            switch (historyItem.ZoomMode)
                {
                case ZoomModeTypes.BothAxes:
                    UndoZoomX(historyItem);
                    UndoZoomY(historyItem);
                    break;
                case ZoomModeTypes.XAxis:
                    UndoZoomX(historyItem);
                    break;
                case ZoomModeTypes.YAxis:
                    UndoZoomY(historyItem);
                    break;
                default:
                    break;
                }
            }
        /// <summary>
        /// Needs a selected ladder entry for its prefix and postfix; restores the division first
        /// and then the position.
        /// </summary>
        private void UndoZoomX(ZoomInternalOperation historyItem)
            {
            DoublePrePostFormat oldDiv = MyDivisions.MySelectedItem as DoublePrePostFormat;
            MyDivision = new DoublePrePostFormat() { MyPreFix = oldDiv.MyPreFix, MyPostFix = oldDiv.MyPostFix, MyValue = historyItem.Division1 };
            MyPosition.MyValue = historyItem.Position1;
            }
        private void UndoZoomY(ZoomInternalOperation historyItem)
            {
            AppResources.MyMainViewModel.MyChannelManager.UndoZoomSpectrum(historyItem);
            }
        #endregion // IZoomContainer Members
        #region IZoomContainer Members
        /// <summary>
        /// Subscribes to the zoom history and applies its current state at once by calling both
        /// handlers; each call adds another pair of subscriptions.
        /// </summary>
        public void SubscribeToZoomabilityChange()
            {
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += new EventHandler<EventArgs>(ZoomingHistory_IsZoomableChanged);
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += new EventHandler<EventArgs>(ZoomingHistory_ZoomModeChanged);
            ZoomingHistory_IsZoomableChanged(this, null);
            ZoomingHistory_ZoomModeChanged(this, null);
            }
        /// <summary>
        /// None and unlisted modes leave the plot's zoom mode as it was.
        /// </summary>
        private void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
            {
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
                {
                case ZoomModeTypes.BothAxes:
                    MyScope.Zooming.Mode = Ixvotix.PlotLab.DisplayZoomMode.HorizontalAndVertical;
                    break;
                case ZoomModeTypes.XAxis:
                    MyScope.Zooming.Mode = Ixvotix.PlotLab.DisplayZoomMode.Horizontal;
                    break;
                case ZoomModeTypes.YAxis:
                    MyScope.Zooming.Mode = Ixvotix.PlotLab.DisplayZoomMode.Vertical;
                    break;
                case ZoomModeTypes.None:
                    break;
                default:
                    break;
                }
            }
        /// <summary>
        /// Left-button panning is enabled exactly when plot mouse zoom is off.
        /// </summary>
        private void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
            {
            MyScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
            }
        #endregion // IZoomContainer Members
        }
	}
