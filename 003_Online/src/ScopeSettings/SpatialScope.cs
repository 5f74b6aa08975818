/*
 * Holds one channel's vertical oscilloscope settings (whether it is enabled, a scale per division
 * and a vertical offset) and applies them to that channel's trace and Y axis on a plot shared by
 * every instance. The constructor attaches to the owning channel, finds or creates the axis and
 * trace slots at that channel's index, and builds the commands. The division list stays empty
 * until ValidateMinMaxLimitForDivisions or BulkValidateAll supplies value limits. After that, each
 * change to division or position recomputes the axis range as minus the position, plus or minus
 * five divisions. The same change updates the trigger limits and is passed to the channel's group
 * unless one of the two override flags is set. Zoom methods record the old values so UndoZoom can
 * restore them, and everything that touches the plot must run on the UI dispatcher.
 */
namespace Online.ScopeSettings
{
    using GeneralItems.Classes;
    using Grouping.Interfaces;
    using Ixvotix.PlotLab;
    using Online.ApplicationWide;
    using Online.Channels;
    using Online.Helpers;
    using Online.Inputs;
    using SharedOnlineAndViewer.Helpers;
    using SharedOnlineAndViewer.SingleInstance;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using Zooming.Helpers;

    /// <summary>
    /// Only _IsEnabled, _MyDivisions and _MyPosition are serialized. A deserialized copy has no
    /// axis, trace or container, so its values are moved into a live, fully constructed instance
    /// through DeSerialize.
    /// </summary>
    [Serializable]
    public class SpatialScope : BindableBase, IDisposable, IDataErrorInfo, IGroupMemberScope
    {
        /// <summary>
        /// Serialized. It is the user's on/off choice. The trace is shown only when this flag is
        /// set and SharedFlags reports a connection.
        /// </summary>
        private bool _IsEnabled;
        [NonSerialized]
        private string _MyName;
        [NonSerialized]
        private SharedSpatialScope _MySharedSpatialScope;
        [NonSerialized]
        private AdditionalScopeYAxis myYAxis;
        [NonSerialized]
        private short myYAxisIndex;
        [NonSerialized]
        private int myYSelectedDivisionIndex;
        [NonSerialized]
        private const bool defaultIsSelected = true;
        /// <summary>
        /// Set to true while the constructor runs and while the division list or the division or
        /// position is set in bulk, then set back to false.
        /// </summary>
        [NonSerialized]
        private bool inLockMode = true;
        /// <summary>
        /// When set, the MyDivision setter does not pass the new division to the container's
        /// channel group. The zoom and undo methods set it around their own assignments so each
        /// channel changes alone.
        /// </summary>
        [NonSerialized]
        private bool _OverrideDivisionChangeNotificationForGroups;
        [NonSerialized]
        private DoublePrePostFormat _MyDivision;
        /// <summary>
        /// Serialized. The list of division values to choose from. Its selected item drives
        /// MyDivision through MyYDivisions_SelectionUpdated.
        /// </summary>
        private TwoStateSingleSelectableCollection _MyDivisions;
        [NonSerialized]
        private const double defaultPosition = 0.0;
        /// <summary>
        /// Upper value limit used when the division list is built. It starts from the container's
        /// MaxPossibleValue and is replaced with twice the channel maximum by
        /// ValidateMinMaxLimitForDivisions.
        /// </summary>
        [NonSerialized]
        private double largestDivision;
        /// <summary>
        /// Lower value limit used when the division list is built. The decade below it becomes the
        /// first list entry.
        /// </summary>
        [NonSerialized]
        private double smallestDivision;
        /// <summary>
        /// Cleared for a moment while the MyDivision setter highlights the nearest list item.
        /// Without this, the selection handler would replace a value between list steps with that
        /// item.
        /// </summary>
        [NonSerialized]
        private bool shouldDivisionItemRaiseEvent = true;
        /// <summary>
        /// Clamp range for divisions set by dragging, autoset and zoom. ValidateDivisionsRunOnUI
        /// resets both ends to the first and last list values.
        /// </summary>
        [NonSerialized]
        private double minPossibleDivision = 0.1;
        [NonSerialized]
        private double maxPossibleDivision = 100.0;
        /// <summary>
        /// Drag anchors. SetPressedTimeDivision captures these three so ChangeDivision can scale
        /// from the values at mouse-down instead of compounding the changes made while dragging.
        /// </summary>
        [NonSerialized]
        private double baseYDivision = 1.0;
        [NonSerialized]
        private double baseYPositionForDivRef;
        [NonSerialized]
        private double pointOfClick;
        /// <summary>
        /// Position captured by SetPressedTimePosition. ChangePosition offsets from it.
        /// </summary>
        [NonSerialized]
        private double baseYPosition;
        [NonSerialized]
        private bool _OverridePositionChangeNotificationForGroups;
        /// <summary>
        /// Serialized. Its ValueUpdated event drives the trigger limits, the axis range and the
        /// group update.
        /// </summary>
        private DoublePrePostFormat _MyPosition;
        [NonSerialized]
        private ScopeChannel _MyChannel;
        [NonSerialized]
        private double _MinYPosition;
        [NonSerialized]
        private double _MinYPositionTrigger;
        [NonSerialized]
        private double _MaxYPosition;
        [NonSerialized]
        private double _MaxYPositionTrigger;
        [NonSerialized]
        private double _SmallChange;
        [NonSerialized]
        private double _LargeChange;
        [NonSerialized]
        private double _AnglePerValue;
        /// <summary>
        /// Set to plus and minus double.MaxValue, so MyPositionEditable does no real clamping until
        /// a caller narrows these limits.
        /// </summary>
        [NonSerialized]
        private double _MaximumPosition = 1.7976931348623157E+308;
        [NonSerialized]
        private double _MinimumPosition = -1.7976931348623157E+308;
        [NonSerialized]
        private Channel container;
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
        /// <summary>
        /// Unit text. Position labels use it as is, and division labels use it with " / Div" added.
        /// The constructor fills it only when the container is an Input; other containers keep the
        /// defaults.
        /// </summary>
        [NonSerialized]
        private string currentUnit = "";
        [NonSerialized]
        private string currentPerUnit = "/ Div";
        /// <summary>
        /// Mirrors of the division and position values for text entry. Their setters validate and
        /// clamp the entered value before writing it back to MyDivision or MyPosition.
        /// </summary>
        [NonSerialized]
        private double _MyDivisionEditable;
        [NonSerialized]
        private double _MyPositionEditable;

