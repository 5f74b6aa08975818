/*
 * Drives a plot scope's horizontal time base from a division (seconds per division, ten across the
 * screen) and a position that offsets the trigger within that span. Division changes from the
 * list, edit box, drags, zoom, auto-set and zoom undo pass through the MyDivision setter, which
 * syncs the list and runs UpdateDivision at once while isInLockMode is set, else on a thread-pool
 * task. UpdateDivision sets limits and step sizes and updates the axis on the UI dispatcher,
 * raising a flag that a worker thread polls to recompute cursor times for every connected channel.
 * UpdateDataRate builds the division list and first selection, so it runs before members that read
 * MyDivision.
 */
using Ixvotix.PlotLab;
using Online.ApplicationWide;
using Online.Channels;
using Online.Helpers;
using Online.Inputs;
using SharedOnlineAndViewer.Helpers;
using GeneralItems.Classes;
using GeneralItems.Methods;
using GeneralItems.FlagsAndLocks;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Zooming.Helpers;
using SharedOnlineAndViewer.Views;

namespace Online.ScopeSettings
{
    /// <summary>
    /// Most fields carry NonSerialized, so a stored instance keeps little beyond the display flag,
    /// the division and a few range values; DeSerialize reads the display flag and the division
    /// back from such a stored instance into a live one.
    /// </summary>
    [Serializable]
    public class SharedSpatialScope : BindableBase, SharedOnlineAndViewer.Interfaces.IScopeContainer, Zooming.Interfaces.IZoomContainer
    {
        [NonSerialized]
        private AppResources myAppResources;
        /// <summary>
        /// The slider on the scope which shows the trigger level
        /// </summary>
        [NonSerialized]
        public SliderTriggerPoint triggerSliderControl;
        [NonSerialized]
        private WinformHost slider;

        [NonSerialized]
        private bool _IsAreaVisible;

        private DualCursorViewModel _Cursors;

        [NonSerialized]
        private double beforePauseHalfScreen;

        [NonSerialized]
        private AdditionalScopeXAxis myXAxis;

        /// <summary>
        /// Indicates whether the scope area is visible
        /// </summary>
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
        /// Indicates to update cursors
        /// </summary>
        public SingleBoolElement UpdateRequirementForCursors
        {
            get { return _UpdateRequirementForCursors; }
            set { _UpdateRequirementForCursors = value; }
        }

        /// <summary>
        /// Viewmodel of the dual cursors
        /// </summary>
        public DualCursorViewModel Cursors
        {
            get { return _Cursors; }
            set
            {
                _Cursors = value;
                OnPropertyChanged("Cursors");
            }
        }
        /// <summary>
        /// Shared handshake flag. Axis validation sets it to true, UpdateCursors clears it, and the
        /// worker loop in UpdateCursorsThread reads it. The same object is handed to the
        /// DualCursorViewModel built in InitializeCursors.
        /// </summary>
        [NonSerialized]
        private SingleBoolElement _UpdateRequirementForCursors = new SingleBoolElement();

        /// <summary>
        /// 10*division
        /// </summary>
        [NonSerialized]
        public double TimeSpan_Double = 0;
        /// <summary>
        /// TimeSpan_Double/2
        /// </summary>
        [NonSerialized]
        public double HalfTimeSpan_Double = 0;
        /// <summary>
        /// 10*division
        /// </summary>
        [NonSerialized]
        public decimal TimeSpan_Decimal = 0.0M;
        /// <summary>
        /// TimeSpan_Double/2
        /// </summary>
        [NonSerialized]
        public decimal HalfTimeSpan_Decimal = 0.0M;

        /// <summary>
        /// While true, a new MyDivision is applied synchronously on the calling thread; while false
        /// it is queued through ChangeAsync. It starts true and is cleared only at the end of
        /// UpdateDataRate, so the first division selection during setup runs synchronously.
        /// </summary>
        [NonSerialized]
        public bool isInLockMode = true;
        /// <summary>
        /// This needs to known in case rate changes. 
        /// This divsion is supplied after initialization stage.
        /// </summary>
        [NonSerialized]
        private double divisionValue = 0;

        /// <summary>
        /// Cleared only around the programmatic selection in UpdateDivisionRelatives. This stops
        /// MyDivisions_SelectionUpdated from replacing a custom MyDivision value with the list item
        /// that was merely highlighted as nearest.
        /// </summary>
        [NonSerialized]
        private bool shouldDivisionItemRaiseEvent = true;

        /// <summary>
        /// Bounds used to clamp divisions from right-drag, drag-zoom and auto-set. UpdateDataRate
        /// overwrites both with the first and last entries of the list it builds; these defaults
        /// apply only until then.
        /// </summary>
        [NonSerialized]
        private double minPossibleDivision = 0.1;
        [NonSerialized]
        private double maxPossibleDivision = 100;
        /// <summary>
        /// Start and span of the additional X axis as last written by the validate methods.
        /// UpdateCursors reads them on the worker thread to turn cursor points into times.
        /// </summary>
        private double minXValue = 0;
        private double maxXValue = 0;


        #region Buffering
        /// <summary>
        /// One tenth of the current division, set by the MyDivision setter. A left-drag moves the
        /// position by this amount for each xPositionDelta pixels.
        /// </summary>
        [NonSerialized]
        private double positionChange = 0;
        /// <summary>
        /// True between ConvertToPauseMode and ConvertToPlayMode. It selects the pause branches in
        /// UpdateDivision, the position handler, the position commands and drag handling, where the
        /// position is not clamped to the visible span.
        /// </summary>
        [NonSerialized]
        private bool isPausedBuffered = false;
        /// <summary>
        /// Position captured on entering pause. ValidateXAxisPauseRunOnUI shifts the axis start by
        /// the distance from it, and ZeroPositionCommand returns to it while paused.
        /// </summary>
        [NonSerialized]
        private double beforePausePosition = 0;

        #endregion

        #region CursorAndMouseControl

        /// <summary>
        /// Scope channel index last reported by OverChannel. The value -1 means none yet, so the
        /// first report always triggers the search for its channel.
        /// </summary>
        [NonSerialized]
        private int lastSelection = -1;
        [NonSerialized]
        private bool isMouseInside = false;
        /// <summary>
        /// Pixel thresholds for drags, reset to 1 on every press and release. A right-drag
        /// therefore reacts to any movement of at least one pixel.
        /// </summary>
        [NonSerialized]
        private double xDelta = 0;
        [NonSerialized]
        private double yDelta = 0;
        [NonSerialized]
        private double baseXDivision = 1;

        [NonSerialized]
        private bool mouseLeftPressed = false;
        [NonSerialized]
        private bool mouseRightPressed = false;
        [NonSerialized]
        private bool mouseMiddlePressed = false;
        /// <summary>
        /// Kept equal to the negation of the scope's MouseZoom flag in
        /// ZoomingHistory_IsZoomableChanged. A left press is tracked for position dragging only
        /// when the scope's own drag-zoom is off.
        /// </summary>
        [NonSerialized]
        private bool isLeftClickEnabled = false;

        /// <summary>
        /// Position (the editable value) at the moment of a left press. Left-drag offsets are added
        /// to it, so the drag is measured from the press, not accumulated per move.
        /// </summary>
        [NonSerialized]
        private double baseXPosition = 0;
        [NonSerialized]
        private double xPositionDelta = 0;
        [NonSerialized]
        private double yPositionDelta = 0;

        [NonSerialized]
        private Channel mouseOverSelectionChannel;
        /// <summary>
        /// Zoom anchor for right-drags started in pause. pointOfClick is the press location in
        /// scope X units and baseXPositionForDivRef the position that keeps that point fixed as the
        /// division changes.
        /// </summary>
        [NonSerialized]
        private double pointOfClick = 0;
        [NonSerialized]
        private double baseXPositionForDivRef = 0;
        [NonSerialized]
        private bool dragWasStartedInPauseMode = false;

        /// <summary>
        /// Times the gap between right-button presses. Two presses within the system double-click
        /// time undo the last spatial zoom.
        /// </summary>
        [NonSerialized]
        private System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Reference point for drags. Move handlers subtract it from the current mouse location to
        /// get the offset since the press, and the middle-drag handler advances it after each step.
        /// </summary>
        [NonSerialized]
        private Point pressedLocation;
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
        #endregion

        #region ScrollBarDesigner       

        private double _MaxXValue = 20;
        private double _MinXValue = 0;
        private double _SmallChange = 1;
        private double _LargeChange = 1;
        private double _TriggerPoint = 0;

        public double MaxXValue
        {
            get { return _MaxXValue; }
            set
            {
                _MaxXValue = value;
                OnPropertyChanged("MaxXValue");
            }
        }
        public double MinXValue
        {
            get { return _MinXValue; }
            set
            {
                _MinXValue = value;
                OnPropertyChanged("MinXValue");
            }
        }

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

        [NonSerialized]
        private double _AnglePerValue;
        /// <summary>
        /// Set in UpdateDivision to a constant divided by SmallChange. Halving the division halves
        /// SmallChange and so doubles this value.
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

