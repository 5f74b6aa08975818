/*
 * Holds the shared frequency-axis settings of the spectrum display and hosts the Scope control
 * that shows it: a Hz-per-division step picked from a list built from the maximum data rate, a
 * start position, and the selected amplitude unit. Any change to division or position runs through
 * ValidateAxisDueDivisionsRunInBack and ValidateAxisRunInBack, which recompute the slider limits
 * and pass the visible range, position to position plus ten divisions, to the horizontal axis
 * manager. Mouse, wheel, key and rubber-band zoom events on the scope become changes to position
 * and division here. Vertical changes go to the channel manager or to the selected channel's
 * spectral scope. While inLockMode is set (during construction, deserialization and data-rate
 * rebuilds), unit changes are validated at once rather than queued on a background task.
 * Background work is counted in BasicFlagsAndLocks.MyQueuedChangesCounter and serialized by
 * LockChanges.
 */
using System;
using System.Linq;
using Online.ApplicationWide;
using Online.Helpers;
using GeneralItems.Classes;
using SharedOnlineAndViewer.Interfaces;
using GeneralItems.Methods;
using System.Globalization;
using System.Threading;
using Ixvotix.PlotLab;
using System.Windows.Forms;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Views;
using System.Reflection;
using System.Windows.Threading;
using System.Threading.Tasks;
using SharedOnlineAndViewer.Helpers;
using Zooming.Enums;
using Zooming.Helpers;
using Zooming.Interfaces;
using GeneralItems.FlagsAndLocks;

namespace Online.ScopeSettings
{
    /// <summary>
    /// Of this class's own fields, only _MyUnits, _MyDivision, _MyPosition and
    /// _ShouldAllBeDisplayed lack NonSerialized. These are exactly the values DeSerialize reads
    /// back from a stored instance. Everything else is rebuilt by the constructor or recomputed at
    /// run time.
    /// </summary>
    [Serializable]
    public class SharedSpectrumScope : BindableBase, IScopeContainer, IZoomContainer
    {
        [NonSerialized]
        private AppResources myAppResources;

        [NonSerialized]
        private SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicScope;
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
        /// Starts true and is raised again by DeSerialize, UpdateDataRate and SetAxisForValues.
        /// While it is true, the MyUnit setter validates synchronously instead of posting
        /// ChangeAsync, so those methods finish with labels already updated.
        /// </summary>
        [NonSerialized]
        private bool inLockMode = true;

        [NonSerialized]
        private WinformHost slider;

        /// <summary>
        /// Not serialized. It is set only through the MyUnit setter, which the MyUnits selection
        /// handler calls.
        /// </summary>
        [NonSerialized]
        private FFTUnitType _MyUnit;

        /// <summary>
        /// Serialized. On load its selection is copied through MyUnits.DeSerialize rather than by
        /// replacing the live list, which keeps the SelectionUpdated subscription made in
        /// InititalizeUnits.
        /// </summary>
        private TwoStateSingleSelectableCollection _MyUnits;

        #region MyDivisions
        /// <summary>
        /// Division value restored by DeSerialize, with 0.1 as the fallback. It is used as the
        /// target by UpdateDataRate only while MyDivision is still null; once a division exists,
        /// that division's value wins.
        /// </summary>
        [NonSerialized]
        private double divisionValue = 0;
        /// <summary>
        /// Cleared while ValidateAxisDueDivisionsRunInBack highlights the nearest preset. This
        /// stops the selection handler from replacing a free-standing MyDivision value with the
        /// preset and re-entering the setter.
        /// </summary>
        [NonSerialized]
        private bool shouldDivisionItemRaiseEvent = true;
        /// <summary>
        /// Overwritten by UpdateDataRate with the first and last preset values. Right-drag zoom,
        /// rubber-band zoom and SetAxisForValues clamp new divisions into this range.
        /// </summary>
        [NonSerialized]
        private double minPossibleDivision = 0.1;
        [NonSerialized]
        private double maxPossibleDivision = 100;
        [NonSerialized]
        private double currentMax;

        [NonSerialized]
        private double currentMin;
        /// <summary>
        /// One tenth of the current division, set in the MyDivision setter. Left-drag panning
        /// multiplies it by the number of pixel steps dragged.
        /// </summary>
        [NonSerialized]
        private double positionChange = 0;

        /// <summary>
        /// Both copies hold the same rate. The decimal copy feeds the exponent extraction in
        /// GetSmallestDivision; the double copy feeds the list limit and MaximumPosition.
        /// </summary>
        [NonSerialized]
        private double maxPresentDataRateDouble;
        [NonSerialized]
        private decimal maxPresentDataRateDecimal;
        /// <summary>
        /// Last channel index reported by OverChannel. Starting at -1 means the first report always
        /// triggers a search.
        /// </summary>
        [NonSerialized]
        private int lastSelection = -1;

        /// <summary>
        /// Index of the highlighted preset, recorded even when the selection is not applied to
        /// MyDivision. The increase and decrease division commands step and bound-check from this
        /// index.
        /// </summary>
        [NonSerialized]
        private int myXSelectedDivisionIndex;
        [NonSerialized]
        private int mySelectedUnitIndex;
        #endregion MyDivisions

        #region position
        /// <summary>
        /// Serialized. It may be one of the preset objects in MyDivisions or a free-standing
        /// instance built by dragging, zooming or typing. ValidateAxisDueDivisionsRunInBack tells
        /// the two apart by reference.
        /// </summary>
        private DoublePrePostFormat _MyDivision;
        [NonSerialized]
        private TwoStateSingleSelectableCollection _MyDivisions;
        /// <summary>
        /// Serialized. The live instance is kept for the object's lifetime and only its value is
        /// overwritten, because the ValueUpdated handler is attached to it once in
        /// InititalizePosition.
        /// </summary>
        private DoublePrePostFormat _MyPosition;
        #endregion position

        [NonSerialized]
        private DelegateCommandManual<object> _IncreasePositionCommand, _DecreasePositionCommand, _ZeroPositionCommand;

        [NonSerialized]
        private bool _IsAreaVisible;

        [NonSerialized]
        private int pressedTimeHeight;
        [NonSerialized]
        private int pressedTimeWidth;
        [NonSerialized]
        private int pressedTimeTop;
        [NonSerialized]
        private int pressedTimeLeft;
        [NonSerialized]
        private double moveMinDeltaXPosition;
        [NonSerialized]
        private double moveMinDeltaYPosition;
        [NonSerialized]
        private double moveMinDeltaXDivision;
        [NonSerialized]
        private double moveMinDeltaYDivision;

        /// <summary>
        /// Reusable formatting objects for the cursor readout. The Y postfix is rewritten both by
        /// unit validation and by every cursor label request.
        /// </summary>
        [NonSerialized]
        private DoublePrePostFormat myScopeLabelX;
        [NonSerialized]
        private DoublePrePostFormat myScopeLabelY;

