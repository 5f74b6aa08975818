/*
 * Drives one shared time-axis plot. It builds a plotting Scope control with a trigger slider
 * docked on top, a hidden trigger-position marker and two measurement cursors, then keeps the
 * x-axis span, the seconds-per-division value and the horizontal position in step with the
 * player's run or pause state. Division and position edits arrive through setters, editable
 * fields, mouse drags, arrow keys and commands, and end in UpdateDivision or UpdatePosition,
 * either directly or on a pool task from ChangeAsync that holds LockChanges then
 * LockSpatialDisplay. A low-priority thread polls every 500 ms and pushes recomputed cursor times
 * to the connected channels. UpdateDataRate must fill the division list before list-based division
 * edits, since several of them index into it.
 */
using GeneralItems.FlagsAndLocks;
using GeneralItems.Methods;
using norleZo.ApplicationWide;
using norleZo.Channels;
using norleZo.Helpers;
using norleZo.ScopeSettings;
using GeneralItems.Classes;
using Ixvotix.PlotLab;
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using SharedOnlineAndViewer.Interfaces;
using System.Windows.Controls;
using System.Diagnostics;
using Zooming.Interfaces;
using Zooming.Helpers;
using Zooming.Enums;
using SharedOnlineAndViewer.Views;
using SharedOnlineAndViewer.Helpers;
using System.Windows;
using norleZo.Inputs;

namespace norleZo.ScopeSettings
{
    /// <summary>
    /// Marked serializable, but most runtime state carries NonSerialized; DeSerialize copies only
    /// the display flag and the division value from a stored instance.
    /// </summary>
    [Serializable]

    public class SharedSpatialScope : BindableBase, IScopeContainer, IZoomContainer
    {
        #region Definitions

        /// <summary>
        /// Full visible time span, ten divisions wide, written only by RefreshTimeSpan; at 0.5
        /// s/div it is 5 and the half span is 2.5.
        /// </summary>
        [NonSerialized]
        public double TimeSpan_Double = 0;
        [NonSerialized]
        public double HalfTimeSpan_Double = 0;

        /// <summary>
        /// Decimal copies of the same span, cast from the double value, so they carry its rounding.
        /// </summary>
        [NonSerialized]
        public decimal TimeSpan_Decimal = default(decimal);
        [NonSerialized]
        public decimal HalfTimeSpan_Decimal = default(decimal);

        /// <summary>
        /// When true the MyDivision setter applies the division at once on the caller's thread;
        /// when false it queues the work through ChangeAsync. It starts true, UpdateDataRate and
        /// SelectDivisionsOnAutoSet raise it around their own division changes, and each of them
        /// lowers it on return.
        /// </summary>
        [NonSerialized]
        public bool isInLockMode = true;
        /// <summary>
        /// Division staged by DeSerialize (0.1 when the source has none); UpdateDataRate aims its
        /// selection at it only while MyDivision is still null.
        /// </summary>
        [NonSerialized]
        private double divisionValue = 0;
        /// <summary>
        /// Cleared while UpdateDivisionRelatives marks a list item so that
        /// MyDivisions_SelectionUpdated does not assign MyDivision again from inside the MyDivision
        /// setter and replace a free value with the list item.
        /// </summary>
        [NonSerialized]
        private bool shouldDivisionItemRaiseEvent = true;
        /// <summary>
        /// Clamp range for free-form divisions from drags, auto-set and zoom; UpdateDataRate
        /// overwrites both with the first and last list values.
        /// </summary>
        [NonSerialized]
        private double minPossibleDivision = 0.1;
        [NonSerialized]
        private double maxPossibleDivision = 100;
        /// <summary>
        /// One tenth of the current division, set by the MyDivision setter; a left-drag of one
        /// xPositionDelta step moves the position by this much.
        /// </summary>
        [NonSerialized]
        private double positionChange = 0;
        [NonSerialized]
        private double triggerPointBuffered = 0;

        [NonSerialized]
        private AppResources myAppResources;

        //cursors

        [NonSerialized]
        public SliderTriggerPoint triggerSliderControl;
        [NonSerialized]
        private WinformHost slider;

        [NonSerialized]
        private bool _IsAreaVisible;

        #endregion

        #region Public Properties