        [NonSerialized]
        private double _MaximumPosition;
        public double MaximumPosition
        {
            get { return _MaximumPosition; }
            set
            {
                _MaximumPosition = value;
                OnPropertyChanged("MaximumPosition");
            }
        }

        [NonSerialized]
        private double _MinimumPosition;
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
        /// Mirrors the value into the position object only when they differ. Because
        /// MyPosition_ValueUpdated writes the position back into TriggerPoint, this check stops the
        /// two from updating each other endlessly. PropertyChanged is raised even when the value is
        /// unchanged.
        /// </summary>
        public double TriggerPoint
        {
            get { return _TriggerPoint; }
            set
            {
                if (_TriggerPoint != value)
                {
                    _TriggerPoint = value;
                    if (_MyPosition.MyValue != value)
                    {
                        _MyPosition.MyValue = value;
                    }
                }
                OnPropertyChanged("TriggerPoint");
            }
        }
        #endregion

        private bool _IsTriggerMoveable;
        /// <summary>
        /// Indicates if trigger position is can be moved. Normally this value is false in non spatial modes. But in force trigger
        /// Mode it is true.
        /// </summary>
        public bool IsTriggerMoveable
        {
            get { return _IsTriggerMoveable; }
            set
            {
                _IsTriggerMoveable = value;
                OnPropertyChanged("IsTriggerMoveable");
            }
        }

        private bool _ShouldAllBeDisplayed;
        /// <summary>
        /// The scope control belongs to the UI dispatcher, so the visibility change runs directly
        /// only on that dispatcher's thread and is otherwise posted there with BeginInvoke, which
        /// returns before it runs.
        /// </summary>
        public bool ShouldAllBeDisplayed
        {
            get { return _ShouldAllBeDisplayed; }
            set
            {
                if (_ShouldAllBeDisplayed != value)
                {
                    _ShouldAllBeDisplayed = value;
                    if (Dispatcher.CurrentDispatcher == AppResources.MyDispatcher) SetScopeVisibilty();
                    else AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(SetScopeVisibilty));
                    OnPropertyChanged("ShouldAllBeDisplayed");
                }
            }
        }