        /// <summary>
        /// The initialisation order matters. The scope must exist before InititalizeTopSliders
        /// edits its child controls. myScopeLabelY must exist before InititalizeUnits, because any
        /// unit selection ends in ValidateUnitsRunOnUI, which writes its postfix. Any exception is
        /// logged and leaves the object partly built.
        /// </summary>
        public SharedSpectrumScope(AppResources myAppResources)
        {
            try
            {
                inLockMode = true;
                this.myAppResources = myAppResources;
                // The harmonic scope is taken from the main view model, so that view model and its
                // harmonic scope must exist before this constructor runs.
                MySharedSpectrumHarmonicScope = AppResources.MyMainViewModel.MySharedSpectrumHarmonicScope;
                InititalizeScope();
                InititalizeTopSliders();
                InititalizePosition();
                // The list stays empty until UpdateDataRate fills it. Until then the
                // division-dependent paths skip selection or see a null MyDivision.
                MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
                MyDivisions.SelectionUpdated += new EventHandler<EventArgs>(MyDivisions_SelectionUpdated);
                InititalizeScopeCursorMarkings();
                // X and Y Divisions are input from the views due to formatting and integration issues
                InititalizeUnits();
                InititalizeCommands();
                // Colors are applied last, after the scope and its header host have been added.
                AppResources.MyMainViewModel.MyColorThemeVM.AdjustScopeColors(MyScope, false);
                inLockMode = false;
                ErrorFileStream.Write("Spectrum Scope Created Easily");
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Copies a stored instance onto this live one instead of replacing it. Position, division,
        /// units and visibility each fall back to 0, 0.1, the default unit list and hidden when
        /// missing. The division goes only into divisionValue, so it takes effect at the next
        /// UpdateDataRate, which selects the closest preset to it.
        /// </summary>
        public void DeSerialize(SharedSpectrumScope source)
        {
            inLockMode = true;
            try
            {
                if (source != null)
                {
                    if (source.MyPosition != null)
                        MyPosition.MyValue = source.MyPosition.MyValue;
                    else MyPosition.MyValue = 0.0;

                    if (source.MyDivision != null)
                        divisionValue = source.MyDivision.MyValue;
                    else divisionValue = 0.1;

                    if (source.MyUnits != null)
                        MyUnits.DeSerialize(source.MyUnits);
                    else MyUnits.DeSerialize(null);

                    ShouldAllBeDisplayed = source.ShouldAllBeDisplayed;
                }
                else
                {
                    MyPosition.MyValue = 0.0;
                    divisionValue = 0.1;
                    MyUnits.DeSerialize(null);
                    ShouldAllBeDisplayed = false;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
            // Reset outside the try block, so the flag is cleared even after a logged exception.
            inLockMode = false;
        }

        /// <summary>
        /// Runs the command on the thread pool. The shared counter is raised under
        /// LockWorkerCounter before the work and lowered in finally, so it drops even when the work
        /// throws. Cancellation is ignored quietly; other exceptions are logged. ChangeUnits is the
        /// only command acted on.
        /// </summary>
        public void ChangeAsync(SharedSpectrumScopeAsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter) { BasicFlagsAndLocks.MyQueuedChangesCounter++; }
                try
                {
                    switch (command)
                    {
                        case SharedSpectrumScopeAsyncCommands.ChangeUnits:
                            ValidateUnitsRunOnAsync();
                            break;
                        default:
                            break;
                    };
                }
                catch (TaskCanceledException) { } // do nothing }
                catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e); }
                finally { lock (BasicFlagsAndLocks.LockWorkerCounter) { BasicFlagsAndLocks.MyQueuedChangesCounter--; } }
            });
        }

        /// <summary>
        /// The setter has no equality check, so every assignment, including the same unit again,
        /// revalidates labels and clears the spectral zoom history.
        /// </summary>
        public FFTUnitType MyUnit
        {
            get
            {
                return _MyUnit;
            }
            set
            {
                _MyUnit = value;

                // Synchronous inside lock mode, so construction and deserialization return with
                // labels already set; otherwise the work is queued on a background task.
                if (inLockMode)
                    ValidateUnitsRunInBack();
                else
                    ChangeAsync(SharedSpectrumScopeAsyncCommands.ChangeUnits);
            }
        }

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
        /// Adds two options in the order Decibels, then Ampere. The handler is attached before the
        /// items are added, so any selection made while adding is already routed to MyUnit.
        /// </summary>
        private void InititalizeUnits()
        {
            MyUnits = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyUnits.SelectionUpdated += new EventHandler<EventArgs>(MyUnits_SelectionUpdated);
            MyUnits.AddItem(new FFTUnit { MyUnit = FFTUnitType.Decibels });
            MyUnits.AddItem(new FFTUnit { MyUnit = FFTUnitType.Ampere });
        }