        #region isAreaVisible
        /// <summary>
        /// Bindable mirror of the control's visibility, set in this class only by
        /// SetScopeVisibilty.
        /// </summary>
        public bool IsAreaVisible
        {
            get => _IsAreaVisible; set
            {
                _IsAreaVisible = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region UpdateRequirementForCYrsors
        /// <summary>
        /// Shared flag object passed to the DualCursorViewModel; ValidateXAxisMaxRunOnUI raises it
        /// after each axis change and UpdateCursors lowers it when it consumes the change.
        /// </summary>
        public SingleBoolElement UpdateRequirementForCursors
        {
            get => _UpdateRequirementForCursors;
            set => _UpdateRequirementForCursors = value;
        }

        /// <summary>
        /// Created by the field initializer, so it exists before the constructor body reaches
        /// InitializeCursors, which hands it to the cursor view model.
        /// </summary>
        [NonSerialized]
        SingleBoolElement _UpdateRequirementForCursors = new SingleBoolElement();
        #endregion

        #region Cursors
        private DualCursorViewModel _Cursors;

        public DualCursorViewModel Cursors
        {
            get { return _Cursors; }
            set
            {
                _Cursors = value;
                OnPropertyChanged();
            }
        }

        #endregion
        #endregion

        #region Initialization

        /// <summary>
        /// Order matters: InitializeScope creates MyScope and adds the cursor that
        /// InitializeCursors takes, and InitializeTriggerSlider removes the label control
        /// InitializeScope set up. The additional axis is switched to fixed max mode here, after
        /// InitializeScope set it to auto. The polling thread starts last. Any exception is logged
        /// only, leaving a partly built object.
        /// </summary>
        public SharedSpatialScope(AppResources myAppResources)
        {
            try
            {
                this.myAppResources = myAppResources;
                InitializeScope();
                myXAxis = MyScope.XAxis.AdditionalAxes[0].Axis;
                myXAxis.Max.Mode = MaxAxisMode.Fixed;
                InitializeCursors();
                InitializeTriggerSlider();
                InitializePosition();
                InitializeDivisions();
                InitializeCustomScopeLabels();
                AppResources.MyMainViewModel.MyColorThemeVM.AdjustScopeColors(_MyScope, true);
                InitializeCommands();
                InitializeCusrorDispatcherTimer();
                InitializeCusrorValueDispatcherTimer();
                // Written on success too, so the error log records each construction.
                ErrorFileStream.Write("Spatial Scope Created Easily");
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// A null source falls back to showing the control and a 0.1 division. The division is only
        /// staged in divisionValue; it takes effect the next time UpdateDataRate rebuilds the list,
        /// and only if MyDivision is still null by then.
        /// </summary>
        public void DeSerialize(SharedSpatialScope source)
        {
            try
            {
                if (source != null)
                    ShouldAllBeDisplayed = source.ShouldAllBeDisplayed;
                else
                    ShouldAllBeDisplayed = true;

                if (source != null && source.MyDivision != null)
                    divisionValue = source.MyDivision.MyValue;
                else
                    divisionValue = 0.1;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The window holds ten divisions and the axis runs from minus to plus half of the span:
        /// 0.2 s/div gives span 2 and half span 1.
        /// </summary>
        void RefreshTimeSpan(double currentDivision)
        {
            TimeSpan_Double = 10 * currentDivision;
            TimeSpan_Decimal = (decimal)TimeSpan_Double;
            HalfTimeSpan_Decimal = TimeSpan_Decimal / 2;
            HalfTimeSpan_Double = TimeSpan_Double / 2;
        }
        #endregion

        #region Division

        #region MyDivision
        private DoublePrePostFormat _MyDivision;

        /// <summary>
        /// The value must be non-null, since MyValue is read without a check. Mirroring into
        /// MyDivisionEditable only stores and notifies, because MyDivision already matches. Then
        /// the drag step is set, the matching or nearest list item is marked, and the division is
        /// applied now in lock mode or on a pool task otherwise.
        /// </summary>
        public DoublePrePostFormat MyDivision
        {
            get { return _MyDivision; }
            set
            {
                _MyDivision = value;
                MyDivisionEditable = _MyDivision.MyValue;
                // 0.5 s/div gives a drag step of 0.05 s.
                positionChange = MyDivision.MyValue / 10;
                UpdateDivisionRelatives();
                if (isInLockMode)
                    UpdateDivision();
                else
                    ChangeAsync(SharedSpatialScopeAsyncCommands.ChaneDivisions);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Keeps the list selection near MyDivision. The scan stops when it reaches the same object
        /// (no reselection needed) or an item with an equal value, and otherwise tracks the nearest
        /// item. Example: items 0.1, 0.2, 0.5 and a free value 0.3 give distances 0.2, 0.1, 0.2;
        /// the strict less-than keeps index 1.
        /// </summary>
        private void UpdateDivisionRelatives()
        {
            if (MyDivision != null)
            {
                double selectedValue = MyDivision.MyValue;

                bool isSet = false;
                double diff = double.PositiveInfinity;
                int selectIndex = -1;
                double d = 0;
                for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                {
                    if (MyDivisions.MyItems[i] == MyDivision)
                    {
                        isSet = true;
                        break;
                    }
                    double val = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;

                    if (val == selectedValue)
                    {
                        selectIndex = i;
                        break;
                    }
                    d = Math.Abs(val - selectedValue);
                    if (d < diff)
                    {
                        diff = d;
                        selectIndex = i;
                    }
                }
                // An empty list selects nothing. selectIndex is still -1 only when no distance was
                // finite and below infinity, so the first item is used then.
                if (!isSet && MyDivisions.MyItems.Count > 0)
                {
                    if (selectIndex < 0)
                        selectIndex = 0;
                    shouldDivisionItemRaiseEvent = false;
                    MyDivisions.MyItems[selectIndex].IsSelected = true;
                    shouldDivisionItemRaiseEvent = true;
                }
            }
        }
        #endregion

        #region MyDivisionBuffered

        [NonSerialized]
        private double _MyDivisionBuffered;

        /// <summary>
        /// Division last applied by UpdateDivision; only a real change flags a new spatial view.
        /// The hover label treats a value above zero as the sign that a division has been applied.
        /// </summary>
        public double MyDivisionBuffered
        {
            get { return _MyDivisionBuffered; }
            private set
            {
                if (_MyDivisionBuffered != value)
                {
                    _MyDivisionBuffered = value;
                    AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                }
            }
        }

        #endregion

        #region MyDivisions

        [NonSerialized]
        private TwoStateSingleSelectableCollection _MyDivisions;

        public TwoStateSingleSelectableCollection MyDivisions
        {
            get { return _MyDivisions; }
            set
            {
                _MyDivisions = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created empty on the UI dispatcher; items are added only by UpdateDataRate.
        /// </summary>
        void InitializeDivisions()
        {
            MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDivisions.SelectionUpdated += MyDivisions_SelectionUpdated;
        }

        /// <summary>
        /// Selections the user makes in the list become MyDivision; selections made by
        /// UpdateDivisionRelatives are suppressed by the flag.
        /// </summary>
        private void MyDivisions_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyDivisions.MySelectedItem != null)
            {
                if (shouldDivisionItemRaiseEvent) //Added to prevent programmatic raise if called from self event
                {
                    MyDivision = MyDivisions.MySelectedItem as DoublePrePostFormat;
                }
            }
        }

        /// <summary>
        /// Returns the power of ten taken from the exponent of twice the minimum data period, and
        /// reports through one2FiveIndex which 1-2-5 step that doubled period already exceeds. The
        /// "E1" format yields the mantissa, then the sign and exponent digits. Example: period
        /// 0.0015 s gives 0.003, "3.0E-003", exponent -3, result 0.001. 0.002 is below 0.003 and
        /// 0.005 is not, so the index is 1.
        /// </summary>
        double GetSmallestDivision(decimal minimumDataPeriod, out int one2FiveIndex)
        {
            decimal minSeconds = minimumDataPeriod * 2;

            string str = minSeconds.ToString("E1", System.Globalization.CultureInfo.InvariantCulture);

            int indexOfE = str.IndexOf('E');
            string strNum = str.Substring(indexOfE + 2);
            double digits = double.Parse(strNum);
            if (str[indexOfE + 1] == '-')
                digits = digits *= -1;

            // The exponent digits are parsed without their sign and negated when the sign
            // character is '-'.
            decimal msOne = (decimal)Math.Pow(10, digits);
            decimal msTwo = (msOne * 2);
            decimal msFive = (msOne * 5);
            if (msFive < minSeconds)
                one2FiveIndex = 2;
            else if (msTwo < minSeconds)
                one2FiveIndex = 1;
            else
                one2FiveIndex = 0;

            return (double)msOne;
        }

        /// <summary>
        /// Pool-task entry from ChangeAsync. It takes LockChanges before LockSpatialDisplay, the
        /// same order as the other RunOnAsync methods here.
        /// </summary>
        void UpdateDivisionsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    UpdateDivision();
                }

            }
        }

        /// <summary>
        /// Applies the division: buffers it (0.1 when none), refreshes the span, and sets the
        /// slider range and steps. Example: 0.5 s/div gives MaxXValue 2.5, MinXValue -2.5,
        /// SmallChange 0.05, LargeChange 0.5 and AnglePerValue 300. The last paused/running branch
        /// decides whether the position is clamped to the window.
        /// </summary>
        void UpdateDivision()
        {
            if (MyDivision != null)
                MyDivisionBuffered = MyDivision.MyValue;
            else
                MyDivisionBuffered = 0.1;
            RefreshTimeSpan(MyDivisionBuffered);

            //Updating Methods

            MaxXValue = HalfTimeSpan_Double;
            MinXValue = -MaxXValue;
            SmallChange = (MyDivisionBuffered / 10);
            LargeChange = (MyDivisionBuffered);
            // One small step always maps to 15 angle units, whatever the division.
            AnglePerValue = 15 / SmallChange;
            // While paused the position is a playback time rather than an offset in the window, so
            // it is neither clamped nor given window bounds here. ConvertToPauseMode sets the
            // paused range instead.
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                ValidateXAxisMaxRunInBack();
            }
            else
            {
                // Clamping writes the buffered copy first, which while running also moves
                // TriggerPoint, and then MyPosition so the visible value agrees.
                if (MyPositionBuffered > MaxXValue)
                {
                    MyPositionBuffered = MaxXValue;
                    MyPosition.MyValue = MaxXValue;
                }
                else if (MyPositionBuffered < MinXValue)
                {
                    MyPositionBuffered = MinXValue;
                    MyPosition.MyValue = MinXValue;
                }
                // SetCursorPositionRunInBack waits for the UI thread, so the marker has moved
                // before the axis refit is posted.
                SetCursorPositionRunInBack();
                ValidateXAxisMaxRunInBack();
                MaximumPosition = MaxXValue;
                MinimumPosition = MinXValue;


            }
            // Both flags are raised on the paused and running paths alike.
            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
            AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
        }
        #endregion 
        #endregion
        #region Position

        #region MyPosition
        [NonSerialized]
        private DoublePrePostFormat _MyPosition;

        /// <summary>
        /// In this class only InitializePosition assigns a new position object; later changes go
        /// through its MyValue, and MyPosition_ValueUpdated turns them into IncPosition updates.
        /// </summary>
        public DoublePrePostFormat MyPosition
        {
            get { return _MyPosition; }
            set
            {
                if (_MyPosition != value)
                {

                    _MyPosition = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion

        #region MyPositionBuffered
        [NonSerialized]
        private double _MyPositionBuffered;

        /// <summary>
        /// Applied position. While running it is also the trigger point, so a change is pushed into
        /// TriggerPoint. That setter writes back into MyPosition only when the value differs, which
        /// ends the round trip.
        /// </summary>
        public double MyPositionBuffered
        {
            get { return _MyPositionBuffered; }
            private set
            {
                if (_MyPositionBuffered != value)
                {
                    _MyPositionBuffered = value;
                    if (!AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                        TriggerPoint = _MyPositionBuffered;
                    AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// The single position object is created here with a 0 start and its update handler is
        /// attached once.
        /// </summary>
        void InitializePosition()
        {
            MyPosition = new DoublePrePostFormat()
            {
                MyPostFix = "s",
                MyPreFix = "Pos: ",
                MyValue = 0,
            };
            MyPosition.ValueUpdated += MyPosition_ValueUpdated;

        }

        /// <summary>
        /// Any value change becomes an asynchronous, lock-protected update rather than running on
        /// the caller's thread.
        /// </summary>
        private void MyPosition_ValueUpdated(object sender, EventArgs e)
        {
            ChangeAsync(SharedSpatialScopeAsyncCommands.IncPosition);
        }

        /// <summary>
        /// Same lock order as UpdateDivisionsRunOnAsync, LockChanges then LockSpatialDisplay.
        /// </summary>
        void UpdatePositionRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    UpdatePosition();
                }

            }
        }

        /// <summary>
        /// Paused: the position goes to the player tracker as the pause time and the axis is
        /// refitted, leaving the trigger marker alone. Running: the marker moves to the new offset.
        /// Both paths mirror into MyPositionEditable, whose setter stops there because the value
        /// already matches MyPosition.
        /// </summary>
        void UpdatePosition()
        {
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                MyPositionBuffered = MyPosition.MyValue;
                MyPositionEditable = MyPosition.MyValue;

                AppResources.MyMainViewModel.MyPlayer.Tracker.PauseTime = (decimal)MyPositionBuffered;
                ValidateXAxisMaxRunInBack();
            }
            else
            {
                MyPositionBuffered = MyPosition.MyValue;
                MyPositionEditable = MyPosition.MyValue;

                SetCursorPositionRunInBack();
            }
            AppFlagsAndLocks.IsNewSpatialViewRequired = true;
        }
        #region Parallel to MyPlayer

        /// <summary>
        /// Leaving pause: the trigger becomes movable, the division is reapplied, the marker is
        /// flashed and the offset saved by ConvertToPauseMode is restored. Without an earlier pause
        /// the restored value is the field default 0.
        /// </summary>
        public void ConvertToPlayMode()
        {
            IsTriggerMoveable = true;
            UpdateDivision();

            DisplayTriggerPositionRunInBack();
            MyPosition.MyValue = oldPosition;
        }

        /// <summary>
        /// Trigger offset saved across a pause.
        /// </summary>
        [NonSerialized]
        double oldPosition;
        /// <summary>
        /// Entering pause: saves the offset, locks the trigger, jumps the position to the player's
        /// current time, hides the marker and reapplies the division. The position range, 0 to the
        /// track's ending time, is set last so it replaces any window bounds UpdateDivision may
        /// have written.
        /// </summary>
        public void ConvertToPauseMode()
        {
            oldPosition = MyPosition.MyValue;
            IsTriggerMoveable = false;
            MyPosition.MyValue = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.CurrentTime;



            HideTriggerPositionRunInBack();
            UpdateDivision();
            MaximumPosition = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.EndingTime;
            MinimumPosition = 0;
        }
        #endregion
        #endregion

        #region Cursors

        /// <summary>
        /// Vertical marker at the trigger offset on x-axis index 1. Each change shows it briefly,
        /// then CursorDisplayTimer hides it.
        /// </summary>
        [NonSerialized]
        public Ixvotix.PlotLab.ScopeCursor MyTriggerPositionCursor;
        /// <summary>
        /// Two-second timer whose tick hides the marker and stops the timer, so each start produces
        /// one hide.
        /// </summary>
        [NonSerialized]
        private DispatcherTimer CursorDisplayTimer;
        [NonSerialized]
        private DispatcherTimer updateCursorValuesTimer;

        [NonSerialized]
        double _Cursor1Time;

        public double Cursor1Time
        {
            get { return _Cursor1Time; }
            set
            {
                _Cursor1Time = value;
                OnPropertyChanged();
            }
        }

        [NonSerialized]
        double _Cursor2Time;

        public double Cursor2Time
        {
            get { return _Cursor2Time; }
            set
            {
                _Cursor2Time = value;
                OnPropertyChanged();
            }
        }

        [NonSerialized]
        double _CursorTimeDiff;

        public double CursorTimeDiff
        {
            get { return _CursorTimeDiff; }
            set
            {
                _CursorTimeDiff = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Runs on the UI thread, directly when already there, otherwise through the blocking
        /// Invoke. The caller, possibly a pool task holding both display locks, waits until the
        /// marker has moved.
        /// </summary>
        void SetCursorPositionRunInBack()
        {
            if (AppResources.MyDispatcher == Dispatcher.FromThread(Thread.CurrentThread))
                SetCursorPositionRunOnUI();
            else
                AppResources.MyDispatcher.Invoke(new EmptyDelegate(SetCursorPositionRunOnUI));
        }

        /// <summary>
        /// Places the marker at the buffered position and then shows it only if the trigger rules
        /// allow.
        /// </summary>
        void SetCursorPositionRunOnUI()
        {
            try
            {
                MyTriggerPositionCursor.Position.X = MyPositionBuffered;
                DisplayTriggerPositionRunInBack();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Takes the cursor added in InitializeScope, the last one in the list, as the
        /// non-draggable trigger marker. It then appends two hidden XY cursors and hands them to
        /// the DualCursorViewModel together with the shared update flag.
        /// </summary>
        void InitializeCursors()
        {
            MyTriggerPositionCursor = MyScope.Cursors[MyScope.Cursors.Count - 1];
            MyTriggerPositionCursor.CanDrag = false;
            MyTriggerPositionCursor.Kind = DisplayCursorKind.Vertical;
            MyTriggerPositionCursor.Visible = false;
            MyTriggerPositionCursor.XAxisIndex = 1;


            // Cursors.Add(2) appends the two new cursors at this index and the next.
            int indecxOfFirstnewCursor = MyScope.Cursors.Count;
            MyScope.Cursors.Add(2);
            MyScope.Cursors[indecxOfFirstnewCursor].CanDrag = false;
            MyScope.Cursors[indecxOfFirstnewCursor].Kind = DisplayCursorKind.XY;
            MyScope.Cursors[indecxOfFirstnewCursor].Visible = false;


            MyScope.Cursors[indecxOfFirstnewCursor + 1].CanDrag = false;
            MyScope.Cursors[indecxOfFirstnewCursor + 1].Kind = DisplayCursorKind.XY;
            MyScope.Cursors[indecxOfFirstnewCursor + 1].Visible = false;


            Cursors = new DualCursorViewModel(_UpdateRequirementForCursors, MyScope.Cursors[indecxOfFirstnewCursor], MyScope.Cursors[indecxOfFirstnewCursor + 1], 10, 0);

        }

        public void MyScope_CursorChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A DispatcherTimer binds to the dispatcher of the thread that creates it, here the
        /// constructor's thread.
        /// </summary>
        private void InitializeCusrorDispatcherTimer()
        {
            CursorDisplayTimer = new DispatcherTimer();
            CursorDisplayTimer.Interval = new TimeSpan(0, 0, 2);
            CursorDisplayTimer.Tick += CursorDisplayTimer_Tick;
        }

        /// <summary>
        /// Unlike SetCursorPositionRunInBack, this posts with BeginInvoke and does not wait.
        /// </summary>
        void DisplayTriggerPositionRunInBack()
        {
            if (AppResources.MyDispatcher == Dispatcher.FromThread(Thread.CurrentThread))
                DisplayTriggerPositionRunOnUI();
            else
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(DisplayTriggerPositionRunOnUI));
        }

        /// <summary>
        /// The marker is shown only when a trigger manager exists, it allows setting, and the
        /// trigger is movable, which ConvertToPauseMode turns off. In every other case the marker
        /// is hidden and the timer stopped.
        /// </summary>
        void DisplayTriggerPositionRunOnUI()
        {
            try
            {
                if (AppResources.MyMainViewModel.MyTriggerManager != null && AppResources.MyMainViewModel.MyTriggerManager.IsSetable && IsTriggerMoveable)
                {
                    MyTriggerPositionCursor.Visible = true;
                    CursorDisplayTimer.Start();
                }
                else
                {
                    HideTriggerPositionRunInBack();
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Non-blocking, like DisplayTriggerPositionRunInBack, so a hide requested off the UI
        /// thread happens later.
        /// </summary>
        void HideTriggerPositionRunInBack()
        {
            if (AppResources.MyDispatcher == Dispatcher.FromThread(Thread.CurrentThread))
                HideTriggerPositionRunOnUI();
            else
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(HideTriggerPositionRunOnUI));
        }

        void HideTriggerPositionRunOnUI()
        {
            try
            {
                MyTriggerPositionCursor.Visible = false;
                CursorDisplayTimer.Stop();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The tick runs on the timer's dispatcher, so the hide usually takes the direct branch.
        /// </summary>
        void CursorDisplayTimer_Tick(object sender, EventArgs e)
        {
            HideTriggerPositionRunInBack();
        }

        /// <summary>
        /// Starts a plain thread rather than a timer. It is not marked as background, so it keeps
        /// running until AppFlagsAndLocks.IsAppClosing turns true.
        /// </summary>
        void InitializeCusrorValueDispatcherTimer()
        {
            Thread myProcess = new Thread(UpdateCursorsThread);
            myProcess.Priority = ThreadPriority.Lowest;
            myProcess.Start();
        }

        /// <summary>
        /// Every 500 ms, under LockSpatialDisplay (the lock the RunOnAsync updates hold), it
        /// recomputes cursor times only when the axis changed since the last pass and the cursors
        /// are not off. Exceptions from UpdateCursors are logged and the loop carries on.
        /// </summary>
        void UpdateCursorsThread()
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    if (_UpdateRequirementForCursors.Value)
                    {
                        if (Cursors.CurrentMode != CursorModes.Off)
                        {
                            try
                            {
                                UpdateCursors();
                            }
                            catch (Exception e)
                            {
                                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                            }
                        }
                    }
                }
                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// The flag is cleared first, so an axis change during this work is picked up on the next
        /// pass. Cursor points count divisions across the ten-division window with 5 at the centre:
        /// with 0.2 s/div, points 3 and 8 give -0.4 s and 0.6 s, difference 1.0 s. While paused the
        /// shown times add the pause position; the difference and the channel updates use the
        /// unshifted offsets.
        /// </summary>
        void UpdateCursors()
        {
            _UpdateRequirementForCursors.Value = false;

            double xMin = myXAxis.Min.Value;
            double xMax = myXAxis.Max.Value;
            double cursorTime1 = (Cursors.Cursor1.CursorPoint - 5) * MyDivision.MyValue;
            double cursorTime2 = (Cursors.Cursor2.CursorPoint - 5) * MyDivision.MyValue;
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                Cursors.Cursor1.CursorTime = cursorTime1 + MyPosition.MyValue;
                Cursors.Cursor2.CursorTime = cursorTime2 + MyPosition.MyValue;
            }
            else
            {
                Cursors.Cursor1.CursorTime = cursorTime1;
                Cursors.Cursor2.CursorTime = cursorTime2;
            }
            Cursors.Difference = cursorTime2 - cursorTime1;

            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].UpdateSpatialCursors(cursorTime1, cursorTime2);

        }

        private void updateCursorValuesTimer_Tick(object sender, EventArgs e)
        {
            if (_UpdateRequirementForCursors.Value)
            {
                if (Cursors.CurrentMode != CursorModes.Off)
                {
                    UpdateCursors();
                }
            }
        }



        #endregion

        #region Scope

        #region Mouse Events

        /// <summary>
        /// Maps the control's zero-based channel index to the connected channel whose
        /// MyChannelIndex is one higher. The search runs only when the index changes, and the
        /// previous hovered channel stays if none matches.
        /// </summary>
        private void MyScope_OverChannel(object Sender, OverChannelEventArgs Args)
        {
            try
            {
                if (lastSelection != Args.ChannelIndex)
                {
                    lastSelection = Args.ChannelIndex;
                    for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                    {
                        if (lastSelection == (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].MyChannelIndex - 1))
                        {
                            mouseOverSelectionChannel = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
        /// <summary>
        /// A click selects the hovered channel if it is still connected, and always marks the first
        /// scope-type entry as selected.
        /// </summary>
        private void MyScope_MouseClick(object sender, EventArgs e)
        {
            try
            {
                isMouseInside = true;
                if (mouseOverSelectionChannel != null)
                {
                    if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Contains(mouseOverSelectionChannel))
                    {
                        AppResources.MyMainViewModel.MyChannelManager.SelectedChannel = mouseOverSelectionChannel;
                    }
                }
                AppResources.MyMainViewModel.TypeOfScopes.MyItems[0].IsSelectedItem = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }
        private void MyScope_LeaveChannel(object sender, EventArgs e)
        {
        }

        private void MyScope_GiveFeedback(object sender, WinForms.GiveFeedbackEventArgs e)
        {
        }

        private void MyScope_MouseLeave(object sender, EventArgs e)
        {
            MouseLeave();
        }

        /// <summary>
        /// Clears every button flag, so a release that happens outside the control cannot leave a
        /// drag running when the pointer comes back.
        /// </summary>
        public void MouseLeave()
        {
            try
            {
                isMouseInside = false;
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// The zoom box is only received here; ZoomToLocationAsync decides whether the control
        /// keeps it.
        /// </summary>
        private void MyScope_ZoomChanged(object Sender, ZoomChangedEventArgs Args)
        {
            try
            {
                ZoomToLocationAsync(Args);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void MyScope_MouseEnter(object sender, EventArgs e)
        {
            MouseEnter();
        }
        /// <summary>
        /// Entering also resets the buttons, so no drag resumes on re-entry.
        /// </summary>
        public void MouseEnter()
        {
            try
            {
                isMouseInside = true;
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void MyScope_DataToolTip(object Sender, DataToolTipEventArgs Args)
        {
            try
            {
                Args.Text = Args.Text;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Acts only while the pointer is inside and no button is held. Wheel up steps the selected
        /// channel's spatial scope position forward, wheel down steps it back. A wheel event while
        /// the pointer is outside the client area is treated as a leave.
        /// </summary>
        private void MyScope_MouseWheel(object sender, WinForms.MouseEventArgs e)
        {
            if (isMouseInside)
            {
                try
                {
                    if (MyScope.ClientRectangle.Contains(MyScope.PointToClient(WinForms.Cursor.Position)))
                    {
                        Channel channel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                        if (channel != null)
                        {
                            if (!mouseLeftPressed && !mouseRightPressed)
                                if (!mouseMiddlePressed)
                                {
                                    if (e.Delta > 0)
                                        channel.MySpatialScope.IncreasePositionCommand.Execute(null);
                                    else
                                        channel.MySpatialScope.DecreasePositionCommand.Execute(null);
                                }
                        }
                    }
                    else
                    {
                        MouseLeave();
                    }
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        }

        /// <summary>
        /// Records the division at press time and, when paused, an anchor that keeps the clicked
        /// time fixed during a right-drag zoom. Later, position = division × pointOfClick −
        /// baseXPositionForDivRef. Example: division 0.1, click 2 divisions left of centre,
        /// position 10: the anchor is -9.8. At 0.2 s/div the position becomes 10.2, and the clicked
        /// time stays 10.2 − 0.4 = 9.8.
        /// </summary>
        void SetXAxisDragZoomReferences(double pointOfClick)
        {
            baseXDivision = MyDivision.MyValue;
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                this.pointOfClick = pointOfClick;
                this.baseXPositionForDivRef = baseXDivision * pointOfClick - MyPosition.MyValue;
                dragWasStartedInPauseMode = true;
            }
            else
                dragWasStartedInPauseMode = false;
        }

        /// <summary>
        /// Releases the matching button, then re-anchors for whatever buttons are still held, so
        /// letting go of one of two buttons continues as a one-button drag from the release point.
        /// The left button is tracked only when left-click is enabled. After a release the left pan
        /// step is one tenth of the control size, against one hundredth after a press.
        /// </summary>
        private void MyScope_MouseUp(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == WinForms.MouseButtons.Left && isLeftClickEnabled)
                    mouseLeftPressed = false;
                if (e.Button == WinForms.MouseButtons.Right)
                    mouseRightPressed = false;
                else if (e.Button == WinForms.MouseButtons.Middle)
                    mouseMiddlePressed = false;

                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;

                // Offsets in divisions from the data-view centre, positive up and to the left: the
                // left edge gives +5, the centre 0, the right edge -5.
                double deltaY = (pressedLocation.Y - MyScope.DataView.Top);
                double relativeHeight = ((0.5) - (deltaY / MyScope.DataView.Height)) * 10;
                double deltaX = (pressedLocation.X - MyScope.DataView.Left);
                double relativeWidth = ((0.5) - (deltaX / MyScope.DataView.Width)) * 10;

                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpatial(relativeHeight);
                    SetXAxisDragZoomReferences(relativeWidth);
                }
                else if (mouseLeftPressed)
                {
                    xPositionDelta = MyScope.Width / 10;
                    yPositionDelta = MyScope.Height / 10;

                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpatialPosition();

                    baseXPosition = MyPositionEditable;

                }
                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(relativeWidth);
                    Channel channel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (channel != null && channel.MySpatialScope != null)
                        channel.MySpatialScope.SetPressedTimeDivision(relativeHeight);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// A right press also serves as undo. A second right press within the system double-click
        /// time undoes the last spatial zoom; otherwise the press starts the stopwatch for the next
        /// one. Every right press also sets the zoom selection to none.
        /// </summary>
        private void MyScope_MouseDown(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                isMouseInside = true;

                if (!isLeftClickEnabled)
                    mouseLeftPressed = false;
                else
                    if (e.Button == WinForms.MouseButtons.Left && isLeftClickEnabled)
                    mouseLeftPressed = true;
                if (e.Button == WinForms.MouseButtons.Right)
                {
                    mouseRightPressed = true;
                    sw.Stop();
                    int doubleClickTime = WinForms.SystemInformation.DoubleClickTime;
                    int ElapsedTime;

                    // Clamped before the int cast so a long gap between presses cannot overflow.
                    if (sw.Elapsed.TotalMilliseconds > Int32.MaxValue)
                        ElapsedTime = Int32.MaxValue;
                    else
                        ElapsedTime = (int)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();
                    // ElapsedTime > 0 rules out a first press, when the stopwatch was reset and
                    // never started.
                    if (ElapsedTime <= doubleClickTime && ElapsedTime > 0)
                    {
                        AppResources.MyMainViewModel.ZoomingHistory.UndoLastSpatialZoomAsync();
                    }
                    else
                    {
                        sw.Start();
                    }
                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
                }
                else if (e.Button == WinForms.MouseButtons.Middle)
                    mouseMiddlePressed = true;

                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;


                // Same centre-relative division offsets as in MyScope_MouseUp, taken at the press
                // point.
                double deltaY = (pressedLocation.Y - MyScope.DataView.Top);
                double relativeHeight = ((0.5) - (deltaY / MyScope.DataView.Height)) * 10;
                double deltaX = (pressedLocation.X - MyScope.DataView.Left);
                double relativeWidth = ((0.5) - (deltaX / MyScope.DataView.Width)) * 10;

                // Both buttons set the vertical zoom anchor for all channels plus the x-axis
                // anchor. Left only sets a pan step of one hundredth of the control size and
                // remembers the position. Right only sets the x-axis anchor and the selected
                // channel's vertical anchor.
                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpatial(relativeHeight);
                    SetXAxisDragZoomReferences(relativeWidth);
                }
                else if (mouseLeftPressed)
                {
                    xPositionDelta = MyScope.Width / 100;
                    yPositionDelta = MyScope.Height / 100;

                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpatialPosition();

                    baseXPosition = MyPositionEditable;

                }
                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(relativeWidth);
                    Channel channel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (channel != null && channel.MySpatialScope != null)
                        channel.MySpatialScope.SetPressedTimeDivision(relativeHeight);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Clears button state only when the pointer is outside the control; inside, the current
        /// drag continues.
        /// </summary>
        public void ReleaseAllButtons()
        {

            if (!MyScope.ClientRectangle.Contains(MyScope.PointToClient(WinForms.Cursor.Position)))
            {
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
            }
        }

        /// <summary>
        /// Button combinations decide the drag: both buttons change all channels' divisions, left
        /// alone pans, right alone zooms time and the selected channel's scale.
        /// </summary>
        private void MyScope_MouseMove(object sender, WinForms.MouseEventArgs e)
        {
            try
            {
                if (isMouseInside)
                {
                    if (mouseLeftPressed)
                    {
                        if (mouseRightPressed)
                        {
                            MouseMoveLeftRightPressed(e.X, e.Y);
                        }
                        else
                        {
                            MouseMoveLeftPressed(e.X, e.Y);
                        }
                    }
                    else if (mouseRightPressed)
                    {
                        MouseMoveRightPressed(e.X, e.Y);
                    }

                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Compares horizontal travel since pressedLocation with moveMinDeltaXPosition. Once past
        /// it, one increase or decrease position step runs according to the sign of the travel, and
        /// the reference point moves by the full travel.
        /// </summary>
        public void MouseMoveMiddlePressed(int deltaX, int deltaY)
        {
            deltaX = deltaX - pressedLocation.X;
            deltaY = 0;

            Channel selectChannel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            if (Math.Abs(deltaX) >= moveMinDeltaXPosition)
            {
                int moveCounts = (int)Math.Floor((deltaX / moveMinDeltaXPosition));

                pressedLocation.X += deltaX;
                if (IncreasePositionCommand.CanExecute(null))
                {
                    if (moveCounts > 0)
                        IncreasePositionCommand.Execute(null);
                    else
                        DecreasePositionCommand.Execute(null);
                }
            }

            if (Math.Abs(deltaY) >= moveMinDeltaYPosition && selectChannel != null)
            {
                int moveCounts = (int)Math.Floor((deltaY / moveMinDeltaYPosition));

                pressedLocation.Y += deltaY;

                if (selectChannel.MySpatialScope.IncreasePositionCommand.CanExecute(null))
                {
                    if (moveCounts < 0)
                        selectChannel.MySpatialScope.IncreasePositionCommand.Execute(moveCounts);
                    else
                        selectChannel.MySpatialScope.DecreasePositionCommand.Execute(-moveCounts);
                }
            }
        }

        /// <summary>
        /// A horizontal right-drag zooms time exponentially from the press-time division: each
        /// pixel multiplies by 1.005, so 100 px right gives ×1.647 (0.1 → about 0.165) and 100 px
        /// left gives ×0.607, clamped to the division range. The value need not be a list entry and
        /// takes the first item's prefix and suffix. Vertical travel goes to the selected channel's
        /// ChangeDivision.
        /// </summary>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
        {
            deltaX = deltaX - pressedLocation.X;
            deltaY = deltaY - pressedLocation.Y;

            if (Math.Abs(deltaX) >= xDelta)
            {
                double divisionX = baseXDivision * Math.Pow(1.005, deltaX / xDelta);
                if (divisionX < minPossibleDivision)
                    divisionX = minPossibleDivision;
                else if (divisionX > maxPossibleDivision)
                    divisionX = maxPossibleDivision;

                DoublePrePostFormat oldPeriodFormat = MyDivisions.MyItems[0] as DoublePrePostFormat;
                if (MyDivision.MyValue != divisionX)
                {
                    MyDivision =
                        new DoublePrePostFormat()
                        {
                            MyPostFix = oldPeriodFormat.MyPostFix,
                            MyPreFix = oldPeriodFormat.MyPreFix,
                            MyValue = divisionX
                        };
                }
                // Only a drag that started and is still in pause re-derives the position from the
                // anchor, keeping the clicked time in place. Results outside (0, ending time) are
                // skipped, so the last valid position stays.
                if (dragWasStartedInPauseMode)
                {
                    if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                    {
                        double pausePos = divisionX * pointOfClick - baseXPositionForDivRef;
                        double endingTime = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.EndingTime;
                        if (pausePos > 0 && pausePos < endingTime)
                        {
                            MyPosition.MyValue = pausePos;
                        }
                    }
                }
            }

            Channel channel = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;

            if (Math.Abs(deltaY) >= yDelta && channel != null && channel.MySpatialScope != null)
            {
                channel.MySpatialScope.ChangeDivision(deltaY, yDelta);
            }
        }

        /// <summary>
        /// Pan. Vertical travel shifts all channels by travel / yPositionDelta. Horizontal travel
        /// moves the time position from its press value by travel / xPositionDelta ×
        /// positionChange. Example: a 1000 px control gives a 10 px step; at 0.5 s/div a 50 px drag
        /// is 5 × 0.05 = 0.25 s. Paused, dragging right goes back in time. Running, it goes
        /// forward, only when the trigger can be set, and stays within the position range.
        /// </summary>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
        {
            deltaY = deltaY - pressedLocation.Y;
            deltaX = deltaX - pressedLocation.X;
            AppResources.MyMainViewModel.MyChannelManager.IncreasePositionSpatialAllChannels(deltaY / yPositionDelta);
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                MyPosition.MyValue = baseXPosition - deltaX / xPositionDelta * positionChange;
            else if (AppResources.MyMainViewModel.MyTriggerManager.IsSetable)
            {
                double resultantPos = baseXPosition + deltaX / xPositionDelta * positionChange;
                MyPosition.MyValue = resultantPos >= MaximumPosition ? MaximumPosition : resultantPos <= MinimumPosition ? MinimumPosition : resultantPos;
            }
        }

        /// <summary>
        /// A vertical drag with both buttons changes every channel's division through the channel
        /// manager.
        /// </summary>
        public void MouseMoveLeftRightPressed(int deltaX, int deltaY)
        {
            if (Math.Abs(deltaY) >= yDelta)
            {
                deltaY = deltaY - pressedLocation.Y;

                AppResources.MyMainViewModel.MyChannelManager.ChangeDivisionsSpatial(deltaY, yDelta);
            }
        }

        /// <summary>
        /// Builds the hover label. Time is shifted by the pause position while paused, as the
        /// cursor times are, and the value carries the hovered input's units, or none for other
        /// channel types. Until a division has been applied only the value line is shown, with its
        /// earlier contents.
        /// </summary>
        private void MyScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
        {
            try
            {
                if (MyDivisionBuffered > 0)
                {
                    if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                        myScopeLabelX.MyValue = Args.XValue + MyPosition.MyValue;
                    else
                        myScopeLabelX.MyValue = Args.XValue;
                    string units = string.Empty;
                    if (mouseOverSelectionChannel != null)
                    {
                        if (mouseOverSelectionChannel is Input)
                            units = (mouseOverSelectionChannel as Input).MyUnits;
                    }
                    myScopeLabelY.MyPostFix = units;
                    myScopeLabelY.MyValue = Args.YValue;
                    Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelX, 3) + Environment.NewLine + GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
                }
                else
                {
                    Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// A double-click toggles pause through the pause view model, not through this scope.
        /// </summary>
        private void MyScope_MouseDoubleClick(object sender, EventArgs e)
        {
            AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
        }

        /// <summary>
        /// Keeps the docked trigger slider as wide as the control.
        /// </summary>
        private void MyScope_SizeChanged(object sender, EventArgs e)

        {
            slider.Width = MyScope.Size.Width;
        }

        #endregion

        #region Scope cairing varuables
        [NonSerialized]
        Ixvotix.PlotLab.Scope _MyScope;

        [NonSerialized]
        private AdditionalScopeXAxis myXAxis;

        #endregion

        public Ixvotix.PlotLab.Scope MyScope
        {
            get { return _MyScope; }
            set
            {
                _MyScope = value;
            }
        }

        /// <summary>
        /// Builds the hidden plot control with an additional x axis, registers it with the
        /// channel-width view model and wires every event. Mouse-wheel and keyboard zooming are
        /// off, so the wheel and arrow keys drive position instead, and mouse zoom is on until
        /// ZoomingHistory changes it. Control 0 is labelled here and replaced later by
        /// InitializeTriggerSlider.
        /// </summary>
        void InitializeScope()
        {
            MyScope = new Ixvotix.PlotLab.Scope();
            AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(MyScope);
            MyScope.Legend.Visible = true;
            AppResources.MyInvokeScope = MyScope;

            MyScope.Visible = false;
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyScope, 10, 10);
            (MyScope.Controls[0] as System.Windows.Forms.Label).Text = "Oscilloscope";
            MyScope.MouseDoubleClick += MyScope_MouseDoubleClick;


            myXAxis = MyScope.XAxis.AdditionalAxes[0].Axis;
            myXAxis.Max.Mode = MaxAxisMode.Auto;
            // This cursor becomes the trigger marker; InitializeCursors finds it as the last one
            // in the list.
            MyScope.Cursors.Add();
            MyScope.SizeChanged += MyScope_SizeChanged;
            MyScope.CustomMouseHitLabel += MyScope_CustomMouseHitLabel;
            MyScope.CursorChanged += MyScope_CursorChanged;
            MyScope.DataToolTip += MyScope_DataToolTip;

            MyScope.GiveFeedback += MyScope_GiveFeedback;
            MyScope.LeaveChannel += MyScope_LeaveChannel;
            MyScope.OverChannel += MyScope_OverChannel;

            MyScope.MouseWheel += MyScope_MouseWheel;
            MyScope.MouseClick += MyScope_MouseClick;
            MyScope.MouseEnter += MyScope_MouseEnter;
            MyScope.MouseLeave += MyScope_MouseLeave;
            MyScope.MouseDown += MyScope_MouseDown;
            MyScope.MouseUp += MyScope_MouseUp;
            MyScope.MouseMove += MyScope_MouseMove;

            MyScope.Zooming.MouseZoom = true;
            MyScope.Zooming.MouseWheelEnabled = false;
            MyScope.Zooming.KeyboardZoom = false;
            MyScope.ShowFocus = false;
            MyScope.Zooming.HoldOnZoom = false;
            MyScope.Zooming.HoldWhileZooming = false;
            MyScope.ZoomChanged += MyScope_ZoomChanged;
            MyScope.PreviewKeyDown += MyScope_PreviewKeyDown;
        }

        /// <summary>
        /// Marking arrows as input keys stops WinForms from using them for focus moves, so they
        /// reach the control. Up and Down move all channels' spatial positions, Left and Right step
        /// the time position, and any other key keeps its normal handling.
        /// </summary>
        private void MyScope_PreviewKeyDown(object sender, WinForms.PreviewKeyDownEventArgs e)
        {
            e.IsInputKey = true;
            if (e.KeyData == WinForms.Keys.Up)
            {
                AppResources.MyMainViewModel.MyChannelManager.IncreasePositionAllSpatial();
            }
            else if (e.KeyData == WinForms.Keys.Down)
            {
                AppResources.MyMainViewModel.MyChannelManager.DecreasePositionAllSpatial();
            }
            else if (e.KeyData == WinForms.Keys.Left)
            {
                DecreasePositionCommand.Execute(null);
            }
            else if (e.KeyData == WinForms.Keys.Right)
            {
                IncreasePositionCommand.Execute(null);
            }
            else
            {
                e.IsInputKey = false;
            }
        }

        /// <summary>
        /// Posts without waiting when called off the UI thread, so the axis may update after the
        /// caller returns.
        /// </summary>
        void ValidateXAxisMaxRunInBack(bool isForced = false)
        {
            if (AppResources.MyDispatcher == Dispatcher.FromThread(Thread.CurrentThread))
                ValidateXAxisMaxRunOnUI();
            else
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateXAxisMaxRunOnUI));
        }


        /// <summary>
        /// Blocking variant: callers off the UI thread wait until the axis bounds are set.
        /// </summary>
        public void ValidateXAxisMaxRunInBackBlocking()
        {
            if (AppResources.MyDispatcher == Dispatcher.FromThread(Thread.CurrentThread))
                ValidateXAxisMaxRunOnUI();
            else
                AppResources.MyDispatcher.Invoke(new EmptyDelegate(ValidateXAxisMaxRunOnUI));
        }



        /// <summary>
        /// The axis runs from -half span to +half span; cursor values are flagged for refresh
        /// because the axis changed.
        /// </summary>
        void ValidateXAxisMaxRunOnUI()
        {
            try
            {
                // Reads HalfTimeSpan_Double, so RefreshTimeSpan must have run first, as it does in
                // UpdateDivision. minXValue and maxXValue are plain fields, separate from the
                // MinXValue and MaxXValue properties.
                double halfTimeSpan = HalfTimeSpan_Double;
                minXValue = -halfTimeSpan;
                maxXValue = halfTimeSpan;
                myXAxis.Min.Value = -halfTimeSpan;
                myXAxis.Min.DataValue = myXAxis.Min.Value;
                myXAxis.Max.Value = halfTimeSpan;
                myXAxis.Max.DataValue = myXAxis.Max.Value;
                _UpdateRequirementForCursors.Value = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

        }

        #endregion

        #region Other Methods
        /// <summary>
        /// Rebuilds the division list for a new data rate. A maxDataRate of zero throws
        /// DivideByZeroException from the decimal division. The first entry is the power of ten
        /// from GetSmallestDivision; each later entry multiplies it by the next
        /// AppConstants.SecondsAndHzMultipliers value after the returned index. The list stops when
        /// an entry would exceed MaxXAxisSecondsPerDivision or the table runs out.
        /// </summary>
        public void UpdateDataRate(decimal maxDataRate, decimal minDataRate)
        {
            isInLockMode = true;
            double oldValue = divisionValue;
            if (MyDivision != null) oldValue = MyDivision.MyValue;
            // Clearing first means the old entries never mix with the new range.
            MyDivisions.Clear();

            int xAxisSecondsArrayIndex;
            double divisionsMin = GetSmallestDivision(Decimal.One / maxDataRate, out xAxisSecondsArrayIndex);
            double minimumDiff = Math.Abs(divisionsMin - oldValue);
            int divisionIndex = 0;
            int index = 0;
            double ms;
            ms = divisionsMin;
            minPossibleDivision = divisionsMin;
            while (ms <= AppConstants.MaxXAxisSecondsPerDivision && xAxisSecondsArrayIndex < AppConstants.SecondsAndHzMultipliers.Length)
            {
                MyDivisions.AddItem(new DoublePrePostFormat()
                {
                    MyPostFix = "s" + " / Div",
                    MyPreFix = "Divs: ",
                    MyValue = ms
                });
                // Tracks the entry closest to the previous division; ties keep the earlier,
                // smaller entry because the test is strict.
                if (Math.Abs(ms - oldValue) < minimumDiff)
                {
                    minimumDiff = Math.Abs(ms - oldValue);
                    divisionIndex = index;
                }
                maxPossibleDivision = ms;
                index += 1;
                // The index moves on before the next multiplier is read, and the loop ends once it
                // reaches the table length.
                if ((++xAxisSecondsArrayIndex) >= AppConstants.SecondsAndHzMultipliers.Length)
                {
                    break;
                }
                ms = divisionsMin * AppConstants.SecondsAndHzMultipliers[xAxisSecondsArrayIndex];
            }
            // Selecting the closest entry lets MyDivisions_SelectionUpdated assign MyDivision
            // while lock mode is still on, so that update applies synchronously before lock mode
            // is cleared.
            MyDivisions.MyItems[divisionIndex].IsSelected = true;
            isInLockMode = false;
        }

        /// <summary>
        /// Runs one update on a thread-pool task and returns at once. MyQueuedChangesCounter is
        /// raised under LockWorkerCounter before the work and lowered in finally, so it stays
        /// non-zero while the task runs. Tasks may start in any order, but each holds both display
        /// locks, so their work never interleaves. Errors are logged.
        /// </summary>
        public void ChangeAsync(SharedSpatialScopeAsyncCommands command)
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
                        case SharedSpatialScopeAsyncCommands.ChaneDivisions:
                            UpdateDivisionsRunOnAsync();
                            break;
                        case SharedSpatialScopeAsyncCommands.IncPosition:
                            UpdatePositionRunOnAsync();
                            break;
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

        /// <summary>
        /// Picks a division that shows two periods across ten divisions: period 0.05 s gives 0.01
        /// s/div, then clamps it to the division range. Lock mode makes the MyDivision setter apply
        /// it synchronously. The value need not be a list entry; UpdateDivisionRelatives marks the
        /// nearest one.
        /// </summary>
        public void SelectDivisionsOnAutoSet(double period)
        {
            isInLockMode = true;
            double newDivision = period * 2 / 10;
            newDivision = newDivision > maxPossibleDivision ? maxPossibleDivision : newDivision < minPossibleDivision ? minPossibleDivision : newDivision;
            DoublePrePostFormat oldPeriodFormat = MyDivisions.MyItems[0] as DoublePrePostFormat;
            MyDivision =
                 new DoublePrePostFormat()
                 {
                     MyPreFix = oldPeriodFormat.MyPreFix,
                     MyPostFix = oldPeriodFormat.MyPostFix,
                     MyValue = newDivision
                 };
            isInLockMode = false;
        }
        #endregion

        #region SpatialScopeCommands

        #region Properties

        /// <summary>
        /// Off during pause; the trigger marker is shown only while this is true.
        /// </summary>
        public bool IsTriggerMoveable
        {
            get => _IsTriggerMoveable; set
            {
                _IsTriggerMoveable = value;
                OnPropertyChanged();
            }
        }
        #region Getters and Setters
        private bool _IsTriggerMoveable;
        #endregion

        #region AnglePerValue
        [NonSerialized]
        private double _AnglePerValue;

        public double AnglePerValue
        {
            get { return _AnglePerValue; }
            set
            {
                _AnglePerValue = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region MaximumPosition
        [NonSerialized]
        private double _MaximumPosition;
        /// <summary>
        /// Lower-case field written by ValidateXAxisMaxRunOnUI, separate from MaxXValue.
        /// </summary>
        double maxXValue = 0;
        /// <summary>
        /// Position bounds used by the editable field and by left-drag panning: the half span while
        /// running, 0 to the track end while paused.
        /// </summary>
        public double MaximumPosition
        {
            get { return _MaximumPosition; }
            set
            {
                _MaximumPosition = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region MinimumPosition
        [NonSerialized]
        private double _MinimumPosition;
        double minXValue = 0;
        public double MinimumPosition
        {
            get { return _MinimumPosition; }
            set
            {
                _MinimumPosition = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region MaxXValue
        private double _MaxXValue = 20;

        /// <summary>
        /// Half span set by UpdateDivision; 20 until the first update.
        /// </summary>
        public double MaxXValue
        {
            get { return _MaxXValue; }
            set
            {
                _MaxXValue = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region MinXValue
        private double _MinXValue = 0;

        public double MinXValue
        {
            get { return _MinXValue; }
            set
            {
                _MinXValue = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region SmallChange
        private double _SmallChange = 1;

        /// <summary>
        /// One tenth of a division; each position command and wheel step moves by this.
        /// </summary>
        public double SmallChange
        {
            get { return _SmallChange; }
            set
            {
                _SmallChange = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region LargeChange
        private double _LargeChange = 1;

        /// <summary>
        /// One full division, set alongside SmallChange in UpdateDivision.
        /// </summary>
        public double LargeChange
        {
            get { return _LargeChange; }
            set
            {
                _LargeChange = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region Trigger Point

        [NonSerialized]
        private double _TriggerPoint = 0;

        /// <summary>
        /// Trigger offset, kept equal to MyPosition while running: MyPositionBuffered sets it, and
        /// it writes back to the position only when they differ. While paused the value is stored
        /// but the position stays the playback time. It notifies even when unchanged.
        /// </summary>
        public double TriggerPoint
        {
            get { return _TriggerPoint; }
            set
            {
                if (_TriggerPoint != value)
                {
                    _TriggerPoint = value;
                    if (!AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                    {
                        if (_MyPosition.MyValue != value)
                        {
                            _MyPosition.MyValue = value;
                        }
                    }
                }
                OnPropertyChanged();
            }
        }

        #endregion     

        #region ShouldAllBeDisplayed
        private bool _ShouldAllBeDisplayed;

        /// <summary>
        /// Only a real change shows or hides the control. Dispatcher.CurrentDispatcher creates a
        /// dispatcher for a thread that has none, so from a pool thread the test fails and the work
        /// is posted to the UI dispatcher.
        /// </summary>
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Reads the backing field when it runs, so a posted call applies the latest value rather
        /// than the one at posting time.
        /// </summary>
        void SetScopeVisibilty()
        {
            try
            {
                bool shouldDisplay = _ShouldAllBeDisplayed;
                if (shouldDisplay)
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #endregion

        #region Trigger Slider And Labels

        /// <summary>
        /// Replaces the control's first child, the label set in InitializeScope, with a 32-pixel
        /// slider bound to the main view model and hosted through WinformHost, docked at the top.
        /// </summary>
        void InitializeTriggerSlider()
        {
            triggerSliderControl = new SliderTriggerPoint();
            triggerSliderControl.DataContext = AppResources.MyMainViewModel;
            MyScope.Controls.RemoveAt(0);
            triggerSliderControl.Height = 32;
            slider = new WinformHost(triggerSliderControl);
            slider.Height = 32;
            slider.Dock = WinForms.DockStyle.Top;
            MyScope.Controls.Add(slider);
        }

        /// <summary>
        /// Reused label formats for the hover text; the y suffix is replaced on each hover with the
        /// channel's units, and "A" is only its initial value.
        /// </summary>
        [NonSerialized]
        DoublePrePostFormat myScopeLabelX;
        [NonSerialized]
        DoublePrePostFormat myScopeLabelY;

        void InitializeCustomScopeLabels()
        {
            myScopeLabelX = new DoublePrePostFormat()
            {
                MyPostFix = "s, ",
                MyPreFix = "time: ",
                MyValue = 0,
            };
            myScopeLabelY = new DoublePrePostFormat()
            {
                MyPostFix = "A",
                MyPreFix = "Value: ",
                MyValue = 0,
            };
        }
        #endregion

        /// <summary>
        /// Pointer and button state shared by the mouse handlers; enter and leave reset the
        /// buttons.
        /// </summary>
        [NonSerialized]
        bool isMouseInside = false;
        [NonSerialized]
        bool mouseLeftPressed = false;
        [NonSerialized]
        bool mouseRightPressed = false;
        [NonSerialized]
        bool mouseMiddlePressed = false;
        /// <summary>
        /// Left-button tracking is on only while mouse zoom is off; see
        /// ZoomingHistory_IsZoomableChanged.
        /// </summary>
        [NonSerialized]
        bool isLeftClickEnabled = false;

        /// <summary>
        /// Pixel point of the last press or release; drag deltas are measured from it.
        /// </summary>
        [NonSerialized]
        System.Drawing.Point pressedLocation;
        [NonSerialized]
        int pressedTimeHeight;
        [NonSerialized]
        int pressedTimeWidth;
        [NonSerialized]
        int pressedTimeTop;
        [NonSerialized]
        int pressedTimeLeft;
        [NonSerialized]
        int lastSelection = -1;

        [NonSerialized]
        Channel mouseOverSelectionChannel = null;
        [NonSerialized]
        double moveMinDeltaXPosition;
        [NonSerialized]
        double moveMinDeltaYPosition;

        [NonSerialized]
        double moveMinDeltaXDivision;
        [NonSerialized]
        double moveMinDeltaYDivision;

        /// <summary>
        /// Pixel thresholds for drags, reset to 1 on every press and release.
        /// </summary>
        [NonSerialized]
        double xDelta = 0;
        [NonSerialized]
        double yDelta = 0;

        /// <summary>
        /// Anchors for the right-drag time zoom, set by SetXAxisDragZoomReferences.
        /// </summary>
        [NonSerialized]
        double baseXDivision = 1;
        [NonSerialized]
        double pointOfClick = 0;
        [NonSerialized]
        double baseXPositionForDivRef = 0;
        [NonSerialized]
        bool dragWasStartedInPauseMode = false;

        /// <summary>
        /// Left-drag pan anchors: the position at press time and the pixels per pan step.
        /// </summary>
        [NonSerialized]
        double baseXPosition = 0;
        [NonSerialized]
        double xPositionDelta = 0;
        [NonSerialized]
        double yPositionDelta = 0;
        /// <summary>
        /// Times the gap between right presses for the double-press undo.
        /// </summary>
        [NonSerialized]
        Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Shape of the parameterless methods handed to the dispatcher.
        /// </summary>
        private delegate void EmptyDelegate();

        #endregion

        #region Commands

        [NonSerialized]
        private DelegateCommandManual<object> _IncreaseDivisionsCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _DecreaseDivisionsCommand;

        public DelegateCommandManual<object> IncreaseDivisionsCommand
        {
            get { return _IncreaseDivisionsCommand; }
            set { _IncreaseDivisionsCommand = value; }
        }
        public DelegateCommandManual<object> DecreaseDivisionsCommand
        {
            get { return _DecreaseDivisionsCommand; }
            set { _DecreaseDivisionsCommand = value; }
        }


        /// <summary>
        /// Increase is allowed unless the current value equals the last list value, so a free value
        /// between entries still allows it.
        /// </summary>
        bool IncreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivision != null)
            {
                if (MyDivision.MyValue != (MyDivisions.MyItems[MyDivisions.MyItems.Count - 1] as DoublePrePostFormat).MyValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule against the first list value.
        /// </summary>
        bool DecreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivision != null)
            {
                if (MyDivision.MyValue != (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Selects the next list item, and the selection handler then sets MyDivision. At the last
        /// item the index is out of range and the exception is swallowed, so nothing changes.
        /// </summary>
        void IncreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                if ((MyDivisions.MySelectedIndex) < MyDivisions.MyItems.Count)
                    MyDivisions.MyItems[MyDivisions.MySelectedIndex + 1].IsSelected = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the previous item; at index 0 nothing happens.
        /// </summary>
        void DecreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                if ((MyDivisions.MySelectedIndex) > 0)
                    MyDivisions.MyItems[MyDivisions.MySelectedIndex - 1].IsSelected = true;
            }
            catch (Exception)
            {
            }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreasePositionCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _DecreasePositionCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _ZeroPositionCommand;

        public DelegateCommandManual<object> IncreasePositionCommand
        {
            get { return _IncreasePositionCommand; }
            set { _IncreasePositionCommand = value; }
        }
        public DelegateCommandManual<object> DecreasePositionCommand
        {
            get { return _DecreasePositionCommand; }
            set { _DecreasePositionCommand = value; }
        }
        public DelegateCommandManual<object> ZeroPositionCommand
        {
            get { return _ZeroPositionCommand; }
            set { _ZeroPositionCommand = value; }
        }

        #region Command Delegates
        /// <summary>
        /// Position can move while paused or when the trigger manager allows setting. The
        /// non-short-circuit | reads both, so MyTriggerManager must not be null.
        /// </summary>
        bool IncreasePositionCommand_CanExecute(object obj)
        {
            return (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable);
        }

        bool DecreasePositionCommand_CanExecute(object obj)
        {
            return (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable);
        }

        bool ZeroPositionCommand_CanExecute(object obj)
        {
            return (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable);
        }

        /// <summary>
        /// Steps by SmallChange times an int parameter, 1 by default. While running the result is
        /// clamped to ±5 divisions, the half span: at 0.2 s/div to ±1 s. While paused there is no
        /// clamp on this path.
        /// </summary>
        void IncreasePositionCommand_Execute(object obj)
        {
            int step = 1;
            if (obj is int)
                step = ((int)obj);
            double divisionVal = MyDivision.MyValue;
            double val = MyPosition.MyValue + step * SmallChange;
            if (!AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                if (val < (-divisionVal * 5))
                    val = (-divisionVal * 5);
                else if (val > (divisionVal * 5))
                    val = divisionVal * 5;
            }
            MyPosition.MyValue = val;
        }

        /// <summary>
        /// The default step is -1 and an int parameter is used as given, so going back by several
        /// steps needs a negative count. The running clamp matches the increase command.
        /// </summary>
        void DecreasePositionCommand_Execute(object obj)
        {
            int step = -1;
            if (obj is int)
                step = ((int)obj);
            double divisionVal = MyDivision.MyValue;
            double val = MyPosition.MyValue + step * SmallChange;
            if (!AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
            {
                if (val < (-divisionVal * 5))
                    val = (-divisionVal * 5);
                else if (val > (divisionVal * 5))
                    val = divisionVal * 5;
                if (IsTriggerMoveable)
                    MyPosition.MyValue = val;
            }
            MyPosition.MyValue = val;
        }

        /// <summary>
        /// Zero is the window centre while running and the track start while paused.
        /// </summary>
        void ZeroPositionCommand_Execute(object obj)
        {
            MyPosition.MyValue = 0;
        }
        #endregion

        /// <summary>
        /// Each command pairs its execute delegate with a can-execute delegate, which is checked
        /// when asked.
        /// </summary>
        void InitializeCommands()
        {
            IncreaseDivisionsCommand = new DelegateCommandManual<object>(IncreaseDivisionsCommand_Execute, IncreaseDivisionsCommand_CanExecute);
            DecreaseDivisionsCommand = new DelegateCommandManual<object>(DecreaseDivisionsCommand_Execute, DecreaseDivisionsCommand_CanExecute);

            IncreasePositionCommand = new DelegateCommandManual<object>(IncreasePositionCommand_Execute, IncreasePositionCommand_CanExecute);
            DecreasePositionCommand = new DelegateCommandManual<object>(DecreasePositionCommand_Execute, DecreasePositionCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);

        }

        #endregion


        #region For XAML
        #region New Define commands
        [NonSerialized]
        private double _MyDivisionEditable;

        /// <summary>
        /// Division typed in the UI. NaN and infinity are dropped without notifying. A new value is
        /// clamped to the first and last list values and applied as a fresh MyDivision with the
        /// selected item's formatting; nothing is applied when no item is selected. From the
        /// MyDivision setter the values already match, so it only stores and notifies.
        /// </summary>
        public double MyDivisionEditable
        {
            get { return _MyDivisionEditable; }
            set
            {
                if (_MyDivisionEditable != value)
                {
                    if ((double.IsInfinity(value) || double.IsNaN(value)))
                    {
                        return;
                    }
                    _MyDivisionEditable = value;
                    if (MyDivision != null && MyDivision.MyValue != _MyDivisionEditable)
                    {
                        if (!double.IsNaN(_MyDivisionEditable) && !double.IsInfinity(_MyDivisionEditable))
                        {
                            DoublePrePostFormat oldPeriodFormat = MyDivisions.MySelectedItem as DoublePrePostFormat;
                            try
                            {
                                if ((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable)
                                    _MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                                else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable)
                                    _MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                            }
                            catch (Exception ex)
                            {
                                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                            }

                            if (oldPeriodFormat != null)
                                MyDivision =
                                new DoublePrePostFormat()
                                {
                                    MyPostFix = oldPeriodFormat.MyPostFix,
                                    MyPreFix = oldPeriodFormat.MyPreFix,
                                    MyValue = _MyDivisionEditable
                                };
                        }
                    }
                    OnPropertyChanged();
                }
            }
        }

        [NonSerialized]
        private double _MyPositionEditable;

        /// <summary>
        /// Position typed in the UI, with the same NaN and infinity rule. It is clamped to
        /// MinimumPosition..MaximumPosition (window half span while running, 0 to the track end
        /// while paused) and written to MyPosition, where MyPosition_ValueUpdated queues the
        /// update. A value equal to MyPosition is only stored and notified.
        /// </summary>
        public double MyPositionEditable
        {
            get { return _MyPositionEditable; }
            set
            {
                if (_MyPositionEditable != value)
                {
                    if ((double.IsInfinity(value) || double.IsNaN(value)))
                    {
                        return;
                    }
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
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Validation text per property name. Only NaN is reported, and the setters never store
        /// NaN, so both normally return null.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        public string this[string columnName]
        {
            get
            {
                string error = null;

                switch (columnName)
                {
                    case nameof(MyDivisionEditable):
                        if (double.IsNaN(MyDivisionEditable))
                            error = "Divisions are not correct";
                        break;
                    case nameof(MyPositionEditable):
                        if (double.IsNaN(MyPositionEditable))
                            error = "Position Invalid";
                        break;
                    default:
                        break;
                }
                return error;
            }
        }
        #endregion
        /// <summary>
        /// Only zoom-ins are handled: a box with at least one edge inside the old range. The
        /// control's own zoom is undone at once, and the box is applied instead by changing
        /// division and position on a counted pool task, like ChangeAsync. Other zoom events leave
        /// the control's zoom as it is.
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
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }
                    try
                    {
                        ZoomToLocationRunOnAsync(ranges);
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
        }

        /// <summary>
        /// Same lock order as the other RunOnAsync methods.
        /// </summary>
        private void ZoomToLocationRunOnAsync(RealRanges ranges)
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    ZoomToLocationRunInBack(ranges);
                }
            }

        }

        /// <summary>
        /// Records the pre-zoom division and position in a new history entry before changing them,
        /// so UndoZoomX can restore them. For X modes the division becomes the box width in
        /// divisions: 0.5 s/div and a box from 2 to 6 give 0.5 × 0.1 × 4 = 0.2 s/div, clamped.
        /// Every other mode only adjusts channel ranges.
        /// </summary>
        private void ZoomToLocationRunInBack(RealRanges ranges)
        {
            ZoomInternalOperation currentAction = AppResources.MyMainViewModel.ZoomingHistory.GetNewSpatialOperation();
            currentAction.ZoomMode = AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode;
            if (currentAction.ZoomMode == ZoomModeTypes.XAndY || currentAction.ZoomMode == ZoomModeTypes.XOnly)
            {
                double division = MyDivision.MyValue;
                DoublePrePostFormat oldPeriodFormat = MyDivisions.MyItems[0] as DoublePrePostFormat;
                double divValChange = division * 0.1 * (ranges.XMax - ranges.XMin);
                if (currentAction.ZoomMode == ZoomModeTypes.XAndY)
                    AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpatial(ranges.YMin, ranges.YMax, currentAction);
                currentAction.Division1 = division;
                currentAction.Position1 = MyPosition.MyValue;

                divValChange = divValChange > maxPossibleDivision ? maxPossibleDivision : divValChange < minPossibleDivision ? minPossibleDivision : divValChange;
                MyDivision =
                       new DoublePrePostFormat()
                       {
                           MyPostFix = oldPeriodFormat.MyPostFix,
                           MyPreFix = oldPeriodFormat.MyPreFix,
                           MyValue = divValChange
                       };
                // Paused, the position moves to the box centre: centre 4 is one division left of
                // 5, so at 0.5 s/div the position shifts by 0.5 × (2 + 6 − 10) × 0.5 = −0.5 s.
                if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                {
                    MyPosition.MyValue = MyPosition.MyValue + division * (ranges.XMin + ranges.XMax - 10) * 0.5;
                }
            }
            else
            {
                AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpatial(ranges.YMin, ranges.YMax, currentAction);
            }
        }

        /// <summary>
        /// Reverses the parts of the zoom that the entry's mode changed; any other mode does
        /// nothing.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation historyItem)
        {
            switch (historyItem.ZoomMode)
            {
                case ZoomModeTypes.XAndY:
                    UndoZoomX(historyItem);
                    UndoZoomY(historyItem);
                    break;
                case ZoomModeTypes.XOnly:
                    UndoZoomX(historyItem);
                    break;
                case ZoomModeTypes.YOnly:
                    UndoZoomY(historyItem);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Restores the recorded division as a fresh object with the selected item's formatting.
        /// The position is restored only while paused, since only a paused zoom moved it.
        /// </summary>
        private void UndoZoomX(ZoomInternalOperation historyItem)
        {
            DoublePrePostFormat oldPeriodFormat = MyDivisions.MySelectedItem as DoublePrePostFormat;
            MyDivision =
                new DoublePrePostFormat()
                {
                    MyPreFix = oldPeriodFormat.MyPreFix,
                    MyPostFix = oldPeriodFormat.MyPostFix,
                    MyValue = historyItem.Division1
                };
            if (AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered)
                MyPosition.MyValue = historyItem.Position1;
        }

        private void UndoZoomY(ZoomInternalOperation historyItem)
        {
            AppResources.MyMainViewModel.MyChannelManager.UndoZoomSpatial(historyItem);
        }
        #endregion

        #region ZoomingCode

        /// <summary>
        /// Runs both handlers once after subscribing, so the control matches the current zoom
        /// settings without waiting for the first event.
        /// </summary>
        public void SubscribeToZoomabilityChange()
        {
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += ZoomingHistory_IsZoomableChanged;
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += ZoomingHistory_ZoomModeChanged;
            this.ZoomingHistory_IsZoomableChanged(this, null);
            this.ZoomingHistory_ZoomModeChanged(this, null);
        }

        /// <summary>
        /// NoZooming leaves the control's zoom mode unchanged.
        /// </summary>
        private void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
        {
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
            {
                case ZoomModeTypes.XAndY:
                    MyScope.Zooming.Mode = DisplayZoomMode.Rectangular;
                    break;
                case ZoomModeTypes.XOnly:
                    MyScope.Zooming.Mode = DisplayZoomMode.Horizontal;
                    break;
                case ZoomModeTypes.YOnly:
                    MyScope.Zooming.Mode = DisplayZoomMode.Vertical;
                    break;
                case ZoomModeTypes.NoZooming:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Left-button panning and mouse zoom are exclusive: left tracking is on exactly when mouse
        /// zoom is off.
        /// </summary>
        private void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
        {
            MyScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
        }
        #endregion

    }
}