        /// <summary>
        /// Keeps the bound IsAreaVisible and the control's Visible in agreement with
        /// _ShouldAllBeDisplayed. Any exception is written to the error log instead of being
        /// thrown.
        /// </summary>
        private void SetScopeVisibilty()
        {
            try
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
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="myAppResources">Application resources</param>
        public SharedSpatialScope(AppResources myAppResources)
        {
            try
            {
                // Order matters here. InitializeScope creates the control and adds the cursor that
                // InitializeCursors takes as the trigger cursor, and it labels the control at
                // index 0 that InitializeTriggerSlider then replaces. InitializePosition must
                // precede any division update because TriggerPoint writes into _MyPosition.
                // Exceptions are logged and not rethrown, so a failure leaves the rest of the
                // setup undone.
                this.myAppResources = myAppResources;
                InitializeScope();
                // Points at the additional X axis. Its maximum runs in span mode, which is why the
                // validate methods write the full time span as Max, not an end time.
                myXAxis = MyScope.XAxis.AdditionalAxes[0].Axis;
                myXAxis.Max.Mode = MaxAxisMode.Span;
                
                InitializeCursors();
                InitializeTriggerSlider();
                InitializePosition();
                InitializeDivisions();
                InitializeCustomScopeLabels();
                AppResources.MyMainViewModel.MyColorThemeVM.AdjustScopeColors(this._MyScope, true);
                InitializeCommands();
                // Sets up the two-second timer that hides the trigger cursor. The next call starts
                // a background worker that keeps running until the application flags closing.
                InitializeCusrorDispatcherTimer();
                InitializeCusrorValueDispatcherTimer();
                ErrorFileStream.Write("Spatial Scope Created Easily");
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Swaps the first child control of the scope for a hosted trigger-level slider 32 pixels
        /// high, docked to the top. MyScope_SizeChanged keeps the slider as wide as the scope.
        /// </summary>
        private void InitializeTriggerSlider()
        {
            triggerSliderControl = new SliderTriggerPoint();
            triggerSliderControl.DataContext = AppResources.MyMainViewModel;
            MyScope.Controls.RemoveAt(0);
            triggerSliderControl.Height = 32;
            slider = new WinformHost(triggerSliderControl);
            slider.Height = 32;
            slider.Dock = DockStyle.Top;
            MyScope.Controls.Add(slider);
        }

        /// <param name="source"></param>
        public void DeSerialize(SharedSpatialScope source)
        {
            try
            {
                // With no stored instance the scope is shown. Setting ShouldAllBeDisplayed goes
                // through its setter, so the control visibility follows.
                if (source != null) ShouldAllBeDisplayed = source.ShouldAllBeDisplayed;
                else ShouldAllBeDisplayed = true;

                if (source != null && source.MyDivision != null)
                {
                    // Kept only as the target for the next UpdateDataRate, which uses it when
                    // MyDivision is still null to pick the nearest list entry. With no stored
                    // division the target is 0.1 s.
                    divisionValue = source.MyDivision.MyValue;
                }
                else
                {
                    divisionValue = 0.1;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreaseDivisionsCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _DecreaseDivisionsCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _IncreasePositionCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _DecreasePositionCommand;
        [NonSerialized]
        private DelegateCommandManual<object> _ZeroPositionCommand;

        #region Divisions

        /// <summary>
        /// The screen spans ten divisions. For a division of 0.002 s this gives 0.02 s, half-spans
        /// of 0.01 s, and the same figures as decimals for callers needing exact arithmetic.
        /// </summary>
        private void RefreshTimeSpan(double currentDivision)
        {
            TimeSpan_Double = 10 * currentDivision;
            TimeSpan_Decimal = (decimal)TimeSpan_Double;
            HalfTimeSpan_Decimal = (TimeSpan_Decimal / 2);
            HalfTimeSpan_Double = TimeSpan_Double / 2;
        }

        private DoublePrePostFormat _MyDivision;
        /// <summary>
        /// Every division change funnels through here. The setter stores the value, copies it to
        /// the edit box, sets the left-drag step to a tenth of it, and highlights the matching or
        /// nearest list entry before the axis is updated.
        /// </summary>
        public DoublePrePostFormat MyDivision
        {
            get { return _MyDivision; }
            set
            {
                _MyDivision = value;
                // The edit-box setter compares against this new value, finds them equal and does
                // not build another division, so no recursion follows.
                MyDivisionEditable = _MyDivision.MyValue;
                positionChange = MyDivision.MyValue / 10;

                UpdateDivisionRelatives();
                // While locked (setup, UpdateDataRate, auto-set) the update runs on this thread.
                // Otherwise it goes to a thread-pool task that takes the change lock and disables
                // both spatial sides around the update.
                if (isInLockMode) UpdateDivision(); else ChangeAsync(SharedSpatialScopeAsyncCommands.ChaneDivisions);
                OnPropertyChanged("MyDivision");
            }
        }

        /// <summary>
        /// Makes the list reflect the current division. If the division object itself is in the
        /// list nothing changes. An entry with an equal value is selected at once; otherwise the
        /// entry with the smallest absolute difference wins, and ties keep the earlier entry.
        /// Example: entries 0.1, 0.2, 0.5, 1 and a value of 0.3 give differences 0.2, 0.1, 0.2,
        /// 0.7, so 0.2 is selected.
        /// </summary>
        private void UpdateDivisionRelatives()
        {
            if (MyDivision != null)
            {
                double myOnlyDivision = MyDivision.MyValue;
                bool isInList = false;
                double leastDifference = double.PositiveInfinity;
                int leastDifferenceIndex = -1;
                double temporaryValue = 0;
                for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                {
                    // Compares items with ==, so this holds when the division came from the list's
                    // own selection, as in MyDivisions_SelectionUpdated.
                    if (MyDivisions.MyItems[i] == MyDivision)
                    {
                        isInList = true;
                        break;
                    }
                    double val = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;
                    if (val == myOnlyDivision)
                    {
                        leastDifferenceIndex = i;
                        break;
                    }
                    temporaryValue = Math.Abs(val - myOnlyDivision);
                    if (temporaryValue < leastDifference)
                    {
                        leastDifference = temporaryValue;
                        leastDifferenceIndex = i;
                    }
                }

                if (!isInList && MyDivisions.MyItems.Count > 0)
                {
                    // The index stays -1 only if no comparison succeeded, as with a NaN value; the
                    // first entry is then used.
                    if (leastDifferenceIndex < 0) leastDifferenceIndex = 0;
                    // The flag is dropped around the selection so that SelectionUpdated does not
                    // set MyDivision back to the list item, which would lose a custom value such
                    // as one typed in or reached by dragging.
                    shouldDivisionItemRaiseEvent = false;
                    MyDivisions.MyItems[leastDifferenceIndex].IsSelected = true;
                    shouldDivisionItemRaiseEvent = true;
                }
            }
        }

        [NonSerialized]
        private TwoStateSingleSelectableCollection _MyDivisions;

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
        /// The collection is given the UI dispatcher. Its SelectionUpdated event is the path by
        /// which picking an entry in the list becomes a new MyDivision.
        /// </summary>
        private void InitializeDivisions()
        {
            MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDivisions.SelectionUpdated += MyDivisions_SelectionUpdated;
        }

        /// <summary>
        /// Ignores an empty selection and the selections made by UpdateDivisionRelatives while
        /// shouldDivisionItemRaiseEvent is false.
        /// </summary>
        private void MyDivisions_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyDivisions.MySelectedItem != null && shouldDivisionItemRaiseEvent)
                MyDivision = MyDivisions.MySelectedItem as DoublePrePostFormat;
        }

        /// <summary>
        /// Get the smallest division due to time period
        /// This is multiplied by one, two or five and converted into decimal until
        /// we reach exceeded time which is one of multiplications
        /// </summary>
        /// <param name="minDataPeriod">
        /// Min time period between each datum
        /// </param>
        /// <param name="one2FiveIndex">
        /// 0 means it is 1
        /// 1 means it is 2
        /// 2 means it is 5
        /// </param>
        /// <returns></returns>
        private double GetSmallestDivision(decimal minDataPeriod, out int one2FiveIndex)
        {
            // The period is doubled, printed in invariant scientific notation with one decimal,
            // and the exponent is read back to get the power of ten at or below it. Example:
            // 0.0003 becomes 0.0006, printed "6.0E-004"; the text after the sign is "004", the '-'
            // makes it -4, so the result is 0.0001, and because 0.0005 (five times it) is below
            // 0.0006 the out index is 2.
            decimal minDataPeriolTemporary = minDataPeriod * 2;
            string ss = minDataPeriolTemporary.ToString("E1", System.Globalization.CultureInfo.InvariantCulture);
            int index = ss.IndexOf('E');
            string temp = ss.Substring(index + 2);
            double power10 = Double.Parse(temp);
            if (ss[index + 1] == '-') power10 *= -1;
            decimal smallestDivision = (decimal)Math.Pow(10, power10);
            decimal smallestDivisionX2 = smallestDivision * 2;
            decimal smallestDivisionX5 = smallestDivision * 5;
            // The comparisons are strict, so a multiple equal to the doubled period does not
            // count. A period of 0.0001 doubles to 0.0002, giving 0.0001; twice that equals 0.0002
            // and is not below it, so the index is 0.
            if (smallestDivisionX5 < minDataPeriolTemporary) one2FiveIndex = 2;
            else if (smallestDivisionX2 < minDataPeriolTemporary) one2FiveIndex = 1;
            else one2FiveIndex = 0;

            return (double)smallestDivision;

        }

        /// <summary>
        /// Runs on a thread-pool task from ChangeAsync. The shared change lock serializes it with
        /// other queued changes and zooms, and both spatial sides are disabled around the update.
        /// </summary>
        private void UpdateDivisionsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableSpatialBoth();
                UpdateDivision();
                AppResources.EnableSpatialBoth();
            }
        }

        /// <summary>
        /// Derives everything from the current division. For 0.001 s: span 0.01 s, limits ±0.005 s,
        /// small step 0.0001 s, large step 0.001 s. The trigger point is resynced from the position
        /// before the mode-specific part runs.
        /// </summary>
        private void UpdateDivision()
        {

            int selectedIndex = MyDivisions.MySelectedIndex;
            double currentDivision = MyDivision.MyValue;
            RefreshTimeSpan(currentDivision);
            MaxXValue = HalfTimeSpan_Double;
            MinXValue = -MaxXValue;
            SmallChange = currentDivision / 10;
            LargeChange = currentDivision;
            AnglePerValue = AppConstants.anglePerSmallChange / SmallChange;
            TriggerPoint = MyPosition.MyValue;
            // In pause only the axis start is shifted, by the distance moved since pausing, and
            // the position is not clamped. In play the trigger cursor and axis are redrawn and the
            // position is held inside the new limits.
            if (isPausedBuffered)
            {
                ValidateXAxisPauseRunInBack();
            }
            else
            {
                SetCursorPositionRunInBack();
                ValidateXAxisMaxRunInBack();
                MaximumPosition = MaxXValue;
                MinimumPosition = MinXValue;

                // Shrinking the division can leave the position outside the new span. With a
                // position of 0.004 s and a division dropping to 0.0005 s, the limit becomes
                // 0.0025 s and the position is pulled to it.
                if (MyPosition.MyValue > MaxXValue) MyPosition.MyValue = MaxXValue;
                else if (MyPosition.MyValue < MinXValue) MyPosition.MyValue = MinXValue;
            }
        }
        #endregion

        #region Position
        [NonSerialized]
        private DoublePrePostFormat _MyPosition;
        /// <summary>
        /// Assigns and notifies only when a different object is given. Value changes inside the
        /// object are reported through its ValueUpdated event, which InitializePosition subscribes.
        /// </summary>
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

        private void InitializePosition()
        {
            MyPosition = new DoublePrePostFormat() { MyPostFix = "s", MyPreFix = "Pos: ", MyValue = 0 };
            MyPosition.ValueUpdated += MyPosition_ValueUpdated;
        }

        /// <summary>
        /// Every position change ends here, whether from commands, keys, drags, edit box or
        /// TriggerPoint. It keeps the edit box and trigger point in step and briefly shows the
        /// trigger cursor. While paused the axis is also re-validated, because the axis start
        /// depends on the position.
        /// </summary>
        private void MyPosition_ValueUpdated(object sender, EventArgs e)
        {
            double division = MyDivision.MyValue;
            double position = MyPosition.MyValue;
            MyPositionEditable = MyPosition.MyValue;
            if (isPausedBuffered)
            {
                ValidateXAxisPauseRunInBack();
                TriggerPoint = MyPosition.MyValue;
                DisplayTriggerPosition();
            }
            else
            {
                TriggerPoint = MyPosition.MyValue;
                DisplayTriggerPosition();
                SetCursorPositionRunInBack();

            }
        }

        #endregion

        /// <summary>
        /// Initializes for play mode
        /// </summary>
        public void ConvertToPlayMode()
        {
            // UpdateDivision then takes the play branch, restoring limits of half the span on
            // either side and clamping the position. A paused position of 0.02 s with a 0.001 s
            // division comes back as 0.005 s.
            isPausedBuffered = false;
            IsTriggerMoveable = true;
            DisplayTriggerPosition();
            UpdateDivision();
        }

        /// <summary>
        /// Initializes for pause mode
        /// </summary>
        public void ConvertToPauseMode()
        {
            isPausedBuffered = true;
            // Stored before UpdateDivision so the pause axis starts with zero shift. The limits
            // are widened only afterwards, letting the position, and with it the edit box, move
            // anywhere within double range while paused.
            beforePausePosition = MyPosition.MyValue;
            IsTriggerMoveable = false;
            HideTriggerPosition();
            UpdateDivision();
            MaximumPosition = double.MaxValue;
            MinimumPosition = double.MinValue;
        }

        private void SetCursorPositionRunInBack()
        {

            // Dispatcher.FromThread gives no dispatcher for pool or worker threads, so calls from
            // those threads are posted with BeginInvoke and run later. On the UI thread the cursor
            // moves at once.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
            {
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(SetCursorPositionRunOnUI));
            }
            else
            {
                SetCursorPositionRunOnUI();
            }
        }

        [NonSerialized]
        public Ixvotix.PlotLab.ScopeCursor MyTriggerPositionCursor;

        private void InitializeCursors()
        {
            // Takes the last cursor, which is the one InitializeScope added, as the trigger
            // cursor. It cannot be dragged, stays hidden until DisplayTriggerPosition, and is
            // placed against X axis index 1.
            MyTriggerPositionCursor = MyScope.Cursors[MyScope.Cursors.Count - 1];
            MyTriggerPositionCursor.CanDrag = false;
            MyTriggerPositionCursor.Kind = DisplayCursorKind.Arbitrary;
            MyTriggerPositionCursor.Visible = false;
            MyTriggerPositionCursor.XAxisIndex = 1;

            int index = MyScope.Cursors.Count;
            // The count taken just before the call gives the indices of the two cursors it adds:
            // index and index + 1. Both start hidden and fixed and are handed to the cursor view
            // model together with the shared update flag.
            MyScope.Cursors.Add(2);
            MyScope.Cursors[index].CanDrag = false;
            MyScope.Cursors[index].Kind = DisplayCursorKind.Horizontal;
            MyScope.Cursors[index].Visible = false;

            MyScope.Cursors[index + 1].CanDrag = false;
            MyScope.Cursors[index + 1].Kind = DisplayCursorKind.Horizontal;
            MyScope.Cursors[index + 1].Visible = false;
            Cursors = new DualCursorViewModel(_UpdateRequirementForCursors, MyScope.Cursors[index], MyScope.Cursors[index + 1], 10, 0);
        }

        private void SetCursorPositionRunOnUI()
        {
            try
            {
                // Runs on the UI thread. The cursor is placed at the trigger point, which
                // UpdateDivision and the position handler keep equal to the position.
                MyTriggerPositionCursor.Position.X = TriggerPoint;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public void MyScope_CursorChanged(object sender, EventArgs e)
        {
        }

        #region New Vertical Cursor

        [NonSerialized]
        private double _Cursor1Time;
        [NonSerialized]
        private double _Cursor2Time;
        [NonSerialized]
        private double _CursorTimeDiff;

        private void InitializeCusrorDispatcherTimer()
        {
            CursorDisplayTimer = new System.Windows.Threading.DispatcherTimer();
            // Each time the trigger cursor is shown the timer is started, and its tick hides the
            // cursor again about two seconds later.
            CursorDisplayTimer.Interval = new TimeSpan(0, 0, 2);
            CursorDisplayTimer.Tick += CursorDisplayTimer_Tick;
        }

        [NonSerialized]
        private System.Windows.Threading.DispatcherTimer CursorDisplayTimer;

        private void DisplayTriggerPosition()
        {
            // The cursor is shown only when a trigger manager exists and reports it can be set;
            // otherwise only the stored trigger point changes.
            if (AppResources.MyMainViewModel.MyTriggerManager != null && AppResources.MyMainViewModel.MyTriggerManager.IsSetable)
            {
                MyTriggerPositionCursor.Visible = true;
                CursorDisplayTimer.Start();
            }
        }

        private void HideTriggerPosition()
        {
            MyTriggerPositionCursor.Visible = false;
            CursorDisplayTimer.Stop();
        }

        private void CursorDisplayTimer_Tick(object sender, EventArgs e)
        {
            HideTriggerPosition();
        }

        /// <param name="triggerTimeFromStart"></param>
        /// <param name="triggerTimeFromEnd"></param>
        public void GetTriggerTimeLimits(out decimal triggerTimeFromStart, out decimal triggerTimeFromEnd)
        {
            // Splits the visible span around the trigger. With a 0.001 s division the half span is
            // 0.005 s; a position of 0.002 s gives 0.007 s from the start and 0.003 s to the end,
            // and the two always add up to ten divisions.
            decimal timeSpanHalf = (decimal)(10 * MyDivision.MyValue) / 2.0M;
            triggerTimeFromStart = timeSpanHalf + (decimal)MyPosition.MyValue;
            triggerTimeFromEnd = timeSpanHalf - (decimal)MyPosition.MyValue;
        }

        /// <summary>
        /// Time of the first cursor
        /// </summary>
        public double Cursor1Time
        {
            get { return _Cursor1Time; }
            set
            {
                _Cursor1Time = value;
                OnPropertyChanged("Cursor1Time");
            }
        }

        public double Cursor2Time
        {
            get { return _Cursor2Time; }
            set
            {
                _Cursor2Time = value;
                OnPropertyChanged("Cursor2Time");
            }
        }

        /// <summary>
        /// Time difference between the cursors
        /// </summary>
        public double CursorTimeDiff
        {
            get { return _CursorTimeDiff; }
            set
            {
                _CursorTimeDiff = value;
                OnPropertyChanged("CursorTimeDiff");
            }
        }
        #endregion

        private void InitializeCusrorValueDispatcherTimer()
        {
            // Lowest priority keeps the cursor readout from competing with drawing. The thread
            // ends only when the application closing flag is seen, checked every half second.
            System.Threading.Thread myThread = new System.Threading.Thread(UpdateCursorsThread);
            myThread.Priority = System.Threading.ThreadPriority.Lowest;
            myThread.Start();
        }

        private void UpdateCursorsThread()
        {

            while (!AppFlagsAndLocks.IsAppClosing)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    // Holds the spatial display lock so the readout never runs during a zoom,
                    // which takes the same lock. Work happens only while the spatial display is
                    // active, something has flagged a change and the cursors are not off. An
                    // exception is logged and the loop goes on.
                    if (AppFlagsAndLocks.IsSpatialDisplayActive && _UpdateRequirementForCursors.Value && Cursors.CurrentMode != CursorModes.Off)
                    {
                        try
                        {
                            UpdateCursors();
                        }
                        catch (Exception e)
                        {
                            ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                        }
                    }

                }
                System.Threading.Thread.Sleep(500);
            }
        }

        private void UpdateCursors()
        {

            // The flag is cleared before reading, so an axis change that sets it during this pass
            // causes one more pass on the next loop.
            _UpdateRequirementForCursors.Value = false;
            //No point to command at cursors because they are just on the scope it does not measure stopwatch things
            //It is very instantanious value measurement
            double start = minXValue;
            double end = maxXValue;
            double cursor1 = Cursors.Cursor1.CursorPoint;
            double cursor2 = Cursors.Cursor2.CursorPoint;
            double cursor1Time = cursor1 * end / 10 + start;
            double cursor2Time = cursor2 * end / 10 + start;
            // A cursor point is taken in divisions from the left edge: with the axis starting at
            // -0.005 s, a 0.001 s division and a point of 3, the time is -0.002 s. The difference
            // is second minus first and can be negative.
            Cursors.Cursor1.CursorTime = minXValue + MyDivision.MyValue * cursor1;
            Cursors.Cursor2.CursorTime = minXValue + MyDivision.MyValue * cursor2;
            Cursors.Difference = Cursors.Cursor2.CursorTime - Cursors.Cursor1.CursorTime;
            // Each connected channel gets both times so it can update its own readout at those
            // instants.
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
                AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].UpdateSpatialCursors(Cursors.Cursor1.CursorTime, Cursors.Cursor2.CursorTime);
        }