        /// <summary>
        /// A null selection is ignored, which leaves the previous unit in force. Otherwise the
        /// index is recorded and the setter starts validation.
        /// </summary>
        private void MyUnits_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyUnits.MySelectedItem != null)
            {
                mySelectedUnitIndex = MyUnits.MySelectedIndex;
                MyUnit = (MyUnits.MySelectedItem as FFTUnit).MyUnit;
            }
        }

        /// <summary>
        /// Holds LockChanges, which ZoomToLocationRunOnAsync also takes, so a unit change and a
        /// zoom never interleave. Spectral processing is disabled for the duration and enabled
        /// again afterwards.
        /// </summary>
        private void ValidateUnitsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableSpectralBoth();
                ValidateUnitsRunInBack();
                AppResources.EnableSpectralBoth();
            }
        }

        /// <summary>
        /// Clears the spectral zoom history first, so undo cannot return to ranges recorded under
        /// the previous unit. It then uses Invoke rather than BeginInvoke, so a caller that holds
        /// LockChanges waits until the UI-side update has finished.
        /// </summary>
        private void ValidateUnitsRunInBack()
        {
            if (AppResources.MyMainViewModel.ZoomingHistory != null)
                AppResources.MyMainViewModel.ZoomingHistory.ClearSpectralHistory();

            if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
                AppResources.MyDispatcher.Invoke(() => 
                {
                    ValidateUnitsRunOnUI();
                });
            else ValidateUnitsRunOnUI();
        }

        /// <summary>
        /// Ampere maps to "A"; Decibels and any other value map to "dB". The same validation then
        /// runs on each connected channel's spectral scope. An exception from one channel ends the
        /// loop and is logged.
        /// </summary>
        private void ValidateUnitsRunOnUI()
        {
            try
            {
                switch (MyUnit)
                {
                    case FFTUnitType.Ampere:
                        myScopeLabelY.MyPostFix = "A";
                        break;
                    default:
                        myScopeLabelY.MyPostFix = "dB";
                        break;
                }

                for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                    AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].MySpectralScope.ValidateUnitsRunOnUI();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Each preset is checked in list order. If the current MyDivision is itself a preset
        /// object, the selection is left alone. Otherwise an exact value match is selected, or else
        /// the closest value. For example, presets 10, 20 and 50 with a division of 37 give
        /// differences 27, 17 and 13, so 50 is highlighted while MyDivision stays 37.
        /// </summary>
        private void ValidateAxisDueDivisionsRunInBack()
        {
            if (MyDivision != null && MyPosition != null)
            {
                double myDivisionValue = MyDivision.MyValue;
                double xPositionValue = MyPosition.MyValue;

                bool matchFound = false;

                double minDif = double.PositiveInfinity, currDif = 0;
                int minIndex = -1;

                for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                {
                    if (MyDivisions.MyItems[i] == MyDivision)
                    {
                        matchFound = true;
                        break;
                    }

                    double preDefinedDivisionValue = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;

                    if (preDefinedDivisionValue == myDivisionValue)
                    {
                        minIndex = i;
                        break;
                    }

                    currDif = Math.Abs(preDefinedDivisionValue - myDivisionValue);
                    if (currDif < minDif)
                    {
                        minDif = currDif;
                        minIndex = i;
                    }
                }

                // An empty list skips selection but the axis is still validated. minIndex stays -1
                // only when no comparison succeeds, as with a NaN division, and then index 0 is
                // used.
                if (!matchFound && MyDivisions.MyItems.Count > 0)
                {
                    if (minIndex < 0) minIndex = 0;
                    shouldDivisionItemRaiseEvent = false;
                    MyDivisions.MyItems[minIndex].IsSelected = true;
                    shouldDivisionItemRaiseEvent = true;
                }
                ValidateAxisRunInBack();
            }
        }

        /// <summary>
        /// The visible range is ten divisions from the position. For example, position 100 and
        /// division 50 give an X range of 100 to 600, SmallChange 5, LargeChange 50 and
        /// MinimumPosition -250. With a rate of 10000, MaximumPosition is (10000 - 500) / 2 = 4750.
        /// </summary>
        private void ValidateAxisRunInBack()
        {
            if (MyDivision != null && MyPosition != null)
            {
                double myDivisionValue = MyDivision.MyValue;
                double xPosition = MyPosition.MyValue;
                double maxValue = xPosition + myDivisionValue * 10;
                double minValue = xPosition;

                MaximumPosition = (maxPresentDataRateDouble - 10 * myDivisionValue) / 2;
                MinimumPosition = -(10 * myDivisionValue) / 2;
                SmallChange = myDivisionValue / 10;
                LargeChange = myDivisionValue;
                AnglePerValue = AppConstants.anglePerSmallChange / SmallChange;

                ValidateXAxisRunInBack(minValue, maxValue);
                // Copies the position back into the editable field. Because the two values are
                // then equal, that setter neither clamps nor writes MyPosition again.
                MyPositionEditable = _MyPosition.MyValue;
            }

        }

        /// <summary>
        /// Uses BeginInvoke when called off the scope's thread, so the caller continues before the
        /// axis is actually set. ValidateUnitsRunInBack waits with Invoke instead.
        /// </summary>
        public void ValidateXAxisRunInBack(double minVal, double maxVal)
        {
            if (MyScope.InvokeRequired)
                MyScope.BeginInvoke(new TwoDoublesDelegate(ValidateXAxisRunOnUI), minVal, maxVal);
            else ValidateXAxisRunOnUI(minVal, maxVal);
        }

        private void ValidateXAxisRunOnUI(double minVal, double maxVal)
        {
            try
            {
                AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.SetSpectrumXAxis(minVal, maxVal);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Rebuilds the preset list for a new maximum rate and reselects the preset closest to the
        /// current division, or to the restored divisionValue. The walk starts at
        /// GetSmallestDivision's step and multiplier index. It stops when a value exceeds one tenth
        /// of the rate or the multiplier table runs out. Selecting the winner fires the selection
        /// handler, which sets MyDivision and revalidates the axis.
        /// </summary>
        public void UpdateDataRate(decimal maxSampleRate)
        {
            inLockMode = true;
            try
            {
                maxPresentDataRateDecimal = maxSampleRate;
                maxPresentDataRateDouble = (double)maxPresentDataRateDecimal;

                double divisionValue = this.divisionValue;
                if (MyDivision != null) divisionValue = MyDivision.MyValue;
                MyDivisions.Clear();
                // Ten divisions must fit inside the rate. For example, 48000 allows at most 4800
                // Hz per division.
                double maxAllowedDivisionValue = maxPresentDataRateDouble / 10;


                int one2FiveIndex;
                double baseDivision = GetSmallestDivision(out one2FiveIndex);
                // The base step is item 0, so its difference seeds the search. A later item
                // replaces it only when strictly closer, so ties keep the earlier index.
                double smallestDifference = Math.Abs(baseDivision - divisionValue);
                int index = 0, divisionValueIndex = 0;

                minPossibleDivision = baseDivision;
                double currVal = baseDivision;
                while (currVal <= maxAllowedDivisionValue && one2FiveIndex < AppConstants.SecondsAndHzMultipliers.Length)
                {
                    if (Math.Abs(currVal - divisionValue) < smallestDifference)
                    {
                        smallestDifference = Math.Abs(currVal - divisionValue);
                        divisionValueIndex = index;
                    }
                    MyDivisions.AddItem(new DoublePrePostFormat { MyPostFix = "Hz / Div", MyPreFix = "Divs: ", MyValue = currVal });
                    maxPossibleDivision = currVal;

                    if (++one2FiveIndex >= AppConstants.SecondsAndHzMultipliers.Length)
                    {
                        break;
                    }
                    // Each value is the base step times the multiplier at the new index, not the
                    // previous value times a factor, so rounding does not build up along the list.
                    currVal = baseDivision * AppConstants.SecondsAndHzMultipliers[one2FiveIndex];

                    index++;
                }

                // If not even the base step fits under the limit, the list is empty and this
                // access throws into the catch, where it is logged.
                MyDivisions.MyItems[divisionValueIndex].IsSelected = true;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
            inLockMode = false;

        }

        /// <summary>
        /// The setter has no equality check, so every assignment recomputes the pan step, refreshes
        /// the editable text, rehighlights the nearest preset and revalidates the axis.
        /// </summary>
        public DoublePrePostFormat MyDivision
        {
            get
            {
                return _MyDivision;
            }
            set
            {
                _MyDivision = value;
                positionChange = MyDivision.MyValue / 10;
                // The editable field then equals the division value, so its setter takes no
                // further branch and does not build another division, which keeps the two setters
                // from recursing.
                MyDivisionEditable = value.MyValue;
                ValidateAxisDueDivisionsRunInBack();
                OnPropertyChanged("MyDivision");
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
        /// The index is always recorded, even while suppressed, so the division step commands move
        /// relative to the highlighted preset.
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

        /// <summary>
        /// Picks the smallest division step as the power of ten at the magnitude of
        /// maxPresentDataRateDecimal / AppConstants.CoarseSize, read from its "E1" text. For
        /// example, 1234 formats as "1.2E+003", so the exponent is 3 and the step is 1000. The out
        /// index is where the multiplier walk in UpdateDataRate begins: 2 when five times the step
        /// is still below the unrounded value, 1 when twice it is, otherwise 0.
        /// </summary>
        private double GetSmallestDivision(out int one2FiveIndex)
        {
            decimal unroundedVal = maxPresentDataRateDecimal / (decimal)AppConstants.CoarseSize;
            string strUnroundedVal = unroundedVal.ToString("E1", CultureInfo.InvariantCulture);
            int ind = strUnroundedVal.IndexOf('E');
            string strExponent = strUnroundedVal.Substring(ind + 2);
            double exponent = Double.Parse(strExponent);
            if (strUnroundedVal[ind + 1] == '-')
                exponent *= -1;
            decimal roundedVal = (decimal)Math.Pow(10, exponent);
            decimal rounded2Val = roundedVal * 2;
            decimal rounded5Val = roundedVal * 5;

            if (rounded5Val < unroundedVal)
                one2FiveIndex = 2;
            else if (rounded2Val < unroundedVal)
                one2FiveIndex = 1;
            else one2FiveIndex = 0;

            return (double)roundedVal;
        }

        public DoublePrePostFormat MyPosition
        {
            get
            {
                return _MyPosition;
            }
            set
            {
                if (_MyPosition != value)
                {
                    _MyPosition = value;
                    OnPropertyChanged("MyPosition");
                }
            }
        }

        public DelegateCommandManual<object> IncreasePositionCommand
        {
            get
            {
                return _IncreasePositionCommand;
            }
            set
            {
                _IncreasePositionCommand = value;
            }
        }

        public DelegateCommandManual<object> DecreasePositionCommand
        {
            get
            {
                return _DecreasePositionCommand;
            }
            set
            {
                _DecreasePositionCommand = value;
            }
        }

        public DelegateCommandManual<object> ZeroPositionCommand
        {
            get
            {
                return _ZeroPositionCommand;
            }
            set
            {
                _ZeroPositionCommand = value;
            }
        }

        /// <summary>
        /// The middle-drag path also checks this before stepping.
        /// </summary>
        private bool IncreasePositionCommand_CanExecute(object obj)
        {
            if (MyDivisions.MySelectedItem != null && MyPosition != null)
                return true;
            else return false;
        }

        private bool DecreasePositionCommand_CanExecute(object obj)
        {
            if (MyDivisions.MySelectedItem != null && MyPosition != null)
                return true;
            else return false;
        }

        private bool ZeroPositionCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Moves by one tenth of a division, so division 50 gives 5 Hz. It does not apply the
        /// MinimumPosition/MaximumPosition clamp that MyPositionEditable applies.
        /// </summary>
        private void IncreasePositionCommand_Execute(object obj)
        {
            MyPosition.MyValue += MyDivision.MyValue / 10;
        }

        private void DecreasePositionCommand_Execute(object obj)
        {
            MyPosition.MyValue -= MyDivision.MyValue / 10;
        }

        private void ZeroPositionCommand_Execute(object obj)
        {
            MyPosition.MyValue = 0;
        }

        /// <summary>
        /// Any value update on the position object revalidates the axis.
        /// </summary>
        private void MyXPosition_ValueUpdated(object sender, EventArgs e)
        {
            ValidateAxisRunInBack();
        }

        /// <summary>
        /// A bound flag that SetScopeVisibilty keeps in step with MyScope.Visible.
        /// </summary>
        public bool IsAreaVisible
        {
            get
            {
                return _IsAreaVisible;
            }
            set
            {
                _IsAreaVisible = value;
                OnPropertyChanged("IsAreaVisible");
            }
        }

        [NonSerialized]
        private Scope _MyScope;
        public Scope MyScope
        {
            get
            {
                return _MyScope;
            }
            set
            {
                _MyScope = value;
            }
        }

        private void SetCursorType()
        {
        }

        /// <summary>
        /// The scope is registered with the channel width view model and starts hidden until
        /// ShouldAllBeDisplayed turns it on. All built-in mouse, wheel and keyboard zooming is
        /// switched off here. ZoomingHistory_IsZoomableChanged later turns mouse zoom back on.
        /// Resulting zoom events are routed to ZoomToLocationAsync. Controls[0] is cast to Label,
        /// so the axis initializer must leave a label first.
        /// </summary>
        private void InititalizeScope()
        {
            MyScope = new Scope();
            AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(MyScope);
            MyScope.Visible = false;
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyScope, AppConstants.NoOfXAxisBoxes, AppConstants.NoOfYAxisBoxes);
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
        /// Setting IsInputKey keeps the arrow keys on this control instead of moving focus. Up and
        /// Down shift the vertical position of every spectral channel. Left and Right step this
        /// shared frequency position. Any other key is handed back unmarked.
        /// </summary>
        void MyScope_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = true;

            if (e.KeyData == Keys.Up)
                AppResources.MyMainViewModel.MyChannelManager.IncreasePositionAllSpectral();
            else if (e.KeyData == Keys.Down)
                AppResources.MyMainViewModel.MyChannelManager.DecreasePositionAllSpectral();
            else if (e.KeyData == Keys.Left)
                DecreasePositionCommand.Execute(null);
            else if (e.KeyData == Keys.Right)
                IncreasePositionCommand.Execute(null);
            else e.IsInputKey = false;
        }

        [NonSerialized]
        private Channels.Channel mouseOverSelectionChannel;
        /// <summary>
        /// The plot reports a zero-based channel index while channels carry a one-based
        /// MyChannelIndex, so index 0 matches MyChannelIndex 1. The search runs only when the index
        /// changes. If nothing matches, the previous hovered channel is kept.
        /// </summary>
        void MyScope_OverChannel(object Sender, OverChannelEventArgs Args)
        {
            try
            {
                if (lastSelection != Args.ChannelIndex)
                {
                    lastSelection = Args.ChannelIndex;
                    for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                    {
                        if (lastSelection == AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].MyChannelIndex - 1)
                        {
                            mouseOverSelectionChannel = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e.Message);
            }
        }

        /// <summary>
        /// Selects the hovered channel only if it is still connected and marks its group as
        /// temporarily selected. Every click also selects the item at index 1 of TypeOfScopes.
        /// </summary>
        void MyScope_MouseClick(object sender, EventArgs e)
        {
            try
            {
                isMouseInside = true;
                if (mouseOverSelectionChannel != null)
                {
                    if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Contains(mouseOverSelectionChannel))
                    {
                        AppResources.MyMainViewModel.MyChannelManager.SelectedChannel = mouseOverSelectionChannel;
                        AppResources.MyMainViewModel.MyChannelManager.SelectedChannel.MyChannelGroup.IsTemporarySelected = true;
                    }
                }
                AppResources.MyMainViewModel.TypeOfScopes.MyItems[1].IsSelectedItem = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        void MyScope_LeaveChannel(object sender, EventArgs e)
        {
        }

        void MyScope_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
        }

        void MyScope_MouseLeave(object sender, EventArgs e)
        {
            MouseLeave();
        }

        /// <summary>
        /// Clears all button flags so that a drag does not resume when the cursor comes back in.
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
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e.Message);
            }
        }

        private void MyScope_ZoomChanged(object Sender, ZoomChangedEventArgs Args)
        {
            try
            {
                ZoomToLocationAsync(Args);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e.Message);
            }
        }

        void MyScope_MouseEnter(object sender, EventArgs e)
        {
            MouseEnter();
        }

        [NonSerialized]
        bool isMouseInside = false;
        [NonSerialized]
        double xDelta = 0, yDelta = 0;

        /// <summary>
        /// Resets the button flags on entry for the same reason MouseLeave does, so stale presses
        /// from outside the control are dropped.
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
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e.Message);
            }
        }

        /// <summary>
        /// Acts only when the flag says the cursor is inside and the real cursor position confirms
        /// it; otherwise it is treated as a leave. The wheel steps the selected channel's own
        /// spectral scope position, not this shared one, and is ignored while any button is held.
        /// </summary>
        private void MyScope_MouseWheel(object sender, MouseEventArgs e)
        {
            if (isMouseInside)
            {
                try
                {
                    if (MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
                    {
                        Channels.Channel selectedChannel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;

                        if (selectedChannel != null && selectedChannel.MySpectralScope != null)
                        {
                            if (mouseLeftPressed || mouseRightPressed || mouseMiddlePressed) return;

                            if (e.Delta > 0)
                                selectedChannel.MySpectralScope.IncreasePositionCommand.Execute(null);
                            else selectedChannel.MySpectralScope.DecreasePositionCommand.Execute(null);
                        }
                    }
                    else MouseLeave();
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
                }
            }
        }

        [NonSerialized]
        double pointOfClick = 0;
        [NonSerialized]
        double baseXDivision = 1;
        /// <summary>
        /// pointOfClick is the click's X measured in divisions from the left edge, from 0 to 10.
        /// The reference is the frequency under the cursor. For example, division 50, position 100
        /// and a click at 4 give 300 Hz, which later drags keep under the cursor.
        /// </summary>
        private void SetXAxisDragZoomReferences(double pointOfClick)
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
        [NonSerialized]
        bool isLeftClickEnabled = false;

        /// <summary>
        /// Releases are applied to the flags first, so the branches below run only for buttons
        /// still held after this release. The remaining drag is then re-anchored at the release
        /// point. scopeY runs from +5 at the top of the data view to -5 at the bottom, and scopeX
        /// from 0 at the left to 10 at the right.
        /// </summary>
        void MyScope_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // Left-button tracking is active only while mouse zoom is off. Otherwise the left
                // button stays with the scope's rubber-band zoom and the flag is forced off.
                if (isLeftClickEnabled)
                {
                    if (e.Button == MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = false;
                }
                else mouseLeftPressed = false;
                if (e.Button == MouseButtons.Right)
                    mouseRightPressed = false;
                else if (e.Button == MouseButtons.Middle)
                    mouseMiddlePressed = false;

                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                double pixelY = pressedLocation.Y - MyScope.DataView.Top;
                double scopeY = (0.5 - pixelY / MyScope.DataView.Height) * 10;

                double pixelX = pressedLocation.X - MyScope.DataView.Left;
                double scopeX = (pixelX) / MyScope.DataView.Width * 10;

                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpectral(scopeY);
                    SetXAxisDragZoomReferences(scopeX);
                }
                else if (mouseLeftPressed)
                {
                    // These are integer divisions of pixel sizes, so a data view 805 pixels wide
                    // gives 80 pixels per step.
                    xPositionDelta = MyScope.DataView.Width / 10;
                    yPositionDelta = MyScope.DataView.Height / 10;

                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpectralPosition();
                    baseXPosition = MyPositionEditable;
                }
                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(scopeX);
                    Channels.Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (ch != null && ch.MySpectralScope != null)
                        ch.MySpectralScope.SetPressedTimeDivision(scopeY);
                }
                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Times the gap between right-button presses to detect a right double click.
        /// </summary>
        [NonSerialized]
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Button flags are set first, and then the same anchoring as MouseUp is done at the press
        /// point. Both buttons anchor vertical division scaling for all spectral channels plus the
        /// X zoom reference. Left alone anchors panning. Right alone anchors X zoom and the
        /// selected channel's vertical division.
        /// </summary>
        void MyScope_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                isMouseInside = true;
                if (isLeftClickEnabled)
                {
                    if (e.Button == MouseButtons.Left && isLeftClickEnabled)
                        mouseLeftPressed = true;
                }
                else mouseLeftPressed = false;

                if (e.Button == MouseButtons.Right)
                {
                    mouseRightPressed = true;
                    // A second right press within the system double-click time undoes the last
                    // spectral zoom and leaves the stopwatch reset, so a third press starts fresh
                    // timing. With a double-click time of 500 ms, presses 300 ms apart undo. An
                    // elapsed time of 0 means the stopwatch never ran, so it does not count. Every
                    // right press also selects zoom mode none.
                    sw.Stop();
                    int doubleClickTime = SystemInformation.DoubleClickTime;
                    int elapsedMilliseconds = sw.Elapsed.TotalMilliseconds > int.MaxValue ? int.MaxValue : (int)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();
                    if (elapsedMilliseconds <= doubleClickTime && elapsedMilliseconds > 0)
                        AppResources.MyMainViewModel.ZoomingHistory.UndoLastSpectralZoomAsync();
                    else sw.Start();
                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
                }
                else if (e.Button == MouseButtons.Middle)
                    mouseMiddlePressed = true;


                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                double pixelY = pressedLocation.Y - MyScope.DataView.Top;
                double scopeY = (0.5 - pixelY / MyScope.DataView.Height) * 10;

                double pixelX = pressedLocation.X - MyScope.DataView.Left;
                double scopeX = (pixelX ) / MyScope.DataView.Width * 10;

                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpectral(scopeY);
                    SetXAxisDragZoomReferences(scopeX);
                }
                else if (mouseLeftPressed)
                {
                    // Here one pan step is a hundredth of the whole control size, again in integer
                    // pixels.
                    xPositionDelta = MyScope.Width / 100;
                    yPositionDelta = MyScope.Height / 100;

                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpectralPosition();
                    baseXPosition = MyPositionEditable;
                }
                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(scopeX);

                    Channels.Channel ch = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (ch != null && ch.MySpectralScope != null)
                        ch.MySpectralScope.SetPressedTimeDivision(scopeY);
                }
                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Clears the flags only when the cursor is outside the control, so a drag in progress
        /// inside it is kept.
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

        [NonSerialized]
        private System.Drawing.Point pressedLocation;
        [NonSerialized]
        double baseXPosition = 0;
        [NonSerialized]
        double xPositionDelta = 0, yPositionDelta = 0;
        /// <summary>
        /// Left plus right scales vertical divisions, left alone pans, and right alone zooms X. A
        /// middle press alone does nothing in this handler.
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
                        else MouseMoveLeftPressed(e.X, e.Y);
                    }
                    else if (mouseRightPressed)
                        MouseMoveRightPressed(e.X, e.Y);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// The deltaX argument arrives as a cursor coordinate and becomes an offset from the
        /// reference point. Once that offset reaches the threshold, one position step is taken in
        /// its direction and the reference moves by the offset, so the next step needs fresh
        /// movement.
        /// </summary>
        public void MouseMoveMiddlePressed(int deltaX, int deltaY)
        {
            deltaX -= pressedLocation.X;
            deltaY = 0;
            Channels.Channel selectedChannel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;

            if (Math.Abs(deltaX) >= moveMinDeltaXPosition)
            {
                int times = (int)Math.Floor(deltaX / moveMinDeltaXPosition);

                pressedLocation.X += deltaX;

                if (_IncreasePositionCommand.CanExecute(null))
                {
                    if (times > 0) IncreasePositionCommand.Execute(null);
                    else DecreasePositionCommand.Execute(null);
                }
            }

            if (Math.Abs(deltaY) >= moveMinDeltaYPosition && selectedChannel != null && selectedChannel.MySpectralScope != null)
            {
                int times = (int)Math.Floor(deltaY / moveMinDeltaYPosition);

                pressedLocation.Y += deltaY;

                if (selectedChannel.MySpectralScope.IncreasePositionCommand.CanExecute(null))
                {
                    if (times < 0) selectedChannel.MySpectralScope.IncreasePositionCommand.Execute(times);
                    else selectedChannel.MySpectralScope.DecreasePositionCommand.Execute(-times);
                }
            }
        }

        [NonSerialized]
        double baseXPositionForDivRef = 0;
        /// <summary>
        /// Each pixel of horizontal offset multiplies the division by 1.005, since xDelta is 1. For
        /// example, base 50 after 100 pixels to the right gives about 82.3, clamped to the preset
        /// range. Position is then set so the clicked frequency stays put: 300 - 82.3 × 4 ≈ -29.3.
        /// </summary>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
        {
            deltaX -= pressedLocation.X;
            deltaY -= pressedLocation.Y;

            if (Math.Abs(deltaX) >= xDelta)
            {
                double tempDivDouble = (baseXDivision) * Math.Pow(1.005, deltaX / xDelta);
                if (tempDivDouble < minPossibleDivision) tempDivDouble = minPossibleDivision;
                else if (tempDivDouble > maxPossibleDivision) tempDivDouble = maxPossibleDivision;

                // Item 0 only lends its prefix and postfix to the new free-standing division.
                DoublePrePostFormat selectedItem = MyDivisions.MyItems[0] as DoublePrePostFormat;

                if (MyDivision.MyValue != tempDivDouble)
                {
                    MyDivision = new DoublePrePostFormat { MyPostFix = selectedItem.MyPostFix, MyPreFix = selectedItem.MyPreFix, MyValue = tempDivDouble };
                }

                MyPosition.MyValue = baseXPositionForDivRef - tempDivDouble * pointOfClick;
            }

            Channels.Channel selectedChannel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            if (Math.Abs(deltaY) >= yDelta && selectedChannel != null && selectedChannel.MySpectralScope != null)
            {
                // The vertical offset goes to the selected channel's own spectral scope, which
                // rescales its divisions.
                selectedChannel.MySpectralScope.ChangeDivision(deltaY, yDelta);
            }
        }

        /// <summary>
        /// Vertical offset in pan steps shifts every spectral channel. Horizontally, the position
        /// moves opposite to the drag so the trace follows the cursor. For example, 80-pixel steps
        /// with positionChange 5 and a drag of 160 pixels to the right give base minus 10.
        /// </summary>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
        {
            deltaY -= pressedLocation.Y;
            deltaX -= pressedLocation.X;
            AppResources.MyMainViewModel.MyChannelManager.IncreasePositionSpectralAllChannels(deltaY / yPositionDelta);

            MyPosition.MyValue = baseXPosition - (deltaX / xPositionDelta) * positionChange;
        }

        /// <summary>
        /// Only the vertical offset is used here; it goes to the channel manager, which rescales
        /// the divisions of all spectral channels together.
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
        /// Builds the cursor readout. The input is the hovered Input, or the first input of a
        /// hovered Operation. In Decibels mode the unit is "dB"; otherwise it is the hovered
        /// Input's units, or empty. The X part is shown only when an input was found, as XValue
        /// divided by that input's HzToBinConverter. Before any division exists, only the raw Y
        /// value is shown.
        /// </summary>
        void MyScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
        {
            try
            {
                if (MyDivision != null)
                {
                    Inputs.Input input = null;
                    if (mouseOverSelectionChannel is Inputs.Input)
                        input = mouseOverSelectionChannel as Inputs.Input;
                    else if (mouseOverSelectionChannel is Operations.Operation)
                        input = (mouseOverSelectionChannel as Operations.Operation).AllInputs[0];

                    string unit = string.Empty;

                    if (MyUnit == FFTUnitType.Decibels)
                        unit = "dB";
                    else if (mouseOverSelectionChannel != null && mouseOverSelectionChannel is Inputs.Input)
                        unit = (mouseOverSelectionChannel as Inputs.Input).MyUnits;
                    myScopeLabelY.MyPostFix = unit;
                    myScopeLabelY.MyValue = Args.YValue;

                    if (input == null)
                        Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
                    else
                    {
                        myScopeLabelX.MyValue = Args.XValue / (double)input.MyHABIV.HzToBinConverter;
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
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Toggles the shared pause state.
        /// </summary>
        void MyScope_MouseDoubleClick(object sender, EventArgs e)
        {
            AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
        }

        /// <summary>
        /// Keeps the header host as wide as the scope.
        /// </summary>
        void MyScope_SizeChanged(object sender, EventArgs e)
        {
            slider.Width = MyScope.Width;
        }

        /// <summary>
        /// Fits the frequency axis to a value range with a 2% margin. For example, min 0 and max
        /// 1000 give a margin of 20, division (1000 + 20) / 10 = 102 and position -10. An empty
        /// range, where max equals min, selects the largest preset and puts the position one unit
        /// below min.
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
                double delta = max - min;
                double cushioned = delta * 0.02;

                double newDiv = (delta + cushioned) / 10;
                DoublePrePostFormat selectedDivision = MyDivisions.MyItems[0] as DoublePrePostFormat;

                if (newDiv > maxPossibleDivision) newDiv = maxPossibleDivision;
                else if (newDiv < minPossibleDivision) newDiv = minPossibleDivision;
                MyDivision = new DoublePrePostFormat { MyPreFix = selectedDivision.MyPreFix, MyPostFix = selectedDivision.MyPostFix, MyValue = newDiv };
                inLockMode = false;
                MyPosition.MyValue = (min - cushioned / 2);
            }

            inLockMode = false;
        }

        /// <summary>
        /// Slider limits recomputed by ValidateAxisRunInBack. MyPositionEditable clamps typed
        /// values into this range.
        /// </summary>
        [NonSerialized]
        private double _MaximumPosition, _MinimumPosition;
        public double MaximumPosition
        {
            get { return _MaximumPosition; }
            set
            {
                _MaximumPosition = value;
                OnPropertyChanged("MaximumPosition");
            }
        }
        public double MinimumPosition
        {
            get
            {
                return _MinimumPosition;
            }
            set
            {
                _MinimumPosition = value;
                OnPropertyChanged("MinimumPosition");
            }
        }

        /// <summary>
        /// Both stay at 1 until the first axis validation sets them from the division.
        /// </summary>
        [NonSerialized]
        private double _SmallChange = 1, _LargeChange = 1;
        public double SmallChange
        {
            get { return _SmallChange; }
            set
            {
                _SmallChange = value;
                OnPropertyChanged("SmallChange");
            }
        }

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
        /// Recomputed with SmallChange, so a smaller step gives a larger angle per unit of value.
        /// </summary>
        [NonSerialized]
        private double _AnglePerValue;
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
        /// The single position object for the object's lifetime; its ValueUpdated event drives axis
        /// validation.
        /// </summary>
        private void InititalizePosition()
        {
            MyPosition = new DoublePrePostFormat { MyPostFix = "Hz", MyPreFix = "Pos: ", MyValue = 0 };
            MyPosition.ValueUpdated += new EventHandler<EventArgs>(MyXPosition_ValueUpdated);
        }

        /// <summary>
        /// Swaps the scope's first child for a header hosted in a WinformHost 32 pixels high and
        /// docked at the top. Controls.Add appends, so the docking and size that follow apply to
        /// whatever sits at index 0 after the removal and the add. The host is kept in slider so
        /// SizeChanged can match its width.
        /// </summary>
        private void InititalizeTopSliders()
        {
            SpectralHeaderForCursors myHeaderForCursors = new SpectralHeaderForCursors();
            myHeaderForCursors.DataContext = AppResources.MyMainViewModel;
            MyScope.Controls.RemoveAt(0);
            myHeaderForCursors.Height = 32;
            slider = new WinformHost(myHeaderForCursors);
            slider.Height = 32;
            slider.Dock = System.Windows.Forms.DockStyle.Top;
            MyScope.Controls.Add(slider);
            MyScope.Controls[0].Dock = System.Windows.Forms.DockStyle.Top;
            MyScope.Controls[0].Size = new System.Drawing.Size(3000, 32);
        }

        /// <summary>
        /// The X label ends in "Hz, " because the readout places the Y label directly after it.
        /// </summary>
        private void InititalizeScopeCursorMarkings()
        {
            myScopeLabelX = new DoublePrePostFormat { MyPostFix = "Hz, ", MyPreFix = "f: ", MyValue = 0 };
            myScopeLabelY = new DoublePrePostFormat { MyPostFix = string.Empty, MyPreFix = "Value: ", MyValue = 0 };
        }

        /// <summary>
        /// Serialized, and restored through the property so visibility is reapplied on load.
        /// </summary>
        private bool _ShouldAllBeDisplayed;
        public bool ShouldAllBeDisplayed
        {
            get
            {
                return _ShouldAllBeDisplayed;
            }
            set
            {
                if (_ShouldAllBeDisplayed != value)
                {
                    _ShouldAllBeDisplayed = value;

                    // Runs directly on the UI dispatcher, or else is queued with BeginInvoke. The
                    // change notification is raised at once either way, so visibility may follow
                    // the notification.
                    if (Dispatcher.CurrentDispatcher == AppResources.MyDispatcher)
                        SetScopeVisibilty();
                    else AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(SetScopeVisibilty));

                    OnPropertyChanged("ShouldAllBeDisplayed");
                }
            }
        }


        private delegate void EmptyDelegate();
        /// <summary>
        /// When showing, the bound flag goes first and then the control; when hiding, the control
        /// goes first and then the flag.
        /// </summary>
        private void SetScopeVisibilty()
        {
            if (_ShouldAllBeDisplayed)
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

        /// <summary>
        /// Only zooms that move at least one edge inward are handled. The scope's own zoom is
        /// undone at once, and the requested region is then applied on a background task by
        /// changing division and position, so the axis stays defined by these settings. Events with
        /// no inward edge are left as the scope applied them.
        /// </summary>
        private void ZoomToLocationAsync(Ixvotix.PlotLab.ZoomChangedEventArgs Args)
        {
            RealRanges ranges;

            ranges = new RealRanges();
            ranges.XMax = Args.ZoomValues.XMax;
            ranges.XMin = Args.ZoomValues.XMin;
            ranges.XOldMax = Args.ZoomValues.XOldMax;
            ranges.XOldMin = Args.ZoomValues.XOldMin;
            ranges.YMax = Args.ZoomValues.YMax;
            ranges.YMin = Args.ZoomValues.YMin;
            ranges.YOldMax = Args.ZoomValues.YOldMax;
            ranges.YOldMin = Args.ZoomValues.YOldMin;

            if (ranges.XMax < ranges.XOldMax
                || ranges.XMin > ranges.XOldMin
                || ranges.YMax < ranges.YOldMax
                || ranges.YMin > ranges.YOldMin)
            {
                MyScope.UndoZoom();
                Task.Run(() =>
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter) { BasicFlagsAndLocks.MyQueuedChangesCounter++; }
                    try
                    {
                        ZoomToLocationRunOnAsync(ranges);
                    }
                    catch (TaskCanceledException) { } // do nothing }
                    catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e); }
                    finally { lock (BasicFlagsAndLocks.LockWorkerCounter) { BasicFlagsAndLocks.MyQueuedChangesCounter--; } }
                });
            }
        }

        /// <summary>
        /// Takes LockChanges and then LockSpectralDisplay, in that order. Any other code that holds
        /// both must nest them the same way.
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
        /// Starts a new history entry in the current zoom mode. The X extent is read in divisions:
        /// with division 50, position 100, XMin 2 and XMax 4, the new division is 50 × 0.1 × 2 = 10
        /// and the position becomes 100 + 50 × 2 = 200, showing 200 to 300. The old division and
        /// position are saved before either changes so UndoZoomX can restore them.
        /// </summary>
        private void ZoomToLocationRunInBack(RealRanges ranges)
        {
            ZoomInternalOperation op = AppResources.MyMainViewModel.ZoomingHistory.GetNewSpectralOperation();
            op.ZoomMode = AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode;

            // Y-only zooms go straight to the channel manager and leave the frequency axis
            // unchanged.
            if (op.ZoomMode == ZoomModeTypes.BothXY || op.ZoomMode == ZoomModeTypes.XOnly)
            {
                double previousDivisionValue = MyDivision.MyValue;
                DoublePrePostFormat selectedItem = MyDivisions.MyItems[0] as DoublePrePostFormat;
                double newDivision1 = previousDivisionValue * 0.1 * (ranges.XMax - ranges.XMin);
                newDivision1 = newDivision1 > maxPossibleDivision ? maxPossibleDivision : newDivision1 < minPossibleDivision ? minPossibleDivision : newDivision1;
                MyDivision = new DoublePrePostFormat { MyPostFix = selectedItem.MyPostFix, MyPreFix = selectedItem.MyPreFix, MyValue = newDivision1 };

                op.Division1 = previousDivisionValue;
                op.Position1 = MyPosition.MyValue;

                if (op.ZoomMode == ZoomModeTypes.BothXY)
                    AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpectrum(ranges.YMin, ranges.YMax, op);

                MyPosition.MyValue = (previousDivisionValue * ranges.XMin) + MyPosition.MyValue;
            }
            else AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpectrum(ranges.YMin, ranges.YMax, op);
        }

        /// <summary>
        /// All five commands are built here once and are never rebuilt, so their CanExecute
        /// predicates read live state each time they are queried.
        /// </summary>
        private void InititalizeCommands()
        {
            IncreaseDivisionsCommand = new DelegateCommandManual<object>(
                new Action<object>(IncreaseDivisionsCommand_Execute),
                new Predicate<object>(IncreaseDivisionsCommand_CanExecute)
                );
            DecreaseDivisionsCommand = new DelegateCommandManual<object>(
                new Action<object>(DecreaseDivisionsCommand_Execute),
                new Predicate<object>(DecreaseDivisionsCommand_CanExecute)
                );
            IncreasePositionCommand = new DelegateCommandManual<object>(
                new Action<object>(IncreasePositionCommand_Execute),
                new Predicate<object>(IncreasePositionCommand_CanExecute)
                );
            DecreasePositionCommand = new DelegateCommandManual<object>(
                new Action<object>(DecreasePositionCommand_Execute),
                new Predicate<object>(DecreasePositionCommand_CanExecute)
                );
            ZeroPositionCommand = new DelegateCommandManual<object>(
                new Action<object>(ZeroPositionCommand_Execute),
                new Predicate<object>(ZeroPositionCommand_CanExecute)
                );
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreaseDivisionsCommand, _DecreaseDivisionsCommand;
        public DelegateCommandManual<object> IncreaseDivisionsCommand
        {
            get { return _IncreaseDivisionsCommand; }
            set
            {
                _IncreaseDivisionsCommand = value;
            }
        }

        public DelegateCommandManual<object> DecreaseDivisionsCommand
        {
            get { return _DecreaseDivisionsCommand; }
            set
            {
                _DecreaseDivisionsCommand = value;
            }
        }

        /// <summary>
        /// Increase is allowed until the last preset is highlighted, and decrease until the first.
        /// </summary>
        private bool IncreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivisions.MySelectedItem != null)
            {
                if (myXSelectedDivisionIndex < MyDivisions.MyItems.Count - 1)
                    return true;
            }
            return false;
        }

        private bool DecreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivisions.MySelectedItem != null)
            {
                if (myXSelectedDivisionIndex > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Selecting the neighbouring preset fires the selection handler, which sets MyDivision.
        /// After a free-standing division, the step is taken from the highlighted nearest preset.
        /// </summary>
        private void IncreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                MyDivisions.MyItems[myXSelectedDivisionIndex + 1].IsSelected = true;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        private void DecreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                MyDivisions.MyItems[myXSelectedDivisionIndex - 1].IsSelected = true;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, e);
            }
        }

        [NonSerialized]
        private double _MyDivisionEditable;
        /// <summary>
        /// Typed division entry. Infinity and NaN are dropped without notification. The value is
        /// clamped to the first and last presets; for example, presets up to 5000 and an entry of
        /// 7000 give 5000. A free-standing division is then built with the highlighted preset's
        /// labels. With an empty list, the clamp throws, the exception is logged and the value
        /// passes unclamped. With no highlighted preset, only the field changes.
        /// </summary>
        public double MyDivisionEditable
        {
            get { return _MyDivisionEditable; }
            set
            {
                if (_MyDivisionEditable != value)
                {
                    if (double.IsInfinity(value) || double.IsNaN(value)) return;
                    _MyDivisionEditable = value;

                    if (MyDivision != null)
                    {
                        if (MyDivision.MyValue != _MyDivisionEditable)
                        {
                            if (!double.IsNaN(_MyDivisionEditable) && !double.IsInfinity(_MyDivisionEditable))
                            {
                                DoublePrePostFormat selectedItem = MyDivisions.MySelectedItem as DoublePrePostFormat;
                                try
                                {
                                    if ((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable)
                                        _MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                                    else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable)
                                        _MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                                }
                                catch (Exception error)
                                {
                                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, error);
                                }
                                if (selectedItem != null)
                                {
                                    MyDivision = new DoublePrePostFormat { MyPostFix = selectedItem.MyPostFix, MyPreFix = selectedItem.MyPreFix, MyValue = _MyDivisionEditable };
                                }
                            }
                        }
                    }
                    OnPropertyChanged("MyDivisionEditable");
                }
            }
        }

        [NonSerialized]
        private double _MyPositionEditable;
        /// <summary>
        /// Typed position entry. Infinity and NaN are dropped. The value is clamped to
        /// MinimumPosition and MaximumPosition; for example, limits of -250 and 4750 turn 6000 into
        /// 4750. The result is then written to MyPosition.
        /// </summary>
        public double MyPositionEditable
        {
            get { return _MyPositionEditable; }
            set
            {
                if (_MyPositionEditable != value)
                {
                    if (double.IsInfinity(value) || double.IsNaN(value)) return;
                    _MyPositionEditable = value;
                    if (MyPosition.MyValue != _MyPositionEditable)
                    {
                        if (!double.IsNaN(_MyPositionEditable) && !double.IsInfinity(_MyPositionEditable))
                        {
                            if (_MinimumPosition > _MyPositionEditable)
                                _MyPositionEditable = _MinimumPosition;
                            else if (_MaximumPosition < _MyPositionEditable)
                                _MyPositionEditable = MaximumPosition;

                            MyPosition.MyValue = _MyPositionEditable;
                        }
                    }
                    OnPropertyChanged("MyPositionEditable");
                }
            }
        }

        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns a message only when the named editable value is NaN. Both setters drop NaN
        /// before storing, so this mirrors their guard.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorMessage = null;

                if (columnName == "MyDivisionEditable")
                {
                    if (double.IsNaN(MyDivisionEditable))
                        errorMessage = "Divisions are not correct";
                }
                else if (columnName == "MyPositionEditable")
                { if (double.IsNaN(MyPositionEditable)) errorMessage = "Position Invalid"; }

                return errorMessage;
            }
        }

        /// <summary>
        /// Restores X, Y or both depending on how the entry was recorded. Other modes leave both
        /// axes as they are.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation historyItem)
        {
            switch (historyItem.ZoomMode)
            {
                case ZoomModeTypes.BothXY:
                    UndoZoomX(historyItem);
                    UndoZoomY(historyItem);
                    break;
                case ZoomModeTypes.XOnly:
                    UndoZoomX(historyItem);
                    break;
                case ZoomModeTypes.YOnly:
                    UndoZoomY(historyItem);
                    break;
            }
        }

        /// <summary>
        /// The division is restored first because its setter revalidates the axis using the current
        /// position; the saved position is then written over it.
        /// </summary>
        private void UndoZoomX(ZoomInternalOperation historyItem)
        {
            DoublePrePostFormat selectedItem = MyDivisions.MySelectedItem as DoublePrePostFormat;
            MyDivision = new DoublePrePostFormat { MyPreFix = selectedItem.MyPreFix, MyPostFix = selectedItem.MyPostFix, MyValue = historyItem.Division1 };
            MyPosition.MyValue = historyItem.Position1;
        }

        private void UndoZoomY(ZoomInternalOperation historyItem)
        {
            AppResources.MyMainViewModel.MyChannelManager.UndoZoomSpectrum(historyItem);
        }

        /// <summary>
        /// Both handlers are called once right after subscribing, so the current zoomability and
        /// mode apply without waiting for the next change.
        /// </summary>
        public void SubscribeToZoomabilityChange()
        {
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += new EventHandler<EventArgs>(ZoomingHistory_IsZoomableChanged);
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += new EventHandler<EventArgs>(ZoomingHistory_ZoomModeChanged);
            ZoomingHistory_IsZoomableChanged(this, null);
            ZoomingHistory_ZoomModeChanged(this, null);
        }

        /// <summary>
        /// None returns without touching the scope, so its previous zoom mode remains.
        /// </summary>
        private void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
        {
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
            {
                case ZoomModeTypes.BothXY:
                    MyScope.Zooming.Mode = DisplayZoomMode.BothXY;
                    break;
                case ZoomModeTypes.XOnly:
                    MyScope.Zooming.Mode = DisplayZoomMode.XOnly;
                    break;
                case ZoomModeTypes.YOnly:
                    MyScope.Zooming.Mode = DisplayZoomMode.YOnly;
                    break;
                case ZoomModeTypes.None:
                    return;
            }
        }

        /// <summary>
        /// Mouse zoom and left-button panning are exclusive: left-button presses are tracked for
        /// panning only while mouse zoom is off.
        /// </summary>
        private void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
        {
            MyScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
        }

        private delegate void TwoDoublesDelegate(double max, double min);
    }
}