        /// <summary>
        /// Raises OnOffChanged before PropertyChanged. The trace's visibility is recomputed in
        /// ValidateChannelVisibilityRunOnUI, which reads this flag.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                if (this._IsEnabled != value)
                {
                    this._IsEnabled = value;
                    this.OnOnOffChangedEvent();
                    base.OnPropertyChanged("IsEnabled");
                }
            }
        }

        public string MyName
        {
            get
            {
                return this._MyName;
            }
            set
            {
                if (this._MyName != value)
                {
                    this._MyName = value;
                    base.OnPropertyChanged("MyName");
                }
            }
        }

        public SharedSpatialScope MySharedSpatialScope
        {
            get
            {
                return this._MySharedSpatialScope;
            }
            set
            {
                if (this._MySharedSpatialScope != value)
                {
                    this._MySharedSpatialScope = value;
                    base.OnPropertyChanged("MySharedSpatialScope");
                }
            }
        }

        [field: NonSerialized]
        public event EventHandler<EventArgs> OnOffChanged;

        /// <summary>
        /// Passes null as the event arguments, so handlers must not read from them.
        /// </summary>
        protected void OnOnOffChangedEvent()
        {
            if (this.OnOffChanged != null)
            {
                this.OnOffChanged(this, null);
            }
        }

        /// <summary>
        /// Runs the setup steps in a fixed order. InitializeContainer must come first because the
        /// axis and trace slots are chosen by the container's channel index. Position must exist
        /// before divisions, because a division change reads the position. The constructor has to
        /// run on the UI thread, since InitializeYAxis throws otherwise. Any exception is logged
        /// and swallowed, which can leave a half-built instance.
        /// </summary>
        public SpatialScope(Channel container)
        {
            try
            {
                // Every instance uses the one shared spatial scope from the main view model. Each
                // instance claims the axis and trace that sit at its own channel index.
                this.MySharedSpatialScope = AppResources.MyMainViewModel.MySharedSpatialScope;
                if (container is Input)
                {
                    this.currentUnit = (container as Input).MyUnits;
                    this.currentPerUnit = this.currentUnit + " / Div";
                }
                this.InitializeContainer(container);
                this.InitializeYAxis();
                this.InitializeScopeChannel();
                this.InitializePosition();
                this.ValidateChannelVisibilityRunOnUI();
                this.InitializeDivisions();
                this.InitializeCommands();
                this.MyName = "Oscilloscope";
                this.inLockMode = false;
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Stores the selected index that the step commands read, then adopts the selected item as
        /// the current division unless the MyDivision setter is only highlighting an item.
        /// </summary>
        private void MyYDivisions_SelectionUpdated(object sender, EventArgs e)
        {
            if (this._MyDivisions != null)
            {
                this.myYSelectedDivisionIndex = this.MyDivisions.MySelectedIndex;
                if (this.shouldDivisionItemRaiseEvent)
                {
                    this.MyDivision = this.MyDivisions.MySelectedItem as DoublePrePostFormat;
                }
            }
        }

        /// <summary>
        /// Copies a deserialized instance's state into this live one. Writing MyPosition.MyValue
        /// raises ValueUpdated, which updates the mirrors, triggers, axis and group. A null source
        /// sets the channel enabled, sets the position to zero, and passes null to the divisions'
        /// own DeSerialize. MyPosition and MyDivisions must already exist, so the constructor has
        /// to have finished.
        /// </summary>
        public void DeSerialize(SpatialScope source)
        {
            try
            {
                if (source != null)
                {
                    this.IsEnabled = source.IsEnabled;
                    if (source.MyPosition != null)
                    {
                        this.MyPosition.MyValue = source.MyPosition.MyValue;
                    }
                    else
                    {
                        this.MyPosition.MyValue = 0.0;
                    }
                    if (source.MyDivisions != null)
                    {
                        this.MyDivisions.DeSerialize(source.MyDivisions);
                    }
                    else
                    {
                        this.MyDivisions.DeSerialize(null);
                    }
                }
                else
                {
                    this.IsEnabled = true;
                    this.MyPosition.MyValue = 0.0;
                    this.MyDivisions.DeSerialize(null);
                }
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Must run on the UI thread. It removes the connection, position and selection handlers,
        /// clears and hides the trace and zero line, then drops its references. The axis and trace
        /// slots stay in the shared scope's collections and are only hidden.
        /// </summary>
        public void Dispose()
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(this.MainConnectionChanged);
            this.MyPosition.ValueUpdated -= new EventHandler<EventArgs>(this.MyYPosition_NumericValueUpdated);
            this.MyDivisions.SelectionUpdated -= new EventHandler<EventArgs>(this.MyYDivisions_SelectionUpdated);
            this.ClearDataRunOnUI();
            this.MyChannel.Visible = false;
            this.myYAxis.DataView.ZeroLine.Visible = false;
            this.container = null;
            this.MyChannel = null;
        }

        /// <summary>
        /// Channel indexes start at 1, so index n uses AdditionalAxes[n - 1]. Missing axes are
        /// added until the collection is long enough. For example, with index 3 and one existing
        /// axis, two items are added and entry 2 is used. An index of 0 or less would read entry -1
        /// and throw, and the constructor logs that error.
        /// </summary>
        private void InitializeYAxis()
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            this.myYAxisIndex = this.container.MyChannelIndex;
            while (this.myYAxisIndex > this.MySharedSpatialScope.MyScope.YAxis.AdditionalAxes.Count)
            {
                ScopeYAxesCollectionItem item = new ScopeYAxesCollectionItem();
                this.MySharedSpatialScope.MyScope.YAxis.AdditionalAxes.Add(item);
            }
            this.myYAxis = this.MySharedSpatialScope.MyScope.YAxis.AdditionalAxes[this.myYAxisIndex - 1].Axis;
            IxvotixMethods.InitializeYAxis(this.myYAxis);
        }

        /// <summary>
        /// The visible range is ten divisions centred on minus the position. With a division of 2
        /// and a position of 1, max = -1 + 10 = 9 and min = -1 - 10 = -11. Off the UI thread the
        /// update is posted without waiting, so the axis can lag behind the values.
        /// </summary>
        private void ValidateAxisRunInBack()
        {
            if ((this.MyDivision != null) && (this.MyPosition != null))
            {
                double max = (-this.MyPosition.MyValue + (5.0 * this.MyDivision.MyValue));
                double min = (-this.MyPosition.MyValue - (5.0 * this.MyDivision.MyValue));
                if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                {
                    AppResources.MyDispatcher.BeginInvoke(new TwoDoublesDelegate(this.ValidateAxisRunOnUI), new object[] { max, min });
                }
                else
                {
                    this.ValidateAxisRunOnUI(max, min);
                }
            }
        }

        /// <summary>
        /// Sets both DataValue and Value on each end of the axis, then flags the shared cursors for
        /// recalculation so they follow the new scale.
        /// </summary>
        private void ValidateAxisRunOnUI(double max, double min)
        {
            try
            {
                if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
                {
                    throw new InvalidOperationException();
                }
                this.myYAxis.Max.DataValue = max;
                this.myYAxis.Max.Value = max;
                this.myYAxis.Min.DataValue = min;
                this.myYAxis.Min.Value = min;
                this.MySharedSpatialScope.UpdateRequirementForCursors.Value = true;
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// The upper list limit is twice the channel maximum. For a minimum of 0.001 and a maximum
        /// of 10, the list runs from the decade of 0.001 up to entries no larger than 20. The list
        /// is rebuilt before this method returns.
        /// </summary>
        public void ValidateMinMaxLimitForDivisions(double minChannelValue, double maxChannelValue)
        {
            try
            {
                this.smallestDivision = minChannelValue;
                this.largestDivision = maxChannelValue * 2.0;
                this.ValidateDivisionsRunInBack();
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        public bool OverrideDivisionChangeNotificationForGroups
        {
            get
            {
                return this._OverrideDivisionChangeNotificationForGroups;
            }
            set
            {
                this._OverrideDivisionChangeNotificationForGroups = value;
            }
        }

        /// <summary>
        /// The value must not be null, because the mirror update reads its value at once. The
        /// mirror write does not loop back: MyDivisionEditable only writes to MyDivision when the
        /// two values differ.
        /// </summary>
        public DoublePrePostFormat MyDivision
        {
            get
            {
                return this._MyDivision;
            }
            set
            {
                if (this._MyDivision != value)
                {
                    this._MyDivision = value;
                    MyDivisionEditable = MyDivision.MyValue;
                    if (((!this._OverrideDivisionChangeNotificationForGroups && (this.container != null)) && (this.container.MyChannelGroup != null)))
                    {
                        this.container.MyChannelGroup.UpdateVerticalSpatialDivisions(_MyDivision);
                    }
                    bool isFound = false;
                    double smallestDifference = double.PositiveInfinity;
                    int nearestIndex = -1;
                    double difference = 0.0;
                    // Looks for the new division in the list. If the same object is there, it is
                    // already selected. If an item has an equal value, that item is used.
                    // Otherwise the closest value wins, and a tie goes to the earlier item.
                    for (int i = 0; i < this.MyDivisions.MyItems.Count; i++)
                    {
                        if (this.MyDivisions.MyItems[i] == this.MyDivision)
                        {
                            isFound = true;
                            break;
                        }
                        double itemValue = (this.MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;
                        if (itemValue == this.MyDivision.MyValue)
                        {
                            nearestIndex = i;
                            break;
                        }
                        difference = Math.Abs(itemValue - this.MyDivision.MyValue);
                        if (difference < smallestDifference)
                        {
                            smallestDifference = difference;
                            nearestIndex = i;
                        }
                    }
                    // With an empty list nothing is highlighted, but the limits below are still
                    // recomputed.
                    if (!isFound && (this.MyDivisions.MyItems.Count > 0))
                    {
                        if (nearestIndex < 0)
                        {
                            nearestIndex = 0;
                        }
                        this.shouldDivisionItemRaiseEvent = false;
                        this.MyDivisions.MyItems[nearestIndex].IsSelected = true;
                        this.shouldDivisionItemRaiseEvent = true;
                    }
                    // The position limits follow from the division. For a division of 2: Max = 10,
                    // Min = -10, SmallChange = 0.4 (one fifth of a division) and LargeChange = 2
                    // (one division). AnglePerValue is the constant divided by the small change.
                    this.MaxYPosition = this.MyDivision.MyValue * 5.0;
                    this.MinYPosition = -this.MaxYPosition;
                    this.SmallChange = this.MaxYPosition * 0.04;
                    this.LargeChange = this.SmallChange * 5.0;
                    this.AnglePerValue = AppConstants.anglePerSmallChange / this.SmallChange;
                    this.ValidateAxisRunInBack();
                    base.OnPropertyChanged("MyDivision");
                }
            }
        }

        public TwoStateSingleSelectableCollection MyDivisions
        {
            get
            {
                return this._MyDivisions;
            }
            set
            {
                if (this._MyDivisions != value)
                {
                    this._MyDivisions = value;
                    base.OnPropertyChanged("MyDivisions");
                }
            }
        }

        /// <summary>
        /// Call this on mouse-down before ChangeDivision. It records the division and a reference
        /// chosen so that the data value under the clicked point (point × division − position)
        /// stays fixed while the scale changes.
        /// </summary>
        public void SetPressedTimeDivision(double pointOfClick)
        {
            this.baseYDivision = this.MyDivision.MyValue;
            this.pointOfClick = pointOfClick;
            this.baseYPositionForDivRef = (this.baseYDivision * pointOfClick) - this.MyPosition.MyValue;
        }

        public void ChangeDivision(double deltaY, double yDelta)
        {
            // Each unit of deltaY/yDelta scales the division by 0.5%. A ratio of 100 gives about
            // 1.647 times the start value. The result is clamped to the list's range.
            double newDivision = this.baseYDivision * Math.Pow(1.005, deltaY / yDelta);
            if (newDivision > this.maxPossibleDivision)
            {
                newDivision = this.maxPossibleDivision;
            }
            else if (newDivision < this.minPossibleDivision)
            {
                newDivision = this.minPossibleDivision;
            }
            // The new value reuses the first list item's labels. When the list is empty the
            // division is left alone, but the position is still moved below.
            if ((this.MyDivisions.MyItems.Count > 0) && (this.MyDivision.MyValue != newDivision))
            {
                DoublePrePostFormat item = this.MyDivisions.MyItems[0] as DoublePrePostFormat;
                this.MyDivision = new DoublePrePostFormat {
                    MyPostFix = item.MyPostFix,
                    MyPreFix = item.MyPreFix,
                    MyValue = newDivision
                };
            }
            // Keeps the clicked point fixed. For base division 1, click 2 and position 0.5, the
            // reference is 1.5. A new division of 2 gives position 4 − 1.5 = 2.5, and 2 × 2 − 2.5
            // still equals 1.5.
            this.MyPosition.MyValue = (newDivision * this.pointOfClick) - this.baseYPositionForDivRef;
        }

        /// <summary>
        /// Creates an empty, dispatcher-bound list. It is filled only when ValidateDivisionsRunOnUI
        /// runs.
        /// </summary>
        private void InitializeDivisions()
        {
            this.MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            this.MyDivisions.SelectionUpdated += new EventHandler<EventArgs>(this.MyYDivisions_SelectionUpdated);
        }

        /// <summary>
        /// Returns the power of ten taken from the smallest value, and reports through
        /// one2FiveIndex where the smallest value falls within that decade. A minimum of zero
        /// becomes 0.01. If the minimum is not below the maximum, the maximum becomes 10000 times
        /// the minimum.
        /// </summary>
        private double GetSmallestDivision(out int one2FiveIndex)
        {
            if (this.smallestDivision == 0.0)
            {
                this.smallestDivision = 0.01;
            }
            if (this.smallestDivision >= this.largestDivision)
            {
                this.largestDivision = this.smallestDivision * 10000.0;
            }
            // The E1 text is mantissa, E, sign, then exponent digits. For 0.034 this is
            // "3.4E-002": the digits after the sign parse to 2 and the '-' makes the exponent -2,
            // giving 0.01. Rounding to one decimal can lift the decade: 0.0996 becomes "1.0E-001"
            // and gives 0.1.
            string expo = this.smallestDivision.ToString("E1", CultureInfo.InvariantCulture);
            int indexOfE = expo.IndexOf('E');
            string exponentDigits = expo.Substring(indexOfE + 2);
            double exponent = double.Parse(exponentDigits);
            if (expo[indexOfE + 1] == '-')
            {
                exponent *= -1.0;
            }
            double baseDivision = Math.Pow(10.0, exponent);
            double baseDivision2 = baseDivision * 2.0;
            double baseDivision5 = baseDivision * 5.0;
            // For 0.034, 2 × 0.01 = 0.02 is below the minimum and 5 × 0.01 = 0.05 is not, so the
            // index is 1; for 0.06 it is 2. The return value is always the decade itself, not the
            // 1-2-5 step.
            if (baseDivision5 < this.smallestDivision)
            {
                one2FiveIndex = 2;
            }
            else if (baseDivision2 < this.smallestDivision)
            {
                one2FiveIndex = 1;
            }
            else
            {
                one2FiveIndex = 0;
            }
            return baseDivision;
        }

        /// <summary>
        /// Uses a blocking Invoke rather than BeginInvoke. Callers such as
        /// ValidateMinMaxLimitForDivisions can then rely on the list being rebuilt when the call
        /// returns.
        /// </summary>
        private void ValidateDivisionsRunInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
            {
                AppResources.MyDispatcher.Invoke(()=> 
            {
                ValidateDivisionsRunOnUI();
            });
            }
            else
            {
                this.ValidateDivisionsRunOnUI();
            }
        }

        /// <summary>
        /// Rebuilds the list and then selects the entry closest to the current division, or to 1.0
        /// if there is none. The selection raises SelectionUpdated, so MyDivision snaps to that
        /// entry. If no entry is added, selecting item 0 throws and the error is logged, leaving
        /// the list empty.
        /// </summary>
        private void ValidateDivisionsRunOnUI()
        {
            this.inLockMode = true;
            try
            {
                double previousDivision = 1.0;
                if (this.MyDivision != null)
                {
                    previousDivision = this.MyDivision.MyValue;
                }
                this.MyDivisions.Clear();
                int one2FiveIndex = 0;
                double baseDivision = this.GetSmallestDivision(out one2FiveIndex);
                // The first candidate is the decade itself. The strict comparison below keeps the
                // earliest entry when distances are equal.
                double smallestDifference = Math.Abs(baseDivision - previousDivision);
                int nearestIndex = 0;
                int itemIndex = 0;
                double division = baseDivision;
                // The clamp range becomes the first and last list values, so dragging and autoset
                // stay within the list.
                this.minPossibleDivision = baseDivision;
                // Entries are the decade times successive multipliers taken from
                // AppConstants.SecondsAndHzMultipliers, starting after the index that
                // GetSmallestDivision returned. Building stops when a value passes largestDivision
                // or the table runs out.
                while ((division <= this.largestDivision) && (one2FiveIndex < (AppConstants.SecondsAndHzMultipliers.Length - 1)))
                {
                    if (Math.Abs(division - previousDivision) < smallestDifference)
                    {
                        smallestDifference = Math.Abs(division - previousDivision);
                        nearestIndex = itemIndex;
                    }
                    this.MyDivisions.AddItem(new DoublePrePostFormat { MyPostFix = this.currentPerUnit, MyPreFix = "Divs: ", MyValue = division });
                    this.maxPossibleDivision = division;
                    division = baseDivision * AppConstants.SecondsAndHzMultipliers[++one2FiveIndex];
                    itemIndex++;
                }
                this.MyDivisions.MyItems[nearestIndex].IsSelected = true;
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
            this.inLockMode = false;
        }

        /// <summary>
        /// When set, position changes are not passed to the container's channel group. The
        /// continuous zoom and undo paths set it around their own writes.
        /// </summary>
        public bool OverridePositionChangeNotificationForGroups
        {
            get
            {
                return this._OverridePositionChangeNotificationForGroups;
            }
            set
            {
                this._OverridePositionChangeNotificationForGroups = value;
            }
        }

        /// <summary>
        /// Only the instance created by InitializePosition is subscribed to ValueUpdated. An object
        /// assigned here does not get that subscription.
        /// </summary>
        public DoublePrePostFormat MyPosition
        {
            get
            {
                return this._MyPosition;
            }
            set
            {
                if (this._MyPosition != value)
                {
                    this._MyPosition = value;
                    base.OnPropertyChanged("MyPosition");
                }
            }
        }

        /// <summary>
        /// Starts at zero and labels values with the current unit. The subscription made here is
        /// what connects every later position change to the triggers and the axis.
        /// </summary>
        private void InitializePosition()
        {
            this.MyPosition = new DoublePrePostFormat
            {
                MyValue = 0.0,
                MyPostFix = this.currentUnit,
                MyPreFix = "Pos: "
            };
            this.MyPosition.ValueUpdated += new EventHandler<EventArgs>(this.MyYPosition_NumericValueUpdated);
        }

        /// <summary>
        /// Every write to MyPosition.MyValue passes through here. The mirror update does not loop
        /// back because the two values are then equal. Both trigger limits are updated before the
        /// axis so they match the new offset.
        /// </summary>
        private void MyYPosition_NumericValueUpdated(object sender, EventArgs e)
        {
            this.MyPositionEditable = this.MyPosition.MyValue;
            if (!this._OverridePositionChangeNotificationForGroups && (this.container != null) && (this.container.MyChannelGroup != null))
            {
                this.container.MyChannelGroup.UpdateVerticalSpatialPosition(_MyPositionEditable);
            }
            this.UpdateMaxTriggerValue();
            this.UpdateMinTriggerValue();
            this.ValidateAxisRunInBack();
        }

        /// <summary>
        /// Call this on mouse-down before ChangePosition. It records the current position as the
        /// drag start.
        /// </summary>
        public void SetPressedTimePosition()
        {
            this.baseYPosition = this._MyPositionEditable;
        }

        /// <summary>
        /// Each unit of deltaY moves the position by a tenth of a division, in the opposite
        /// direction. For example, with a division of 2 and deltaY of 5, the position becomes the
        /// start position minus 1.
        /// </summary>
        public void ChangePosition(double deltaY)
        {
            this.MyPosition.MyValue = this.baseYPosition - (deltaY * (this.MyDivision.MyValue / 10.0));
        }

        /// <summary>
        /// Moves the call onto the plot's thread through the scope control's InvokeRequired and
        /// BeginInvoke, not through the application dispatcher.
        /// </summary>
        public void ClearDataRunInBack()
        {
            if (this.MySharedSpatialScope.MyScope.InvokeRequired)
            {
                this.MySharedSpatialScope.MyScope.BeginInvoke(new EmptyDelegate(this.ClearDataRunOnUI));
            }
            else
            {
                this.ClearDataRunOnUI();
            }
        }

        private void ClearDataRunOnUI()
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            try
            {
                this.MyChannel.Data.Clear();
            }
            catch (Exception exception)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
            }
        }

        /// <summary>
        /// Runs the background step, then the UI-side step. The background step has an empty body,
        /// so all the work happens in BulkValidateRunOnUI.
        /// </summary>
        public void BulkValidateAll(double minChannelValue, double maxChannelValue)
        {
            this.BulkValidateRunInBack();
            this.BulkValidateRunOnUI(minChannelValue, maxChannelValue);
        }

        public void BulkValidateRunInBack()
        {
        }

        /// <summary>
        /// Refreshes visibility (which may be posted for later), then the axis, then rebuilds the
        /// list. The rebuild reselects a division, and that recomputes the axis again with the
        /// final value.
        /// </summary>
        public void BulkValidateRunOnUI(double minChannelValue, double maxChannelValue)
        {
            this.ValidateChannelVisibilityInBack();
            this.ValidateAxisRunInBack();
            this.ValidateMinMaxLimitForDivisions(minChannelValue, maxChannelValue);
        }

        /// <summary>
        /// Picks the first list item larger than 1.2 times the reference. The last item is left out
        /// of the search and used as the fallback. For a list 0.1, 0.2, 0.5, 1, 2, a reference of
        /// 0.3 gives a threshold of 0.36 and selects 0.5. A reference of 5 finds nothing and
        /// selects 2.
        /// </summary>
        public void SetDevisionGreaterThanRefDiscreet(double referenece)
        {
            this.inLockMode = true;
            double threshold = referenece * 1.2;
            bool isFound = false;
            for (int i = 0; i < this.MyDivisions.ItemsCountMinus1; i++)
            {
                if ((this.MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue > threshold)
                {
                    this.MyDivisions.MyItems[i].IsSelected = true;
                    isFound = true;
                    break;
                }
            }
            if (!isFound)
            {
                this.MyDivisions.MyItems[this.MyDivisions.ItemsCountMinus1].IsSelected = true;
            }
            this.inLockMode = false;
        }

        /// <summary>
        /// A finite reference gives 1.2 times itself, clamped to the list range. For example, 0.3
        /// gives 0.36 even if no list item has that value. Infinite or NaN references fail the
        /// range test and take the discrete path. NaN matches no item there, so the last item is
        /// selected.
        /// </summary>
        public void SetDevisionGreaterThanRefContinuous(double referenece)
        {
            if ((referenece > double.NegativeInfinity) && (referenece < double.PositiveInfinity))
            {
                this.inLockMode = true;
                double newDivision = referenece * 1.2;
                // The labels are copied from the first list item, so the list must not be empty.
                DoublePrePostFormat item = this.MyDivisions.MyItems[0] as DoublePrePostFormat;
                newDivision = (newDivision > this.maxPossibleDivision) ? this.maxPossibleDivision : ((newDivision < this.minPossibleDivision) ? this.minPossibleDivision : newDivision);
                this.MyDivision = new DoublePrePostFormat
                {
                    MyPreFix = item.MyPreFix,
                    MyPostFix = item.MyPostFix,
                    MyValue = newDivision
                };
                this.inLockMode = false;
            }
            else
            {
                this.SetDevisionGreaterThanRefDiscreet(referenece);
            }
        }

        /// <summary>
        /// Sets the position so that the main-axis position, converted to this channel's units,
        /// lines up with the given value. With a main position of 1, a division of 2 and a value of
        /// 0.5, the position becomes 1.5.
        /// </summary>
        public void SetPositionForAutoSet(double positonMainAxis, double position)
        {
            this.inLockMode = true;
            this.MyPosition.MyValue = (positonMainAxis * this.MyDivision.MyValue) - position;
            this.inLockMode = false;
        }

        public ScopeChannel MyChannel
        {
            get
            {
                return this._MyChannel;
            }
            set
            {
                this._MyChannel = value;
            }
        }

        /// <summary>
        /// Uses the same 1-based slot rule as InitializeYAxis. Missing traces are added until index
        /// n can use Channels[n - 1]. The trace is bound to the Y axis at this index and to X axis
        /// 1. The width is set to 1, then the width view model applies the configured widths.
        /// </summary>
        private void InitializeScopeChannel()
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            while (this.myYAxisIndex > this.MySharedSpatialScope.MyScope.Channels.Count)
            {
                ScopeChannel channel = new ScopeChannel();
                AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels.Add(channel);
            }
            this.MyChannel = AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels[this.myYAxisIndex - 1];
            this.MyChannel.Width = 1;
            this.MyChannel.YAxisIndex = this.myYAxisIndex;
            this.MyChannel.XAxisIndex = 1;
            AppResources.MyMainViewModel.ChannelWidthVM.ChangeWidthRunInBack();
        }

        /// <summary>
        /// The trace, the axis, its track and the zero-line pen all get the same colour, so the
        /// axis can be matched to its trace by sight.
        /// </summary>
        public void ApplyColorChannelRunOnUI(Color color)
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            this.MyChannel.Color = color;
            this.myYAxis.Color = color;
            this.myYAxis.TrackColor = color;
            this.myYAxis.DataView.ZeroLine.Pen.Color = color;
        }

        /// <summary>
        /// A change also moves the minimum trigger limit, which is kept relative to the current
        /// position.
        /// </summary>
        public double MinYPosition
        {
            get
            {
                return this._MinYPosition;
            }
            set
            {
                if (this._MinYPosition != value)
                {
                    this._MinYPosition = value;
                    this.UpdateMinTriggerValue();
                    base.OnPropertyChanged("MinYPosition");
                }
            }
        }

        public double MinYPositionTrigger
        {
            get
            {
                return this._MinYPositionTrigger;
            }
            set
            {
                if (this._MinYPositionTrigger != value)
                {
                    this._MinYPositionTrigger = value;
                    base.OnPropertyChanged("MinYPositionTrigger");
                }
            }
        }

        /// <summary>
        /// A change also moves the maximum trigger limit, which is kept relative to the current
        /// position.
        /// </summary>
        public double MaxYPosition
        {
            get
            {
                return this._MaxYPosition;
            }
            set
            {
                if (this._MaxYPosition != value)
                {
                    this._MaxYPosition = value;
                    this.UpdateMaxTriggerValue();
                    base.OnPropertyChanged("MaxYPosition");
                }
            }
        }

        public double MaxYPositionTrigger
        {
            get
            {
                return this._MaxYPositionTrigger;
            }
            set
            {
                if (this._MaxYPositionTrigger != value)
                {
                    this._MaxYPositionTrigger = value;
                    base.OnPropertyChanged("MaxYPositionTrigger");
                }
            }
        }

        public double SmallChange
        {
            get
            {
                return this._SmallChange;
            }
            set
            {
                this._SmallChange = value;
                base.OnPropertyChanged("SmallChange");
            }
        }

        public double LargeChange
        {
            get
            {
                return this._LargeChange;
            }
            set
            {
                this._LargeChange = value;
                base.OnPropertyChanged("LargeChange");
            }
        }

        public double AnglePerValue
        {
            get
            {
                return this._AnglePerValue;
            }
            set
            {
                this._AnglePerValue = value;
                base.OnPropertyChanged("AnglePerValue");
            }
        }

        /// <summary>
        /// Upper clamp for MyPositionEditable. It starts at double.MaxValue.
        /// </summary>
        public double MaximumPosition
        {
            get
            {
                return this._MaximumPosition;
            }
            set
            {
                this._MaximumPosition = value;
            }
        }

        public double MinimumPosition
        {
            get
            {
                return this._MinimumPosition;
            }
            set
            {
                this._MinimumPosition = value;
            }
        }

        /// <summary>
        /// Trigger limits are the position limits measured from the shifted trace. With Max 10 and
        /// position 3, the trigger maximum is 7. With Min −10, the trigger minimum is −13.
        /// </summary>
        private void UpdateMaxTriggerValue()
        {
            this.MaxYPositionTrigger = this._MaxYPosition - this.MyPosition.MyValue;
        }

        private void UpdateMinTriggerValue()
        {
            this.MinYPositionTrigger = this._MinYPosition - this.MyPosition.MyValue;
        }

        private void container_UsageChanged(object sender, EventArgs e)
        {
            this.ValidateChannelVisibilityInBack();
        }

        /// <summary>
        /// Off the UI thread the update is posted at Background priority without waiting. On the UI
        /// thread it runs at once.
        /// </summary>
        public void ValidateChannelVisibilityInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
            {
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(this.ValidateChannelVisibilityRunOnUI), DispatcherPriority.Background, new object[0]);
            }
            else
            {
                this.ValidateChannelVisibilityRunOnUI();
            }
        }

        /// <summary>
        /// The trace and zero line are shown only when the channel is enabled and connected. The
        /// connection handler is always removed first and added back only while enabled, so
        /// repeated calls never add it twice. With no container, only the handler is removed.
        /// </summary>
        private void ValidateChannelVisibilityRunOnUI()
        {
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                throw new InvalidOperationException();
            }
            try
            {
                if (this.container != null)
                {
                    bool isVisible = this.IsEnabled;
                    SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(this.MainConnectionChanged);
                    if (isVisible)
                    {
                        SharedFlags.Instance.ConnectionChanged += new EventHandler<EventArgs>(this.MainConnectionChanged);
                    }
                    isVisible &= SharedFlags.Instance.IsConnected;
                    try
                    {
                        if (this.MyChannel != null)
                        {
                            this.MyChannel.Visible = isVisible;
                        }
                        if ((this.myYAxis != null) && (this.myYAxis.DataView != null) && (this.myYAxis.DataView.ZeroLine != null))
                        {
                            this.myYAxis.DataView.ZeroLine.Visible = isVisible;
                        }
                    }
                    catch (Exception exception)
                    {
                        ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
                    }
                }
                else
                {
                    SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(this.MainConnectionChanged);
                }
            }
            catch (Exception exception2)
            {
                ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception2);
            }
        }

        private void MainConnectionChanged(object sender, EventArgs e)
        {
            this.ValidateChannelVisibilityInBack();
        }

        /// <summary>
        /// Removing before adding keeps a single UsageChanged subscription. The container must not
        /// be null: its MyInfo limits are read without a check, and a failure here is logged by the
        /// constructor.
        /// </summary>
        private void InitializeContainer(Channel container)
        {
            this.container = container;
            if (this.container != null)
            {
                container.UsageChanged -= new EventHandler<EventArgs>(this.container_UsageChanged);
                container.UsageChanged += new EventHandler<EventArgs>(this.container_UsageChanged);
            }
            this.largestDivision = container.MyInfo.MaxPossibleValue;
            this.smallestDivision = container.MyInfo.MinPossibleValue;
        }

        public DelegateCommandManual<object> IncreaseDivisionsCommand
        {
            get
            {
                return this._IncreaseDivisionsCommand;
            }
            set
            {
                this._IncreaseDivisionsCommand = value;
            }
        }

        public DelegateCommandManual<object> DecreaseDivisionsCommand
        {
            get
            {
                return this._DecreaseDivisionsCommand;
            }
            set
            {
                this._DecreaseDivisionsCommand = value;
            }
        }

        /// <summary>
        /// Uses the index stored by the selection handler. The division can move up only while a
        /// later list entry exists.
        /// </summary>
        private bool IncreaseDivisionsCommand_CanExecute(object obj)
        {
            return (((this.MyDivision != null) && (this.myYSelectedDivisionIndex < (this.MyDivisions.MyItems.Count - 1))));
        }

        private bool DecreaseDivisionsCommand_CanExecute(object obj)
        {
            return (((this.MyDivision != null) && (this.myYSelectedDivisionIndex > 0)));
        }

        /// <summary>
        /// Selects the next list entry. The resulting SelectionUpdated sets MyDivision. Any
        /// exception is dropped without logging.
        /// </summary>
        private void IncreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                if ((this.myYSelectedDivisionIndex + 1) < this.MyDivisions.MyItems.Count)
                {
                    this.MyDivisions.MyItems[this.myYSelectedDivisionIndex + 1].IsSelected = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Selects the previous list entry. MyDivision follows through the selection handler.
        /// </summary>
        private void DecreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
                if (this.myYSelectedDivisionIndex > 0)
                {
                    this.MyDivisions.MyItems[this.myYSelectedDivisionIndex - 1].IsSelected = true;
                }
            }
            catch (Exception)
            {
            }
        }

        public DelegateCommandManual<object> IncreasePositionCommand
        {
            get
            {
                return this._IncreasePositionCommand;
            }
            set
            {
                this._IncreasePositionCommand = value;
            }
        }

        public DelegateCommandManual<object> DecreasePositionCommand
        {
            get
            {
                return this._DecreasePositionCommand;
            }
            set
            {
                this._DecreasePositionCommand = value;
            }
        }

        public DelegateCommandManual<object> ZeroPositionCommand
        {
            get
            {
                return this._ZeroPositionCommand;
            }
            set
            {
                this._ZeroPositionCommand = value;
            }
        }

        /// <summary>
        /// Both position steps need a division, because the step size is a tenth of it.
        /// </summary>
        private bool IncreasePositionCommand_CanExecute(object obj)
        {
            return ((this.MyDivision != null) && (this.MyPosition != null));
        }

        private bool DecreasePositionCommand_CanExecute(object obj)
        {
            return ((this.MyDivision != null) && (this.MyPosition != null));
        }

        private bool ZeroPositionCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Moves the position up by a tenth of a division. The write raises ValueUpdated, so the
        /// axis and triggers follow.
        /// </summary>
        private void IncreasePositionCommand_Execute(object obj)
        {
            this.MyPosition.MyValue += this.MyDivision.MyValue / 10.0;
        }

        private void DecreasePositionCommand_Execute(object obj)
        {
            this.MyPosition.MyValue -= this.MyDivision.MyValue / 10.0;
        }

        private void ZeroPositionCommand_Execute(object obj)
        {
            this.MyPosition.MyValue = 0.0;
        }

        /// <summary>
        /// Each command pairs an Execute method with its CanExecute predicate defined above.
        /// </summary>
        private void InitializeCommands()
        {
            this.IncreaseDivisionsCommand = new DelegateCommandManual<object>(new Action<object>(this.IncreaseDivisionsCommand_Execute), new Predicate<object>(this.IncreaseDivisionsCommand_CanExecute));
            this.DecreaseDivisionsCommand = new DelegateCommandManual<object>(new Action<object>(this.DecreaseDivisionsCommand_Execute), new Predicate<object>(this.DecreaseDivisionsCommand_CanExecute));
            this.IncreasePositionCommand = new DelegateCommandManual<object>(new Action<object>(this.IncreasePositionCommand_Execute), new Predicate<object>(this.IncreasePositionCommand_CanExecute));
            this.DecreasePositionCommand = new DelegateCommandManual<object>(new Action<object>(this.DecreasePositionCommand_Execute), new Predicate<object>(this.DecreasePositionCommand_CanExecute));
            this.ZeroPositionCommand = new DelegateCommandManual<object>(new Action<object>(this.ZeroPositionCommand_Execute), new Predicate<object>(this.ZeroPositionCommand_CanExecute));
        }

        /// <summary>
        /// Zooms this channel to a box given in division units, using list values only. It returns
        /// early if the channel is disabled or the box lies fully outside the display range. The
        /// division becomes the first list entry at least a tenth of the box height, so the box
        /// fills about ten divisions. The box is then centred, or, if its middle lies beyond the
        /// display range, placed at that edge plus the rescaled overshoot.
        /// </summary>
        public void AdjustForZoomRegionDiscreet(double displayMin, double displayMax, double yMin, double yMax)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            double division = this.MyDivision.MyValue;
            double position = this.MyPosition.MyValue;
            // Converts box edges from division units to values using the current scale. With
            // division 1, position 0 and yMin −1, yMax 3, the box is −1 to 3.
            double boxTop = (yMax * division) - position;
            double boxBottom = (yMin * division) - position;
            double boxMiddle = (boxTop + boxBottom) * 0.5;
            double boxHeight = boxTop - boxBottom;
            if (displayMax < boxBottom)
            {
                return;
            }
            if (displayMin > boxTop)
            {
                return;
            }
            int index = -1;
            // For a box of height 4 the target is 0.4. With a list containing 0.5, that entry is
            // chosen, the middle is 1, and within a −5 to 5 display the position becomes −1,
            // giving an axis from −1.5 to 3.5.
            double targetDivision = (boxTop - boxBottom) * 0.1;
            for (int i = 0; i < this.MyDivisions.ItemsCountMinus1; i++)
            {
                if ((this.MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue >= targetDivision)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                index = this.MyDivisions.ItemsCountMinus1;
            }
            double newDivision = (this.MyDivisions.MyItems[index] as DoublePrePostFormat).MyValue;
            double newPosition = (position * newDivision) / division;
            newPosition = -0.5 * (boxTop + boxBottom);
            // Selecting the entry changes MyDivision through the selection handler before the
            // position is written, so the axis is recomputed twice.
            this.MyDivisions.MyItems[index].IsSelected = true;
            // When the box's middle is above the display, the overshoot is rescaled by the ratio
            // of new to old division. With displayMax 5, middle 7, division 1 and new division
            // 0.5, the position is −(5 + 1) = −6.
            if (boxMiddle >= displayMax)
            {
                double overshoot = boxMiddle - displayMax;
                newPosition = -(displayMax + ((overshoot * newDivision) / division));
            }
            else if (boxMiddle <= displayMin)
            {
                double overshoot = boxMiddle - displayMin;
                newPosition = -(displayMin + ((overshoot * newDivision) / division));
            }
            else
            {
                newPosition = -boxMiddle;
            }
            this.MyPosition.MyValue = newPosition;
        }

        /// <summary>
        /// Continuous version of the zoom. It first records the current division and position in
        /// the operation so UndoZoom can restore them. The new division is a tenth of the box
        /// height, clamped to the list range. Both writes are kept from reaching the channel group,
        /// so zooming changes only this channel.
        /// </summary>
        public void AdjustForZoomRegionContinuous(double displayMin, double displayMax, double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            double division = this.MyDivision.MyValue;
            double position = this.MyPosition.MyValue;
            double boxTop = (yMax * division) - position;
            double boxBottom = (yMin * division) - position;
            double boxMiddle = (boxTop + boxBottom) * 0.5;
            double boxHeight = boxTop - boxBottom;
            if (displayMax < boxBottom)
            {
                return;
            }
            if (displayMin > boxTop)
            {
                return;
            }
            zoomOperation.SubOperations.Add(new ZoomInternalSubOperation { 
                Division = this.MyDivision.MyValue, 
                MyChannel = this.container, 
                Position = this.MyPosition.MyValue
            });
            double newDivision = (boxTop - boxBottom) * 0.1;
            newDivision = ((newDivision > this.maxPossibleDivision) ? this.maxPossibleDivision : ((newDivision < this.minPossibleDivision) ? this.minPossibleDivision : newDivision));
            this._OverrideDivisionChangeNotificationForGroups = true;
            // The new division carries this channel's own labels, because it may lie between list
            // entries and no list item is reused.
            this.MyDivision = new DoublePrePostFormat { MyPostFix = this.currentPerUnit, MyPreFix = "Divs: ", MyValue = newDivision };
            this._OverrideDivisionChangeNotificationForGroups = false;
            double newPosition = (newDivision * position) / division;
            newPosition = -0.5 * (boxTop + boxBottom);
            if (boxMiddle >= displayMax)
            {
                double overshoot = boxMiddle - displayMax;
                newPosition = -(displayMax + ((overshoot * newDivision) / division));
            }
            else if (boxMiddle <= displayMin)
            {
                double overshoot = boxMiddle - displayMin;
                newPosition = -(displayMin + ((overshoot * newDivision) / division));
            }
            else
            {
                newPosition = -boxMiddle;
            }
            this._OverridePositionChangeNotificationForGroups = true;
            this.MyPosition.MyValue = newPosition;
            this._OverridePositionChangeNotificationForGroups = false;
        }

        /// <summary>
        /// Restores every recorded entry that belongs to this container, without passing the change
        /// to the group. If several entries match, the last one wins. The labels come from the
        /// currently selected list item, so a selection must exist.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < zoomOperation.SubOperations.Count; i++)
            {
                if (zoomOperation.SubOperations[i].MyChannel == this.container)
                {
                    DoublePrePostFormat item = this.MyDivisions.MySelectedItem as DoublePrePostFormat;
                    this._OverrideDivisionChangeNotificationForGroups = true;
                    this.MyDivision = new DoublePrePostFormat { 
                        MyPreFix = item.MyPreFix, 
                        MyPostFix = item.MyPostFix, 
                        MyValue = zoomOperation.SubOperations[i].Division
                    };
                    this._OverrideDivisionChangeNotificationForGroups = false;
                    this._OverridePositionChangeNotificationForGroups = true;
                    this.MyPosition.MyValue = zoomOperation.SubOperations[i].Position;
                    this._OverridePositionChangeNotificationForGroups = false;
                }
            }
        }

        /// <summary>
        /// Input from the text box. NaN and infinity are ignored without any notification. Other
        /// values are clamped to the first and last list entries and then become a new division
        /// that keeps the selected item's labels. For a list from 0.01 to 20, typing 50 gives 20.
        /// If nothing is selected, only the mirror changes.
        /// </summary>
        public double MyDivisionEditable
        {
            get
            {
                return this._MyDivisionEditable;
            }
            set
            {
                if (this._MyDivisionEditable != value)
                {
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        return;

                    this._MyDivisionEditable = value;
                    if ((((this.MyDivision != null) && (this.MyDivision.MyValue != this._MyDivisionEditable)) && (!double.IsNaN(this._MyDivisionEditable) && !double.IsInfinity(this._MyDivisionEditable))))
                    {
                        DoublePrePostFormat mySelectedItem = this.MyDivisions.MySelectedItem as DoublePrePostFormat;
                        try
                        {
                            if ((this.MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > this._MyDivisionEditable)
                            {
                                this._MyDivisionEditable = (this.MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                            }
                            else if ((this.MyDivisions.MyItems[this.MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < this._MyDivisionEditable)
                            {
                                this._MyDivisionEditable = (this.MyDivisions.MyItems[this.MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                            }
                        }
                        catch (Exception exception)
                        {
                            ErrorFileStream.Write(base.GetType().Name, MethodBase.GetCurrentMethod().Name, exception);
                        }
                        if (mySelectedItem != null)
                        {
                            this.MyDivision = new DoublePrePostFormat { 
                                MyPostFix = mySelectedItem.MyPostFix, 
                                MyPreFix = mySelectedItem.MyPreFix, 
                                MyValue = this._MyDivisionEditable
                            };
                        }
                    }
                    // Notifies even after clamping, so the text box shows the clamped value
                    // instead of what was typed.
                    base.OnPropertyChanged("MyDivisionEditable");
                }
            }
        }

        /// <summary>
        /// Input from the text box. NaN and infinity are ignored. Other values are clamped to
        /// MinimumPosition and MaximumPosition and written to MyPosition. That write raises
        /// ValueUpdated, whose handler sets this mirror to the same value, so the chain stops
        /// there.
        /// </summary>
        public double MyPositionEditable
        {
            get
            {
                return this._MyPositionEditable;
            }
            set
            {
                if (this._MyPositionEditable != value)
                {
                    if (double.IsInfinity(value) || double.IsNaN(value))
                        return;

                    this._MyPositionEditable = value;
                    if ((this.MyPosition.MyValue != this._MyPositionEditable) && (!double.IsNaN(this._MyPositionEditable) && !double.IsInfinity(this._MyPositionEditable)))
                    {
                        if (this._MinimumPosition > this._MyPositionEditable)
                        {
                            this._MyPositionEditable = this._MinimumPosition;
                        }
                        else if (this._MaximumPosition < this._MyPositionEditable)
                        {
                            this._MyPositionEditable = this.MaximumPosition;
                        }
                        this.MyPosition.MyValue = this._MyPositionEditable;
                    }
                    base.OnPropertyChanged("MyPositionEditable");
                }
            }
        }

        /// <summary>
        /// Always null, so no object-level error is reported and only the two per-property checks
        /// below apply.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Reports an error only when the division or position mirror holds NaN. Any other property
        /// name, or a valid value, returns null.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string positionErrorMsg = null;
                if (columnName == "MyDivisionEditable")
                {
                    if (double.IsNaN(this.MyDivisionEditable))
                    {
                        positionErrorMsg = "Divisions are not correct";
                    }
                }
                else if (columnName == "MyPositionEditable")
                {
                    if (double.IsNaN(this.MyPositionEditable))
                    {
                        positionErrorMsg = "Position Invalid";
                    }
                }
                return positionErrorMsg;
            }
        }

        /// <summary>
        /// Delegate types used to post work through BeginInvoke in the methods above.
        /// </summary>
        private delegate void EmptyDelegate();

        private delegate void TwoDoublesDelegate(double max, double min);

        /// <summary>
        /// Changes the unit on every list entry, on the current division (which may be a separate
        /// object between list steps) and on the position label. currentPerUnit is stored too, so
        /// entries from later list rebuilds and zooms keep the unit.
        /// </summary>
        public void SetUnits(string units)
        {
            currentUnit = units;
            currentPerUnit = currentUnit + " / Div";

            for (int i = 0; i < MyDivisions.MyItems.Count; i++)
            {
                (MyDivisions.MyItems[i] as DoublePrePostFormat).MyPostFix = currentPerUnit;
            }

            var item = MyDivision;
            if(item != null)
            {
                item.MyPostFix = currentPerUnit;
            }

            item = MyPosition;
            if (item != null)
            {
                item.MyPostFix = currentUnit;
            }
        }
    }
}