        /// <summary>
        /// Same condition as the worker loop, but without the display lock and without checking
        /// whether the spatial display is active.
        /// </summary>
        private void updateCursorValuesTimer_Tick(object sender, EventArgs e)
        {
            if (_UpdateRequirementForCursors.Value && Cursors.CurrentMode != CursorModes.Off)
            {
                UpdateCursors();
            }
        }

        private void SetCursorType()
        {

        }

        private void MyScope_OverChannel(object Sender, OverChannelEventArgs Args)
        {
            try
            {
                // Searches only when the hovered channel index changes. Scope indices start at
                // zero while MyChannelIndex starts at one, hence the minus one. If no connected
                // channel matches, the previous channel is kept.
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
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        private void MyScope_MouseClick(object sender, EventArgs e)
        {

            try
            {
                isMouseInside = true;
                
                if (mouseOverSelectionChannel != null)
                {
                    // The hovered channel is selected only if it is still connected. Its group is
                    // then marked as temporarily selected.
                    if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Contains(mouseOverSelectionChannel))
                    {
                        AppResources.MyMainViewModel.MyChannelManager.SelectedChannel = mouseOverSelectionChannel;
                        AppResources.MyMainViewModel.MyChannelManager.SelectedChannel.MyChannelGroup.IsTemporarySelected = true;
                    }
                }
                // A click also selects the first entry of the scope type list, whether or not a
                // channel was hit.
                AppResources.MyMainViewModel.TypeOfScopes.MyItems[0].IsSelectedItem = true;

            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }

        }

        private void MyScope_LeaveChannel(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Gives feedback about the event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyScope_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {

        }

        private void MyScope_MouseLeave(object sender, EventArgs e)
        {
             MouseLeave();
        }

        /// <summary>
        /// Public so callers can reset the state too. Releases happening outside the scope never
        /// reach it, so all button flags are cleared here to avoid a drag that stays stuck.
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
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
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
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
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
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        private void MyScope_DataToolTip(object Sender, DataToolTipEventArgs Args)
        {
            try
            {
                Args.Text = Args.Text;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e.Message);
            }
        }

        private void MyScope_MouseWheel(object sender, MouseEventArgs e)
        {
            if (isMouseInside)
            {
                try
                {
                    // The wheel event can arrive after the pointer has left the client area; in
                    // that case it is treated as a leave and nothing moves.
                    if (this.MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
                    {
                        Channel selected = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                        if (selected != null)
                        {
                            // Wheel steps are ignored during any drag. Otherwise each notch steps
                            // the selected channel's own spatial scope position up or down through
                            // its commands.
                            if (mouseLeftPressed || mouseRightPressed || mouseMiddlePressed) return;
                            if (e.Delta > 0) selected.MySpatialScope.IncreasePositionCommand.Execute(null);
                            else selected.MySpatialScope.DecreasePositionCommand.Execute(null);
                        }
                    }
                    else
                    {
                        MouseLeave();
                    }
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
                }
            }
        }

        private void SetXAxisDragZoomReferences(double pointOfClick)
        {
            // The division at the press is the base the right-drag multiplies. The position anchor
            // is stored only in pause, because only there does a division change also move the
            // position.
            baseXDivision = MyDivision.MyValue;
            //1)Because if the drag zoom references will be set in non pause mode there will be no difference between setting
            //it here or in MouseMoveLeftRightPressed();
            //2)These drag zoom settings have nothing with what is displayed on scope as position of the trigger.
            // They just drag zoom settings so they can be available all the time. Not just in pause
            //However zoom to cursor will be done just in pause mode and in Pause Mode Drag ZoomReferences are always set 
            //at the   mouse clickdown.
            if (isPausedBuffered)
            {
                this.pointOfClick = pointOfClick;
                // Chosen so the point under the mouse keeps its time as the division changes. With
                // position 0, division 0.001 and a click at 2.5, the anchor is 0.0025; at division
                // 0.002 the drag sets the position to 0.0025 - 0.005 = -0.0025.
                baseXPositionForDivRef = MyPosition.MyValue - baseXDivision * (-pointOfClick);
                dragWasStartedInPauseMode = true;
            }
            else dragWasStartedInPauseMode = false;
        }

        private void MyScope_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // The flag for a released button is cleared first, so the branches below only see
                // buttons still held. Releasing one button of a two-button drag re-bases the other
                // drag at this point.
                if (!isLeftClickEnabled) mouseLeftPressed = false;
                else if (e.Button == MouseButtons.Left && isLeftClickEnabled) mouseLeftPressed = false;
                if (e.Button == MouseButtons.Right) mouseRightPressed = false;
                else if (e.Button == MouseButtons.Middle) mouseMiddlePressed = false;

                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                // Pixel to scope units. Y gives +5 at the top of the data area and -5 at the
                // bottom. X is mirrored: +5 at the left and -5 at the right, so a point a quarter
                // across gives 2.5.
                double pressedDevicePositionY = pressedLocation.Y - this.MyScope.DataView.Top;
                double relativeDevicePositionY = (0.5 - pressedDevicePositionY / this.MyScope.DataView.Height);
                double scopeY = relativeDevicePositionY * 10;
                double pressedDevicePositionX = pressedLocation.X - this.MyScope.DataView.Left;
                double relativeDevicePositionX = (0.5 - pressedDevicePositionX / this.MyScope.DataView.Width);
                double scopeX = relativeDevicePositionX * 10;

                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpatial(scopeY);
                    SetXAxisDragZoomReferences(scopeX);
                }

                else if (mouseLeftPressed)
                {
                    // Pixels per left-drag step after a release, taken from the whole control
                    // size.
                    xPositionDelta = MyScope.Width/10;
                    yPositionDelta = MyScope.Height/10;          
                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpatialPosition();
                    baseXPosition = MyPositionEditable;
                }

                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(scopeX);
                    Channel selected = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (selected != null && selected.MySpatialScope != null) selected.MySpatialScope.SetPressedTimeDivision(scopeY);
                }
                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        private void MyScope_MouseDown(object sender, MouseEventArgs e)
        {

            try
            {
                isMouseInside = true;
                if (!isLeftClickEnabled) mouseLeftPressed = false;
                else if (e.Button == MouseButtons.Left && isLeftClickEnabled) mouseLeftPressed = true;
                if (e.Button == MouseButtons.Right)
                {
                    mouseRightPressed = true;
                    // Reads and resets the timer on every right press. A gap within the system
                    // double-click time undoes the last zoom and leaves the timer stopped, so a
                    // third quick press starts a new pair instead of undoing again. A zero
                    // reading, such as the first press after a reset, never counts.
                    sw.Stop();
                    int doubleClickTime = System.Windows.Forms.SystemInformation.DoubleClickTime;
                    // Capped at Int32.MaxValue so a long gap since the last right press cannot
                    // overflow the cast.
                    int elapsedMilliseconds = sw.Elapsed.TotalMilliseconds > Int32.MaxValue ? Int32.MaxValue : (Int32)sw.Elapsed.TotalMilliseconds;
                    sw.Reset();
                    if (elapsedMilliseconds <= doubleClickTime && elapsedMilliseconds>0) AppResources.MyMainViewModel.ZoomingHistory.UndoLastSpatialZoomAsync();
                    else sw.Start();
                    // Any right press sets the zoom mode to none.
                    AppResources.MyMainViewModel.ZoomingHistory.SelectZoomNone();
                }
                else if (e.Button == MouseButtons.Middle) mouseMiddlePressed = true;
                //Set As MouseDown
                pressedLocation = e.Location;
                xDelta = 1;
                yDelta = 1;
                double clickedDevicePositionY = e.Location.Y - this.MyScope.DataView.Top;
                double relativeDevicePositionY = (0.5 - clickedDevicePositionY / this.MyScope.DataView.Height);
                double scopeY = relativeDevicePositionY * 10;
                double clickedDevicePositionX = e.Location.X - this.MyScope.DataView.Left;
                double relativeDevicePositionX = (0.5 - clickedDevicePositionX / this.MyScope.DataView.Width);
                double scopeX = relativeDevicePositionX * 10;

                if (mouseLeftPressed && mouseRightPressed)
                {
                    AppResources.MyMainViewModel.MyChannelManager.SetPressedTimeDivisionsSpatial(scopeY);
                    SetXAxisDragZoomReferences(scopeX);
                }

                else if (mouseLeftPressed)
                {
                    // A hundredth of the data area per left-drag step: on an 800-pixel wide view,
                    // moving 8 pixels shifts the position by a tenth of a division.
                    xPositionDelta = MyScope.DataView.Width / 100;
                    yPositionDelta = MyScope.DataView.Height / 100;          
                    // Both-button presses set vertical references for all channels and the
                    // horizontal zoom anchor. A left press snapshots the channels' vertical
                    // positions and the time position. A right press sets the horizontal anchor
                    // and the selected channel's vertical division reference.
                    AppResources.MyMainViewModel.MyChannelManager.SetAllChannelsSpatialPosition();
                    baseXPosition = MyPositionEditable;
                }

                else if (mouseRightPressed)
                {
                    SetXAxisDragZoomReferences(scopeX);
                    Channel selected = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
                    if (selected != null && selected.MySpatialScope!=null )selected.MySpatialScope.SetPressedTimeDivision(scopeY);
                }
                SetCursorType();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        //Mouse Events of Scope are not received when mouse goes outside the scope
        public void ReleaseAllButtons()
        {
             // Called from outside because mouse events stop once the pointer leaves. Flags are
             // cleared only when the pointer is really outside the client area.
             if (!MyScope.ClientRectangle.Contains(MyScope.PointToClient(Cursor.Position)))
            {
                mouseLeftPressed = false;
                mouseRightPressed = false;
                mouseMiddlePressed = false;
                SetCursorType();
            }
        }

        private void MyScope_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // Moves are ignored unless a press or enter marked the mouse as inside. Left and
                // right together go to per-channel vertical scaling, left alone to panning, right
                // alone to zooming by drag.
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
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

       public void MouseMoveMiddlePressed(int deltaX, int deltaY)
        {
            // Only horizontal movement is used; the vertical offset is forced to zero. Once the
            // offset reaches the threshold the position steps once in that direction, and the
            // reference point moves to the current location so the next step measures from here.
            deltaX -= pressedLocation.X;
            deltaY = 0;//0 to avoid y change
            Channel selected = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            if (Math.Abs(deltaX) >= moveMinDeltaXPosition)
            {
                // Floor of the offset in thresholds; only its sign matters on the X branch.
                int sign = (int)Math.Floor(deltaX / moveMinDeltaXPosition);
                pressedLocation.X += deltaX;
                if (_IncreasePositionCommand.CanExecute(null))
                {
                    if (sign > 0) IncreasePositionCommand.Execute(null); else DecreasePositionCommand.Execute(null);
                }
            }
            if (Math.Abs(deltaY) >= moveMinDeltaYPosition && selected != null)
            {
                int sign = (int)Math.Floor(deltaY / moveMinDeltaYPosition);
                pressedLocation.Y += deltaY;
                if (selected.MySpatialScope.IncreasePositionCommand.CanExecute(null))
                {
                    if (sign < 0) selected.MySpatialScope.IncreasePositionCommand.Execute(sign); else selected.MySpatialScope.DecreasePositionCommand.Execute(-sign);
                }
            }
        }

        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void MouseMoveRightPressed(int deltaX, int deltaY)
        {
            // Offsets are measured from the press, not from the previous move, so the division is
            // recomputed from the base each time instead of compounding.
            deltaX -= pressedLocation.X;
            deltaY -= pressedLocation.Y;
            

            if (Math.Abs(deltaX) >= xDelta)
            {
                // Exponential scaling by 0.5% per pixel. With a base of 0.001 s, 100 pixels to the
                // right gives about 0.00165 s and 100 to the left about 0.00061 s. The result is
                // clamped to the range UpdateDataRate set and is not snapped to a list entry.
                double division  = baseXDivision * Math.Pow(1.005,
                    deltaX / xDelta);

                if (division < minPossibleDivision) division = minPossibleDivision;
                else if (division > maxPossibleDivision) division = maxPossibleDivision;

                // The first list entry supplies only the prefix and postfix text. A new object is
                // built only when the value changes, since each assignment runs a full division
                // update.
                DoublePrePostFormat clone = MyDivisions.MyItems[0] as DoublePrePostFormat;
                if (MyDivision.MyValue != division)
                {
                    MyDivision = new DoublePrePostFormat { MyPostFix = clone.MyPostFix,
                        MyPreFix = clone.MyPreFix, MyValue = division };                   
                }
                // Anchored position correction applies only when the drag began in pause and pause
                // is still on; otherwise the position is left to UpdateDivision's clamping.
                if(dragWasStartedInPauseMode)
                {
                    if(isPausedBuffered)
                    {
                        MyPosition.MyValue = division * (-pointOfClick) + baseXPositionForDivRef;
                    }
                }
            }

            Channel selected = AppResources.MyMainViewModel.MyChannelManager.SelectedChannel;
            // The vertical part scales the selected channel's own spatial scope division, using
            // the one-pixel threshold.
            if (Math.Abs(deltaY) >= yDelta && selected!=null && selected.MySpatialScope!=null)
            {
                selected.MySpatialScope.ChangeDivision(deltaY, yDelta);
            }
        }

        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void MouseMoveLeftPressed(int deltaX, int deltaY)
        {
            deltaY -= pressedLocation.Y;
            deltaX -= pressedLocation.X;
            // Vertical offset in drag steps shifts every channel's spatial vertical position at
            // once.
            AppResources.MyMainViewModel.MyChannelManager.IncreasePositionSpatialAllChannels(deltaY / yPositionDelta);
            // In pause the time position follows the drag freely. In play it moves only when the
            // trigger can be set, and is clamped to the current limits of half a span on either
            // side of zero.
            if (isPausedBuffered) MyPosition.MyValue = baseXPosition + (deltaX / xPositionDelta) * positionChange;           
            else if (AppResources.MyMainViewModel.MyTriggerManager.IsSetable) //non buffered scrolling i.e at normal display operation when no pause is pressed or firced by software. Range of voltage cant be infinite.
            {
                double target = (baseXPosition + (deltaX / xPositionDelta) * positionChange);
                MyPosition.MyValue = target >= MaximumPosition ? MaximumPosition : target <= MinimumPosition ? MinimumPosition : target;
            }
        }

        /// <param name="deltaX"></param>
        /// <param name="deltaY"></param>
        public void MouseMoveLeftRightPressed(int deltaX, int deltaY)
        {
            // Only the vertical offset from the press is passed on, scaling all channels'
            // divisions together; horizontal movement has no effect in this mode.
            if (Math.Abs(deltaY) >= yDelta)
            {
                deltaY -= pressedLocation.Y;
                AppResources.MyMainViewModel.MyChannelManager.ChangeDivisionsSpatial(deltaY, yDelta);
            }

        }
        /// <summary>
        /// Custom scope cursor label. Scope Time Value
        /// </summary>
        [NonSerialized]
        private DoublePrePostFormat myScopeLabelX;
        /// <summary>
        /// Custom scope cursor label. Scope Y Value
        /// </summary>
        [NonSerialized]
        private DoublePrePostFormat myScopeLabelY;

        private void InitializeCustomScopeLabels()
        {
            // Reused for every hover label so formatting does not allocate new objects on each
            // mouse move.
            myScopeLabelX = new DoublePrePostFormat() { MyPostFix = "s, ", MyPreFix = "time: ", MyValue = 0 };
            myScopeLabelY = new DoublePrePostFormat() { MyPostFix = "A", MyPreFix = "Value: ", MyValue = 0 };
        }

        /// <summary>
        /// Formats scope Custom Labe
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        private void MyScope_CustomMouseHitLabel(object Sender, CustomMouseLabelEventArgs Args)
        {
            try
            {

                myScopeLabelX.MyValue = Args.XValue;
                string units = string.Empty;
                if(mouseOverSelectionChannel!=null)
                {
                    // Units come from the hovered channel only when it is an input; otherwise the
                    // value is shown without a unit.
                    if (mouseOverSelectionChannel is Input) units = (mouseOverSelectionChannel as Input).MyUnits;
                }
                myScopeLabelY.MyPostFix = units;
                myScopeLabelY.MyValue = Args.YValue;
                // Two lines are produced, time above value, each formatted through the shared
                // helper with 3 as its numeric argument.
                Args.AxisLabel = GenericMethods.FormatDoublePrePostFormat(myScopeLabelX, 3)
+ Environment.NewLine + GenericMethods.FormatDoublePrePostFormat(myScopeLabelY, 3);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void MyScope_MouseDoubleClick(object sender, EventArgs e)
        {
            // Flips the application-wide pause state; the pause and play conversions above are
            // driven from there.
            AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = !AppResources.MyMainViewModel.MyPauseViewModel.IsPaused;
        }

       private void MyScope_SizeChanged(object sender, EventArgs e)
        {
            // Keeps the hosted trigger slider the full width of the scope.
            this.slider.Width = this.MyScope.Size.Width;
        }

        [NonSerialized]
        private Ixvotix.PlotLab.Scope _MyScope;
        public Ixvotix.PlotLab.Scope MyScope
        {
            get { return _MyScope; }
            set
            {
                _MyScope = value;
            }
        }

        private void InitializeScope()
        {       
            // Builds the control hidden; it becomes visible only through ShouldAllBeDisplayed. It
            // is registered for channel width handling and published as the application's invoke
            // scope.
            MyScope = new Ixvotix.PlotLab.Scope();

            AppResources.MyMainViewModel.ChannelWidthVM.RegisterScope(_MyScope);
            MyScope.Legend.Visible = true;
            AppResources.MyInvokeScope = MyScope;
            MyScope.Visible = false;
            IxvotixMethods.InitializeScopeWithXAndYand1AddX(MyScope, AppConstants.NoOfXAxisBoxes, AppConstants.NoOfYAxisBoxes);


           (MyScope.Controls[0] as Label).Text = "Oscilloscope";
            myXAxis = MyScope.XAxis.AdditionalAxes[0].Axis;
            myXAxis.Max.Mode = MaxAxisMode.Span;

            // This extra cursor becomes the trigger cursor because InitializeCursors takes the
            // last cursor in the list.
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
            // The control's built-in mouse, wheel and keyboard zooming start off, so this class's
            // handlers own those inputs. SubscribeToZoomabilityChange later turns mouse zoom on or
            // off to match the zoom history.
            MyScope.Zooming.MouseZoom = false;
            MyScope.Zooming.MouseWheelEnabled = false;
            MyScope.Zooming.KeyboardZoom = false;
            MyScope.ShowFocus = false;

            MyScope.Zooming.HoldOnZoom = false;
            MyScope.Zooming.HoldWhileZooming = false;
            MyScope.ZoomChanged += MyScope_ZoomChanged;
            this.MyScope.PreviewKeyDown += MyScope_PreviewKeyDown;
        }

        private void MyScope_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Marking the key as input stops arrow keys from moving focus away. Up and Down move
            // all channels vertically, Left and Right step the time position, and any other key is
            // handed back.
            e.IsInputKey = true;
            if (e.KeyData == Keys.Up) AppResources.MyMainViewModel.MyChannelManager.IncreasePositionAllSpatial();
            else if (e.KeyData == Keys.Down) AppResources.MyMainViewModel.MyChannelManager.DecreasePositionAllSpatial();
            else if (e.KeyData == Keys.Left) DecreasePositionCommand.Execute(null);
            else if (e.KeyData == Keys.Right) IncreasePositionCommand.Execute(null);
            else e.IsInputKey = false;
        }

        private void ValidateXAxisMaxRunInBack()
        {

            // Same dispatcher check as SetCursorPositionRunInBack; work from pool threads is
            // posted and finishes later.
            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
            {
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateXAxisMaxRunOnUI));
            }
            else
            {
                ValidateXAxisMaxRunOnUI();
            }


        }

        private void ValidateXAxisMaxRunOnUI()
        {

            try
            {
                // The axis starts half a span left of zero and covers the full span, so for a
                // 0.001 s division it runs from -0.005 s to +0.005 s. Raising the cursor flag
                // makes the worker recompute cursor times for the new range.
                minXValue = -this.HalfTimeSpan_Double;
                maxXValue = this.TimeSpan_Double;
                myXAxis.Min.Value = minXValue;
                myXAxis.Min.DataValue = myXAxis.Min.Value;
                myXAxis.Max.Value = maxXValue;
                myXAxis.Max.DataValue = myXAxis.Max.Value;
                _UpdateRequirementForCursors.Value = true;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private void ValidateXAxisPauseRunInBack()
        {

            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
            {
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateXAxisPauseRunOnUI));
            }
            else
            {
                ValidateXAxisPauseRunOnUI();
            }
        }

        private void ValidateXAxisPauseRunOnUI()
        {
            try
            {
                // While paused the window slides by the distance the position moved. With a 0.001
                // s division, pausing at 0 and moving to 0.002 s gives a start of -0.007 s and a
                // view up to -0.002 s plus... the span of 0.01 s, that is +0.003 s.
                double diff = beforePausePosition - MyPosition.MyValue;
                minXValue = diff - HalfTimeSpan_Double;
                maxXValue = TimeSpan_Double;
                myXAxis.Min.Value = minXValue;
                myXAxis.Min.DataValue = myXAxis.Min.Value;
                myXAxis.Max.Value = TimeSpan_Double;
                myXAxis.Max.DataValue = myXAxis.Max.Value;
                _UpdateRequirementForCursors.Value = true;
            }
            catch(Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private delegate void EmptyDelegate();

        /// <summary>
        /// Updates data rate
        /// </summary>
        /// <param name="minDataPeriod"></param>
        public void UpdateDataRate(decimal minDataPeriod)
        {
            // Holds lock mode so the selection below applies the division synchronously. The
            // rebuilt list is what the increase and decrease commands, the edit-box clamps and
            // zoom undo read.
            isInLockMode = true;
            // Target for the nearest match: the live division if there is one, else the value
            // saved by DeSerialize.
            double selectedDivision = divisionValue;
            if (MyDivision != null) selectedDivision = MyDivision.MyValue;
            MyDivisions.Clear();
            int one2FiveIndex;

            // The list starts at the power of ten found for the data period, which also becomes
            // the lower bound for drag, zoom and auto-set clamping.
            double smallestDiv = GetSmallestDivision(minDataPeriod, out one2FiveIndex);
            double difference = Math.Abs(smallestDiv - selectedDivision);
            int nearestIndex = 0;
            int itemIndex = 0;
            double division = smallestDiv;
            minPossibleDivision = smallestDiv;
            // Entries after the first are the smallest division times successive multiplier table
            // entries, starting just after the index GetSmallestDivision returned. The list stops
            // at the maximum seconds per division or at the end of the table.
            while (division <= AppConstants.MaxXAxisSecondsPerDivision && one2FiveIndex < AppConstants.SecondsAndHzMultipliers.Length)
            {

                MyDivisions.AddItem(new
                    DoublePrePostFormat()
                    { MyPostFix = "s / Div", MyPreFix = "Divs: ", MyValue = division });
                // Strict comparison keeps the earliest entry on a tie, and the first entry wins
                // when no later one is closer.
                if (Math.Abs(division - selectedDivision) < difference)
                {
                    difference = Math.Abs(division - selectedDivision);
                    nearestIndex = itemIndex;
                }
                // The last entry added becomes the upper clamp for drags, zoom and auto-set.
                maxPossibleDivision = division;
                itemIndex++;
                if (one2FiveIndex + 1 < AppConstants.SecondsAndHzMultipliers.Length)
                {
                    one2FiveIndex++;
                    division = smallestDiv * AppConstants.SecondsAndHzMultipliers[one2FiveIndex];
                }
                else break;
            }
            // Selecting the nearest entry raises SelectionUpdated, which sets MyDivision and, with
            // lock mode on, runs UpdateDivision before lock mode is released.
            MyDivisions.MyItems[nearestIndex].IsSelected = true;
            isInLockMode = false;
        }

        public void ChangeAsync(SharedSpatialScopeAsyncCommands command)
        {
            // Fire and forget: the task is not awaited. The shared counter reports how many
            // changes are still queued; it is raised and lowered under its own lock, and the
            // decrement sits in finally so it stays balanced on error.
            Task task = Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    //Create very simple cases and we do not care if one is skipped and processed just once at the end
                    switch (command)
                    {
                        case SharedSpatialScopeAsyncCommands.ChaneDivisions:
                            UpdateDivisionsRunOnAsync();
                            break;
                        default:
                            break;
                    }
                }
                catch (TaskCanceledException) { }
                catch (Exception e) { ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e); }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });


        }

        public void SelectDivisionsOnAutoSet(double period)
        {
            isInLockMode = true;
            // Two signal periods across the ten divisions: a period of 0.02 s gives 0.004 s per
            // division. The value is clamped to the list range but not snapped to an entry;
            // UpdateDivisionRelatives only highlights the nearest one.
            double newDivision = period * 2 / 10;

            newDivision = newDivision > maxPossibleDivision ? maxPossibleDivision : newDivision < minPossibleDivision ? minPossibleDivision : newDivision;
            MyDivision = new DoublePrePostFormat { MyPostFix = "s / Div", MyPreFix = "Divs: ", MyValue = newDivision };
            isInLockMode = false;
            
        }

        #region Error
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Validation lookup by property name for the two edit boxes; a NaN value yields its
        /// message and all other names yield null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string result = null;
                if (columnName == "MyDivisionEditable")
                {
                    if (double.IsNaN(MyDivisionEditable))
                        result = "Divisions are not correct";
                }
                else if (columnName == "MyPositionEditable")
                {
                    if (double.IsNaN(MyPositionEditable)) result = "Position Invalid";
                }

                return result;
            }
        }
        #endregion

        #region ZoomImplementation
        private void ZoomToLocationAsync(ZoomChangedEventArgs Args)
        {
            RealRanges realRanges = new RealRanges();
            realRanges.XMax = Args.ZoomValues.XMax;
            realRanges.XMin = Args.ZoomValues.XMin;
            realRanges.XOldMax = Args.ZoomValues.XOldMax;
            realRanges.XOldMin = Args.ZoomValues.XOldMin;

            realRanges.YMax = Args.ZoomValues.YMax;
            realRanges.YMin = Args.ZoomValues.YMin;
            realRanges.YOldMax = Args.ZoomValues.YOldMax;
            realRanges.YOldMin = Args.ZoomValues.YOldMin;



            // Only zoom-ins are handled: any edge moving inward counts. Old X 0 to 10 and new 2 to
            // 5 qualifies because 5 is below 10; a range that grew or stayed the same is ignored.
            if ((realRanges.XMax < realRanges.XOldMax) || (realRanges.XMin > realRanges.XOldMin) || realRanges.YMax < realRanges.YOldMax || realRanges.YMin > realRanges.YOldMin)
            {
                // The control's own zoom is reverted at once, so the axes stay set only by
                // division and position; the requested range is then applied on a pool task with
                // the same queued counter as ChangeAsync.
                MyScope.UndoZoom();
                Task task = Task.Run(() =>
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }
                    try
                    {
                        ZoomToLocationRunOnAsync(realRanges);
                    }
                    catch (TaskCanceledException) { }
                    catch (Exception e) { ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e); }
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
        /// Drag zooming for the X and Y values
        /// </summary>
        /// <param name="ranges"></param>
        private void ZoomToLocationRunOnAsync(RealRanges ranges)
        {

            // Takes the change lock before the display lock, which also blocks the cursor worker
            // during the zoom. Code taking both needs the same order to avoid deadlock.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpatialDisplay)
                {
                    ZoomToLocationRunInBack(ranges);
                }
            }
        }

        private void ZoomToLocationRunInBack(RealRanges ranges)
        {
            ZoomInternalOperation historyItem = AppResources.MyMainViewModel.ZoomingHistory.GetNewSpatialOperation();
            historyItem.ZoomMode = AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode;

            
            if (historyItem.ZoomMode == Zooming.Enums.ZoomModeTypes.Horizontal || historyItem.ZoomMode == Zooming.Enums.ZoomModeTypes.Both)
            {
                double oldDivision = MyDivision.MyValue;
                DoublePrePostFormat clone = MyDivisions.MyItems[0] as DoublePrePostFormat;
                // Scales the old division by the zoomed width over ten: old 0.001 s with a width
                // of 2.5 gives 0.00025 s, later clamped to the list range.
                double newDivision = oldDivision * 0.1 * (ranges.XMax - ranges.XMin);
                if (historyItem.ZoomMode == Zooming.Enums.ZoomModeTypes.Both)
                    AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpatial(ranges.YMin, ranges.YMax, historyItem);

                // The old division and position are stored in the history item before the new
                // division is applied, for UndoZoom to read.
                historyItem.Division1 = oldDivision;
                historyItem.Position1 = MyPosition.MyValue;

                newDivision = newDivision > maxPossibleDivision ? maxPossibleDivision : newDivision < minPossibleDivision ? minPossibleDivision : newDivision;
                MyDivision = new DoublePrePostFormat { MyPostFix = clone.MyPostFix, MyPreFix=clone.MyPreFix, MyValue = newDivision };
            }
            else AppResources.MyMainViewModel.MyChannelManager.AdjustForZoomRegionSpatial(ranges.YMin, ranges.YMax, historyItem);

        }
         
        #endregion

        #region UndoZoom
        /// <summary>
        /// Implements unddi zoom
        /// </summary>
        /// <param name="historyItem"></param>
        public void UndoZoom(ZoomInternalOperation historyItem)
        {
            // Dispatches on the mode recorded at zoom time, not the current mode. An item with
            // mode None changes nothing.
            switch (historyItem.ZoomMode)
            {
                case Zooming.Enums.ZoomModeTypes.Both:
                    UndoZoomX(historyItem);
                    UndoZoomY(historyItem);
                    break;
                case Zooming.Enums.ZoomModeTypes.Horizontal:
                    UndoZoomX(historyItem);
                    break;
                case Zooming.Enums.ZoomModeTypes.Vertical:
                    UndoZoomY(historyItem);
                    break;
            }
        }

        /// <summary>
        /// Undo zoom on X axis
        /// </summary>
        /// <param name="historyItem"></param>
        private void UndoZoomX(ZoomInternalOperation historyItem)
        {

            // Only the division is restored here, reusing the selected entry's text, and it goes
            // through the normal MyDivision path.
            DoublePrePostFormat clone = MyDivisions.MySelectedItem as DoublePrePostFormat;
            MyDivision = new DoublePrePostFormat 
            { 
                MyPreFix = clone.MyPreFix, 
                MyPostFix = clone.MyPostFix, 
                MyValue = historyItem.Division1 
            };
        }

        /// <summary>
        /// Undo zoom on Y axis
        /// </summary>
        /// <param name="historyItem"></param>
        private void UndoZoomY(ZoomInternalOperation historyItem)
        {
            AppResources.MyMainViewModel.MyChannelManager.UndoZoomSpatial(historyItem);
        }
        #endregion

        #region ZoomingHistory

        public void SubscribeToZoomabilityChange()
        {
            // Calling both handlers once syncs the scope with the current zoom state without
            // waiting for the first change event.
            AppResources.MyMainViewModel.ZoomingHistory.IsZoomableChanged += ZoomingHistory_IsZoomableChanged;
            AppResources.MyMainViewModel.ZoomingHistory.ZoomModeChanged += ZoomingHistory_ZoomModeChanged;
            ZoomingHistory_IsZoomableChanged(this, null);
            ZoomingHistory_ZoomModeChanged(this, null);
        }

        private void ZoomingHistory_ZoomModeChanged(object sender, EventArgs e)
        {
            // None leaves the control's zoom mode as it was; with MouseZoom off it has no effect
            // anyway.
            switch (AppResources.MyMainViewModel.ZoomingHistory.SelectedZoomMode)
            {
                case Zooming.Enums.ZoomModeTypes.Both:
                    MyScope.Zooming.Mode = DisplayZoomMode.Both;
                    break;
                case Zooming.Enums.ZoomModeTypes.Horizontal:
                    MyScope.Zooming.Mode = DisplayZoomMode.Horizontal;
                    break;
                case Zooming.Enums.ZoomModeTypes.Vertical:
                    MyScope.Zooming.Mode = DisplayZoomMode.Vertical;
                    break;
                case Zooming.Enums.ZoomModeTypes.None:
                    break;
            }
        }

        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ZoomingHistory_IsZoomableChanged(object sender, EventArgs e)
        {
            MyScope.Zooming.MouseZoom = AppResources.MyMainViewModel.ZoomingHistory.IsZoomable;
            // Left-drag panning and the control's drag-zoom take turns: when zooming is allowed,
            // left presses are no longer tracked as pans.
            isLeftClickEnabled = !MyScope.Zooming.MouseZoom;
        }
        #endregion
        
        #region Commands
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

        private bool IncreaseDivisionsCommand_CanExecute(object obj)
        {
            
            if (MyDivision != null)
            {
                // Allowed unless the division equals the last entry, so a custom value between
                // entries can still step up.
                if (MyDivision.MyValue != (MyDivisions.MyItems[MyDivisions.MyItems.Count - 1] as DoublePrePostFormat).MyValue) 
                    return true;
            }
            return false;
        }

        private bool DecreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivision != null)
            {
                if (MyDivision.MyValue != (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue)
                    return true;
            }
            return false;
        }

        private void IncreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                // Selecting the next entry raises SelectionUpdated, which sets MyDivision;
                // exceptions from indexing past the end are swallowed.
                if (MyDivisions.MySelectedIndex < MyDivisions.MyItems.Count)
                    MyDivisions.MyItems[MyDivisions.MySelectedIndex + 1].IsSelected = true;
            }
            catch (Exception)
            {
                
            }
        }

        private void DecreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                if (MyDivisions.MySelectedIndex > 0)
                    MyDivisions.MyItems[MyDivisions.MySelectedIndex - 1].IsSelected = true;
            }
            catch (Exception)
            {

            }
        }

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

        private bool IncreasePositionCommand_CanExecute(object obj)
        {
            // Position can be stepped while paused or whenever the trigger can be set.
            return isPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable;
        }

        private bool DecreasePositionCommand_CanExecute(object obj)
        {
            return isPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable;
        }

        private bool ZeroPositionCommand_CanExecute(object obj)
        {
            return isPausedBuffered | AppResources.MyMainViewModel.MyTriggerManager.IsSetable;
        }

        private void IncreasePositionCommand_Execute(object obj)
        {
            int direction = 1;
            // An int argument replaces the default direction of +1 and multiplies the step. The
            // step is a tenth of a division.
            if (obj is int) direction = (int)obj;
            double division = MyDivision.MyValue;
            double target = MyPosition.MyValue + (direction * SmallChange);
            if (!isPausedBuffered)
            {
                // In play the result is held within five divisions of zero: with 0.001 s, 0.0049
                // plus 0.0001 gives 0.005, and the next step stays at 0.005. In pause there is no
                // bound.
                if (target < -division * 5) target = -division * 5;
                else if (target > division * 5) target = division * 5;
            }
            MyPosition.MyValue = target;
        }

        private void DecreasePositionCommand_Execute(object obj)
        {
            int direction = -1;
            if (obj is int) direction = (int)obj;
            double division = MyDivision.MyValue;
            double target = MyPosition.MyValue + (direction * SmallChange);
            if (!isPausedBuffered)
            {
                if (target < -division * 5) target = -division * 5;
                else if (target > division * 5) target = division * 5;
                if (IsTriggerMoveable) MyPosition.MyValue = target;
            }
            MyPosition.MyValue = target;
        }

        private void ZeroPositionCommand_Execute(object obj)
        {
            // In pause, zero means the position captured at pause time, which removes the axis
            // shift; in play it is the trigger at zero.
            if (isPausedBuffered) MyPosition.MyValue = beforePausePosition;
            else MyPosition.MyValue = 0;
        }

        private void InitializeCommands()
        {
            IncreaseDivisionsCommand = new DelegateCommandManual<object>(IncreaseDivisionsCommand_Execute, IncreaseDivisionsCommand_CanExecute);
            DecreaseDivisionsCommand = new DelegateCommandManual<object>(DecreaseDivisionsCommand_Execute, DecreaseDivisionsCommand_CanExecute);
            IncreasePositionCommand = new DelegateCommandManual<object>(IncreasePositionCommand_Execute, IncreasePositionCommand_CanExecute);
            DecreasePositionCommand = new DelegateCommandManual<object>(DecreasePositionCommand_Execute, DecreasePositionCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);
        }
        #endregion

        #region User Interface Division Position
        /// <summary>
        /// Accepts user input for Custom Divisions editbox
        /// </summary>
        [NonSerialized]
        private double _MyDivisionEditable;
        /// <summary>
        /// Accepts user input for Custom position editbox
        /// </summary>
        [NonSerialized]
        private double _MyPositionEditable;

        public double MyDivisionEditable
        {
            get { return _MyDivisionEditable; }
            set
            {
                if (_MyDivisionEditable != value)
                {
                    // NaN and infinite input is dropped without storing or notifying, so the edit
                    // box keeps its previous value.
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        return;
                    _MyDivisionEditable = value;
                    // Skipped when the value already equals the division, as when the MyDivision
                    // setter copies its own value here; this prevents a loop.
                    if (MyDivision != null && MyDivision.MyValue != _MyDivisionEditable && !double.IsNaN(_MyDivisionEditable) && !double.IsInfinity(_MyDivisionEditable))
                    {
                        DoublePrePostFormat prepostfix = MyDivisions.MySelectedItem as DoublePrePostFormat;
                        try
                        {
                            // Clamped to the first and last list entries: with a list from 0.0001
                            // to 1, typing 5 gives 1. A failure here is logged and the unclamped
                            // value goes on.
                            if ((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable) _MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                            else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable) _MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                        }
                        catch (Exception ex)
                        {
                            ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                        }
                        if (prepostfix != null)
                        {
                            // Built from the selected entry's text with the typed value. With
                            // nothing selected, the value is stored but no division is applied.
                            MyDivision = new DoublePrePostFormat { MyPostFix = prepostfix.MyPostFix, MyPreFix = prepostfix.MyPreFix, MyValue = _MyDivisionEditable };
                        }
                    }
                    OnPropertyChanged("MyDivisionEditable");
                }
            }
        }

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
                        // Clamped to the current limits: ±5 divisions in play, the whole double
                        // range in pause. With 0.001 s, typing 0.02 gives 0.005.
                        if (_MinimumPosition > _MyPositionEditable) _MyPositionEditable = _MinimumPosition;
                        else if (_MaximumPosition < _MyPositionEditable) _MyPositionEditable = MaximumPosition;
                        // Raises ValueUpdated, whose handler writes the same value back here;
                        // equality stops it.
                        MyPosition.MyValue = _MyPositionEditable;
                    }
                    OnPropertyChanged("MyPositionEditable");
                }
            }
        }
        #endregion



    }
}
