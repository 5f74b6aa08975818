/*
 * Keeps one channel's vertical oscilloscope settings (on/off state, value per division and
 * vertical position) and mirrors them onto that channel's Y axis and trace in the shared scope
 * plot. The constructor ties the instance to an axis and a trace slot numbered by the owning
 * channel's index. It then creates the position and an empty list of selectable divisions, which
 * ValidateMinMaxLimitForDivisions later fills from the channel's value range. A change of division
 * or position runs through the editable mirror properties, the trigger limits, the owning channel
 * group and an axis range of minus the position plus or minus five divisions. Plot work is handed
 * to the application dispatcher or the scope control's thread, and the zoom helpers record and
 * restore division and position per channel.
 */
using System;
using System.Linq;

using Ixvotix.PlotLab;
using System.Windows;
using System.Windows.Threading;
using GeneralItems.Classes;
using System.ComponentModel;
using norleZo.ApplicationWide;
using norleZo.Channels;
using SharedOnlineAndViewer.SingleInstance;
using SharedOnlineAndViewer.Helpers;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using Zooming.Helpers;
using Grouping.Interfaces;
using norleZo.Inputs;
using System.Globalization;

namespace norleZo.ScopeSettings
{
    /// <summary>
    /// Among this class's own fields, only those without NonSerialized are written when it is
    /// serialized: the enabled flag, the division list, the position object and baseYPosition.
    /// DeSerialize then copies the first three from such a restored copy into a live instance.
    /// </summary>
    [Serializable]
    public class SpatialScope : BindableBase, IDisposable, IDataErrorInfo, IGroupMemberScope
    {

        #region Nested/Private Declarations
        /// <summary>
        /// Dispatcher.BeginInvoke and Control.BeginInvoke take a Delegate, so these give method
        /// groups a concrete type: EmptyDelegate for the parameterless UI steps and
        /// TwoDoublesDelegate for the axis range.
        /// </summary>
        private delegate void EmptyDelegate();
        private delegate void TwoDoublesDelegate(double max, double min);
        #endregion

        #region isEnabled
        [NonSerialized]
        private const bool defaultIsSelected = true;
        bool _IsEnabled;
        /// <summary>
        /// The setter acts only on a real change and raises OnOffChanged before the PropertyChanged
        /// notification. It does not itself touch trace visibility;
        /// ValidateChannelVisibilityRunOnUI reads this flag when it runs.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled != value)
                {
                    _IsEnabled = value;

                    OnOnOffChangedEvent();
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        [field: NonSerialized]
        public event EventHandler<EventArgs> OnOffChanged;
        /// <summary>
        /// Handlers receive this instance as sender and null as the arguments, so they must not
        /// read the EventArgs.
        /// </summary>
        protected void OnOnOffChangedEvent()
        {
            if (OnOffChanged != null)
                this.OnOffChanged(this, null);
        }
        #endregion
        #region MyName
        [NonSerialized]
        string _MyName;
        /// <summary>
        /// Display name; the constructor sets it once.
        /// </summary>
        public string MyName
        {
            get { return _MyName; }
            set
            {
                if (_MyName != value)
                {
                    _MyName = value;
                    OnPropertyChanged("MyName");
                }
            }
        }
        #endregion

        #region MySharedSpatialScope
        [NonSerialized]
        SharedSpatialScope _MySharedSpatialScope;
        /// <summary>
        /// Shared scope holder whose MyScope control supplies the Y axes and traces used here; the
        /// constructor takes it from the main view model before anything else reads it.
        /// </summary>
        public SharedSpatialScope MySharedSpatialScope
        {
            get { return _MySharedSpatialScope; }
            set
            {
                if (_MySharedSpatialScope != value)
                {
                    _MySharedSpatialScope = value;
                    OnPropertyChanged("MySharedSpatialScope");
                }
            }
        }
        #endregion

        #region Y Axes
        [NonSerialized]
        bool inLockMode = true;
        [NonSerialized]
        AdditionalScopeYAxis myYAxis;
        /// <summary>
        /// Bounds of the division list. They are first taken from the container's MinPossibleValue
        /// and MaxPossibleValue and later from ValidateMinMaxLimitForDivisions, and
        /// GetSmallestDivision corrects them before the list is built.
        /// </summary>
        [NonSerialized]
        double largestDivision = 0;
        [NonSerialized]
        double smallestDivision = 0;
        /// <summary>
        /// While false, a selection change in the division list only updates
        /// myYSelectedDivisionIndex and does not replace MyDivision. This lets the MyDivision
        /// setter mark the nearest list entry without re-entering itself.
        /// </summary>
        [NonSerialized]
        bool shouldDivisionItemRaiseEvent = true;
        /// <summary>
        /// Clamp range for dragged, zoomed and continuous divisions; the list rebuild overwrites
        /// the defaults of 0.1 and 100 with the first and last list values.
        /// </summary>
        [NonSerialized]
        double minPossibleDivision = 0.1;
        [NonSerialized]
        double maxPossibleDivision = 100;
        /// <summary>
        /// Snapshots taken by SetPressedTimeDivision at the start of a drag and read by each
        /// ChangeDivision call during it.
        /// </summary>
        [NonSerialized]
        double baseYDivision = 1;
        [NonSerialized]
        double baseYPositionForDivRef = 0;
        [NonSerialized]
        double pointOfClick = 0;
        /// <summary>
        /// Position at the start of a drag, set by SetPressedTimePosition and used as the origin by
        /// ChangePosition.
        /// </summary>
        double baseYPosition = 0;
        [NonSerialized]
        short myYAxisIndex;
        [NonSerialized]
        int myYSelectedDivisionIndex;

        [NonSerialized]
        bool _OverrideDivisionChangeNotificationForGroups = false;
        /// <summary>
        /// When true, setting MyDivision does not forward the new division to the channel group;
        /// the zoom methods raise it around their own assignments so only this channel changes.
        /// </summary>
        public bool OverrideDivisionChangeNotificationForGroups
        {
            get { return _OverrideDivisionChangeNotificationForGroups; }
            set { _OverrideDivisionChangeNotificationForGroups = value; }
        }

        #region Divisions
        [NonSerialized]
        DoublePrePostFormat _MyDivision;
        /// <summary>
        /// The setter acts only when a different object is assigned, and the value must not be null
        /// because its MyValue is read at once. It syncs MyDivisionEditable, informs the channel
        /// group, marks the matching or nearest list entry, derives the scroll ranges and redraws
        /// the axis range.
        /// </summary>
        public DoublePrePostFormat MyDivision
        {
            get { return _MyDivision; }
            set
            {
                if (_MyDivision != value)
                {
                    _MyDivision = value;
                    // Both values are now equal, so the MyDivisionEditable setter does not build
                    // another division object and the call does not recurse.
                    MyDivisionEditable = MyDivision.MyValue;

                    if (!_OverrideDivisionChangeNotificationForGroups)
                    if ((container != null) && (container.MyChannelGroup != null))
                        container.MyChannelGroup.UpdateVerticalSpatialDivisions(_MyDivision);


                    // If the assigned object is itself a list item, it came from the list's
                    // selection and nothing more is selected. Otherwise the first item of equal
                    // value, or else the nearest one, is picked. For items 1, 2 and 5 and a value
                    // of 3 the distances are 2, 1 and 2, so index 1 is chosen, since a later equal
                    // distance does not replace an earlier one.
                    bool foundItem = false;
                    double closestDistance = double.PositiveInfinity;
                    int closestIndex = -1;
                    double distance = 0;
                    for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                    {
                        if (MyDivisions.MyItems[i] == MyDivision)
                        {
                            foundItem = true;
                            break;
                        }
                        double itemValue = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;
                        if (itemValue == MyDivision.MyValue)
                        {
                            closestIndex = i;
                            break;
                        }
                        distance = Math.Abs(itemValue - MyDivision.MyValue);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestIndex = i;
                        }
                    }

                    // closestIndex stays -1 only when no distance compared smaller than infinity,
                    // as with a NaN value, and then the first item is used. The raise flag is
                    // dropped during the selection so the handler keeps this custom value instead
                    // of replacing it with the list item.
                    if ((foundItem == false) && (MyDivisions.MyItems.Count > 0))
                    {
                        if (closestIndex < 0)
                            closestIndex = 0;
                        shouldDivisionItemRaiseEvent = false;
                        MyDivisions.MyItems[closestIndex].IsSelected = true;
                        shouldDivisionItemRaiseEvent = true;
                    }


                    // The visible range is five divisions either side of zero. For a division of 2
                    // this gives a maximum of 10, a minimum of -10, a small change of 0.4, a large
                    // change of 2 and an angle of 37.5 per unit.
                    MaxYPosition = MyDivision.MyValue * 5;
                    MinYPosition = -MaxYPosition;
                    SmallChange = MaxYPosition * 0.04;
                    LargeChange = SmallChange * 5;
                    AnglePerValue = 15 / SmallChange;

                    ValidateAxisRunInBack();
                    OnPropertyChanged("MyDivision");
                }
            }
        }
        TwoStateSingleSelectableCollection _MyDivisions;
        /// <summary>
        /// Selectable division values; their SelectionUpdated event, wired in InitializeDivisions,
        /// is what normally sets MyDivision.
        /// </summary>
        public TwoStateSingleSelectableCollection MyDivisions
        {
            get { return _MyDivisions; }
            set
            {
                if (_MyDivisions != value)
                {
                    _MyDivisions = value;
                    OnPropertyChanged("MyDivisions");
                }
            }
        }
        /// <summary>
        /// The axis is centred on minus the position, so the value shown pointOfClick divisions
        /// from the centre is pointOfClick times the division minus the position. This stores that
        /// value so ChangeDivision can keep it under the pointer while scaling.
        /// </summary>
        public void SetPressedTimeDivision(double pointOfClick)
        {

            baseYDivision = MyDivision.MyValue;
            this.pointOfClick = pointOfClick;
            baseYPositionForDivRef = baseYDivision * pointOfClick - MyPosition.MyValue;
        }

        /// <summary>
        /// Each call scales from the division saved at press time, not from the last result, by
        /// 1.005 raised to deltaY divided by yDelta. A ratio of 100 multiplies by about 1.65, so 2
        /// becomes about 3.3, and negative ratios shrink it. The result is held between
        /// minPossibleDivision and maxPossibleDivision.
        /// </summary>
        public void ChangeDivision(double deltaY, double yDelta)
        {
            double division = baseYDivision * Math.Pow(1.005, deltaY / yDelta);


            if (division > maxPossibleDivision)
                division = maxPossibleDivision;
            else if (division < minPossibleDivision)
                division = minPossibleDivision;

            // A new division object is built only when the list has items to copy the prefix and
            // postfix from and the value actually changed; assigning it runs the full MyDivision
            // setter.
            if (MyDivisions.MyItems.Count > 0)
            {
                if (MyDivision.MyValue != division)
                {
                    DoublePrePostFormat templateItem = MyDivisions.MyItems[0] as DoublePrePostFormat;
                    MyDivision = new DoublePrePostFormat()
                    {
                        MyPostFix = templateItem.MyPostFix,
                        MyPreFix = templateItem.MyPreFix,
                        MyValue = division
                    };
                }
            }


            // Recomputes the position so the value at the press point stays put, even when the
            // division object was not replaced.
            MyPosition.MyValue = division * pointOfClick - baseYPositionForDivRef;
        }
        /// <summary>
        /// The list starts empty and is filled by ValidateDivisionsRunOnUI, so MyDivision has no
        /// value until an entry is selected.
        /// </summary>
        private void InitializeDivisions()
        {

            MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDivisions.SelectionUpdated += MyYDivisions_SelectionUpdated;


        }
        /// <summary>
        /// Turns smallestDivision into a power of ten by reading the exponent of its E1 text; for
        /// example, 0.03 gives "3.0E-002", exponent -2 and a result of 0.01. A zero smallest
        /// becomes 0.01, and a largest not above the smallest is raised to ten thousand times the
        /// smallest so the list has room.
        /// </summary>
        private double GetSmallestDivision(out int one2FiveIndex)
        {
            if (smallestDivision == 0)
                smallestDivision = 0.01;

            if (smallestDivision >= largestDivision)
                largestDivision = smallestDivision * 10000;

            // The exponent digits follow the sign character, so they are parsed without it and the
            // sign is applied afterwards.
            string tmpStr = smallestDivision.ToString("E1", CultureInfo.InvariantCulture);
            int index = tmpStr.IndexOf('E');
            string powerString = tmpStr.Substring(index + 2);
            double power = double.Parse(powerString);
            if (tmpStr[index + 1] == '-')
                power *= -1;
            double min = Math.Pow(10.0, power);
            double two = min * 2;
            double five = min * 5;
            // This picks where in the 1-2-5 pattern the list continues after the power of ten. For
            // 0.03, two (0.02) is below it and five (0.05) is not, so the index is 1; for 0.06 both
            // are below it, so the index is 2.
            if (five < smallestDivision)
                one2FiveIndex = 2;
            else if (two < smallestDivision)
                one2FiveIndex = 1;
            else
                one2FiveIndex = 0;
            return min;

        }
        /// <summary>
        /// Uses the blocking Invoke, unlike the other marshalling methods, so the caller returns
        /// only after the list has been rebuilt and an entry selected.
        /// </summary>
        private void ValidateDivisionsRunInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke(new Action(() =>
                {
                    ValidateDivisionsRunOnUI();
                }));
            else ValidateDivisionsRunOnUI();

        }
        /// <summary>
        /// Rebuilds the list from the power of ten found by GetSmallestDivision, stepping through
        /// AppConstants.SecondsAndHzMultipliers from the returned index, and stops at
        /// largestDivision or at the end of that table. The entry closest to the current division,
        /// or to 1 when none is set, is selected afterwards.
        /// </summary>
        private void ValidateDivisionsRunOnUI()
        {
            inLockMode = true;
            try
            {
                double tmpDivision = 1;
                if (MyDivision != null)
                    tmpDivision = MyDivision.MyValue;
                MyDivisions.Clear();

                int startMultIndex = 0;
                double firstItem = GetSmallestDivision(out startMultIndex);
                double closestDistance = Math.Abs(firstItem - tmpDivision);
                int selectedDivIndex = 0;
                int i = 0;
                double currentItem = firstItem;
                minPossibleDivision = firstItem;
                while ((currentItem <= largestDivision) && (startMultIndex < AppConstants.SecondsAndHzMultipliers.Length - 1))
                {
                    if (Math.Abs(currentItem - tmpDivision) < closestDistance)
                    {
                        closestDistance = Math.Abs(currentItem - tmpDivision);
                        selectedDivIndex = i;
                    }

                    MyDivisions.AddItem(new DoublePrePostFormat()
                    {
                        MyPostFix = currentPerUnit,
                        MyPreFix = "Divs: ",
                        MyValue = currentItem
                    });

                    // After the loop this holds the last added value, so continuous changes cannot
                    // leave the list's range.
                    maxPossibleDivision = currentItem;

                    // Each later item is the power of ten times the next multiplier; the first
                    // item is the power of ten itself.
                    currentItem = firstItem * AppConstants.SecondsAndHzMultipliers[++startMultIndex];
                    i++;

                }



                // Selecting raises SelectionUpdated with the raise flag on, so MyDivision becomes
                // this entry and the axis is redrawn. If no item was added, the index lookup
                // throws and the catch only logs.
                MyDivisions.MyItems[selectedDivIndex].IsSelected = true;

            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            inLockMode = false;

        }
        /// <summary>
        /// MyChannel.Data belongs to the scope control, so this marshals with that control's own
        /// InvokeRequired and BeginInvoke rather than the application dispatcher, and returns
        /// without waiting.
        /// </summary>
        public void ClearDataRunInBack()
        {
            if (MySharedSpatialScope.MyScope.InvokeRequired)
                MySharedSpatialScope.MyScope.BeginInvoke(new EmptyDelegate(ClearDataRunOnUI));
            else
                ClearDataRunOnUI();
        }

        private void ClearDataRunOnUI()
        {
            try
            {
                // Drops the trace's stored samples; failures are logged, not rethrown.
                MyChannel.Data.Clear();


            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Runs the background step, which has no body, then the UI step with the channel's value
        /// range.
        /// </summary>
        public void BulkValidateAll(double minChannelValue, double maxChannelValue)
        {
            BulkValidateRunInBack();
            BulkValidateRunOnUI(minChannelValue, maxChannelValue);

        }
        public void BulkValidateRunInBack()
        {
        }
        /// <summary>
        /// Visibility is queued first, then the axis range is redrawn and the list is rebuilt from
        /// the given range. The rebuild's selection can change MyDivision and so redraw the axis
        /// once more.
        /// </summary>
        public void BulkValidateRunOnUI(double minChannelValue, double maxChannelValue)
        {
            ValidateChannelVisibilityInBack();

            ValidateAxisRunInBack();
            ValidateMinMaxLimitForDivisions(minChannelValue, maxChannelValue);


        }
        /// <summary>
        /// Selects the first entry whose value exceeds 1.2 times the reference, scanning all but
        /// the last entry, which is the fallback. For a reference of 4 the target is 4.8, so in a
        /// list of 1, 2, 5 and 10 the entry 5 is chosen; the selection then sets MyDivision through
        /// the list event.
        /// </summary>
        public void SetDevisionGreaterThanRefDiscreet(double referenece)
        {
            inLockMode = true;

            double ref2Set = referenece * 1.2;

            bool found = false;
            for (int i = 0; i < MyDivisions.ItemsCountMinus1; i++)
            {
                if ((MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue > ref2Set)
                {
                    MyDivisions.MyItems[i].IsSelected = true;
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                MyDivisions.MyItems[MyDivisions.ItemsCountMinus1].IsSelected = true;
            }

            inLockMode = false;
        }
        /// <summary>
        /// With a finite reference, the division is set to exactly 1.2 times it, clamped to the
        /// list's range, and the setter marks the nearest list entry. Infinite or NaN references go
        /// to the discrete version instead, where positive infinity and NaN select the last entry
        /// and negative infinity the first.
        /// </summary>
        public void SetDevisionGreaterThanRefContinuous(double referenece)
        {
            if ((referenece > double.NegativeInfinity) && (referenece < double.PositiveInfinity))
            {
                inLockMode = true;
                double ref2Set = referenece * 1.2;


                // The first list entry only supplies the prefix and postfix text, so the list must
                // not be empty here.
                DoublePrePostFormat templateItem = MyDivisions.MyItems[0] as DoublePrePostFormat;

                ref2Set = ref2Set > maxPossibleDivision ? maxPossibleDivision : (ref2Set < minPossibleDivision ? minPossibleDivision : ref2Set);
                MyDivision = new DoublePrePostFormat()
                {
                    MyPreFix = templateItem.MyPreFix,
                    MyPostFix = templateItem.MyPostFix,
                    MyValue = ref2Set
                };

                inLockMode = false;
            }
            else
                SetDevisionGreaterThanRefDiscreet(referenece);

        }


        #endregion

        #region Position

        [NonSerialized]
        bool _OverridePositionChangeNotificationForGroups = false;
        /// <summary>
        /// When true, position changes are not forwarded to the channel group; used around zoom and
        /// undo assignments.
        /// </summary>
        public bool OverridePositionChangeNotificationForGroups
        {
            get { return _OverridePositionChangeNotificationForGroups; }
            set { _OverridePositionChangeNotificationForGroups = value; }
        }


        [NonSerialized]
        const double defaultPosition = 0;
        DoublePrePostFormat _MyPosition;
        /// <summary>
        /// Position changes are normally made through MyPosition.MyValue, which fires the
        /// ValueUpdated handler wired in InitializePosition; assigning a new object here does not
        /// move that subscription.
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
        /// <summary>
        /// Creates the position at zero with the current unit as postfix and subscribes the handler
        /// that spreads its changes.
        /// </summary>
        private void InitializePosition()
        {
            MyPosition = new DoublePrePostFormat()
            {
                MyValue = defaultPosition,
                MyPostFix = currentUnit,
                MyPreFix = "Pos: "
            };

            MyPosition.ValueUpdated += MyYPosition_NumericValueUpdated;
        }
        /// <summary>
        /// Runs on every position value change. It mirrors the value into MyPositionEditable and
        /// forwards it to the channel group unless suppressed. It then recomputes both trigger
        /// limits, since they are measured from the position, and redraws the axis range.
        /// </summary>
        void MyYPosition_NumericValueUpdated(object sender, EventArgs e)
        {
            // The values are then equal, so the MyPositionEditable setter does not write back and
            // no loop forms.
            MyPositionEditable = MyPosition.MyValue;

            if (!_OverridePositionChangeNotificationForGroups)
            if ((container != null) && (container.MyChannelGroup != null))
                container.MyChannelGroup.UpdateVerticalSpatialPosition(_MyPositionEditable);

            UpdateMaxTriggerValue();
            UpdateMinTriggerValue();
            ValidateAxisRunInBack();
        }
        /// <summary>
        /// Snapshot for a drag; ChangePosition offsets from it rather than from the live value.
        /// </summary>
        public void SetPressedTimePosition()
        {
            baseYPosition = _MyPositionEditable;

        }
        /// <summary>
        /// One unit of deltaY moves a tenth of a division, the same step as the position commands.
        /// With a division of 2 and a deltaY of 5, the position falls by 1 from the saved start.
        /// </summary>
        public void ChangePosition(double deltaY)
        {
            MyPosition.MyValue = baseYPosition - deltaY * (MyDivision.MyValue / 10.0);
        }
        #endregion

        #region MyChannel
        [NonSerialized]
        ScopeChannel _MyChannel;
        public ScopeChannel MyChannel
        {
            get { return _MyChannel; }
            set
            {
                _MyChannel = value;
            }
        }
        /// <summary>
        /// Grows the shared scope's trace list until it has myYAxisIndex entries and takes the one
        /// at myYAxisIndex minus one, so InitializeYAxis must have run first. The trace is bound to
        /// this channel's Y axis and the first X axis, and the width view model reapplies widths
        /// afterwards.
        /// </summary>
        private void InitializeScopeChannel()
        {

            while (myYAxisIndex > MySharedSpatialScope.MyScope.Channels.Count)
            {
                ScopeChannel sc = new ScopeChannel();
                AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels.Add(sc);
            }
            MyChannel = AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels[myYAxisIndex - 1];
            MyChannel.Width = 1;
            MyChannel.YAxisIndex = myYAxisIndex;
            MyChannel.XAxisIndex = 1;
            AppResources.MyMainViewModel.ChannelWidthVM.ChangeWidthRunInBack();
        }
        /// <summary>
        /// Gives the trace, the axis, its track and its zero line the same colour so they read as
        /// one channel.
        /// </summary>
        public void ApplyColorChannelRunOnUI(System.Drawing.Color color)
        {
            MyChannel.Color = color;
            myYAxis.Color = color;
            myYAxis.TrackColor = color;
            myYAxis.DataView.ZeroLine.Pen.Color = color;
        }
        #endregion

        #region MinPosition
        [NonSerialized]
        double _MinYPosition;
        /// <summary>
        /// Changing either limit recomputes its trigger value, which is the limit measured from the
        /// current position.
        /// </summary>
        public double MinYPosition
        {
            get { return _MinYPosition; }
            set
            {
                if (_MinYPosition != value)
                {
                    _MinYPosition = value;
                    UpdateMinTriggerValue();
                    OnPropertyChanged("MinYPosition");
                }
            }
        }
        [NonSerialized]
        double _MinYPositionTrigger;
        public double MinYPositionTrigger
        {
            get { return _MinYPositionTrigger; }
            set
            {
                if (_MinYPositionTrigger != value)
                {
                    _MinYPositionTrigger = value;
                    OnPropertyChanged("MinYPositionTrigger");
                }
            }
        }
        #endregion

        #region MaxPosition
        [NonSerialized]
        double _MaxYPosition;
        public double MaxYPosition
        {
            get { return _MaxYPosition; }
            set
            {
                if (_MaxYPosition != value)
                {
                    _MaxYPosition = value;
                    UpdateMaxTriggerValue();
                    OnPropertyChanged("MaxYPosition");
                }
            }
        }

        [NonSerialized]
        double _MaxYPositionTrigger;
        public double MaxYPositionTrigger
        {
            get { return _MaxYPositionTrigger; }
            set
            {
                if (_MaxYPositionTrigger != value)
                {
                    _MaxYPositionTrigger = value;
                    OnPropertyChanged("MaxYPositionTrigger");
                }
            }
        }
        #endregion


        #region ScrollBar Values
        [NonSerialized]
        double _SmallChange;
        /// <summary>
        /// These three setters notify even when the value is unchanged. The MyDivision setter
        /// derives them as 4% of the upper limit, five times that, and 15 divided by the small
        /// step.
        /// </summary>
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
        double _LargeChange;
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
        double _AnglePerValue;
        public double AnglePerValue
        {
            get { return _AnglePerValue; }
            set
            {
                _AnglePerValue = value;
                OnPropertyChanged("AnglePerValue");
            }
        }
        #endregion

        #region MaximumPosition
        [NonSerialized]
        double _MaximumPosition = double.MaxValue;
        /// <summary>
        /// Clamp limits for MyPositionEditable only. They start at the full double range, so no
        /// clamp applies until set; setting them raises no notification and does not move the
        /// current position.
        /// </summary>
        public double MaximumPosition
        {
            get { return _MaximumPosition; }
            set
            {
                _MaximumPosition = value;
            }
        }
        #endregion

        #region MinimumPosition
        [NonSerialized]
        double _MinimumPosition = double.MinValue;
        public double MinimumPosition
        {
            get { return _MinimumPosition; }
            set
            {
                _MinimumPosition = value;
            }
        }
        #endregion
        /// <summary>
        /// Trigger limits are the position limits minus the position: with limits of ±10 and a
        /// position of 3, they are 7 and -13.
        /// </summary>
        private void UpdateMaxTriggerValue()
        {
            MaxYPositionTrigger = _MaxYPosition - MyPosition.MyValue;
        }
        private void UpdateMinTriggerValue()
        {
            MinYPositionTrigger = _MinYPosition - MyPosition.MyValue;
        }
        /// <summary>
        /// Takes the one-based slot from the container, adds axes to the shared scope until that
        /// slot exists, and then hands the axis to the plot library's initialiser.
        /// InitializeContainer must have run so container is set.
        /// </summary>
        private void InitializeYAxis()
        {
            myYAxisIndex = container.MyChannelIndex;
            while (myYAxisIndex > MySharedSpatialScope.MyScope.YAxis.AdditionalAxes.Count)
            {
                ScopeYAxesCollectionItem sc = new ScopeYAxesCollectionItem();
                MySharedSpatialScope.MyScope.YAxis.AdditionalAxes.Add(sc);
            }

            myYAxis = MySharedSpatialScope.MyScope.YAxis.AdditionalAxes[myYAxisIndex - 1].Axis;

            IxvotixMethods.InitializeYAxis(myYAxis);
        }
        /// <summary>
        /// The range is computed on the calling thread as minus the position plus or minus five
        /// divisions. It is then applied asynchronously on the dispatcher when called off that
        /// thread. With a position of 3 and a division of 2 the axis runs from -13 to 7. Nothing
        /// happens while either value is still null, as during construction.
        /// </summary>
        private void ValidateAxisRunInBack()
        {
            if (MyDivision != null && MyPosition != null)
            {
                double maxB4 = -MyPosition.MyValue + 5.0 * MyDivision.MyValue;
                double minB4 = -MyPosition.MyValue - 5.0 * MyDivision.MyValue;
                if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                    AppResources.MyDispatcher.BeginInvoke(new TwoDoublesDelegate(ValidateAxisRunOnUI), new object[] { maxB4, minB4 });
                else
                    ValidateAxisRunOnUI(maxB4, minB4);
            }
        }
        /// <summary>
        /// Writes both the data value and the value of each end, then asks the shared scope to
        /// refresh cursors.
        /// </summary>
        private void ValidateAxisRunOnUI(double max, double min)
        {
            try
            {
                myYAxis.Max.DataValue = max;
                myYAxis.Max.Value = max;
                myYAxis.Min.DataValue = min;
                myYAxis.Min.Value = min;

                MySharedSpatialScope.UpdateRequirementForCursors.Value = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Widens the top of the list to twice the channel's maximum; with a minimum of 0.03 and a
        /// maximum of 50, the list runs from 0.01 up to at most 100.
        /// </summary>
        public void ValidateMinMaxLimitForDivisions(double minChannelValue, double maxChannelValue)
        {
            try
            {
                smallestDivision = minChannelValue;
                largestDivision = maxChannelValue * 2;
                ValidateDivisionsRunInBack();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// The index is always tracked for the step commands, while MyDivision follows the
        /// selection only when the raise flag is on.
        /// </summary>
        void MyYDivisions_SelectionUpdated(object sender, EventArgs e)
        {
            if (_MyDivisions != null)
            {
                myYSelectedDivisionIndex = MyDivisions.MySelectedIndex;

                if (shouldDivisionItemRaiseEvent)
                    MyDivision = MyDivisions.MySelectedItem as DoublePrePostFormat;
            }
        }
        /// <summary>
        /// Postfix texts for the position and the divisions. The constructor replaces them with the
        /// units of an Input container, and SetUnits rewrites them and every list entry.
        /// </summary>
        [NonSerialized]
        string currentUnit = "";
        [NonSerialized]
        string currentPerUnit = "/ Div";

        #endregion

        #region Constructor
        /// <summary>
        /// The order matters: the container supplies the range and the axis slot, the axis slot is
        /// needed for the trace, the position needs the unit text, visibility needs the axis and
        /// trace, and the commands read the division list. Any exception is logged and leaves the
        /// instance partly built.
        /// </summary>
        public SpatialScope(Channel container)
        {
            try
            {
                MySharedSpatialScope = AppResources.MyMainViewModel.MySharedSpatialScope;

                if (container is Input)
                {
                    currentUnit = (container as Input).MyUnits;
                    currentPerUnit = currentUnit + " / Div";
                }

                InitializeContainer(container);
                InitializeYAxis();
                InitializeScopeChannel();
                InitializePosition();
                ValidateChannelVisibilityRunOnUI();
                InitializeDivisions();
                InitializeCommands();

                MyName = "Oscilloscope";
                inLockMode = false;

            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region De-Seiro from File
        /// <summary>
        /// Copies the enabled flag, the position value and the division list from a restored copy;
        /// the position goes through MyValue so its change handler runs. A null source, or a null
        /// part of it, resets to the defaults.
        /// </summary>
        public void DeSerialize(SpatialScope source)
        {
            try
            {
                if (source != null)
                {
                    this.IsEnabled = source.IsEnabled;
                    if (source.MyPosition != null)
                        this.MyPosition.MyValue = source.MyPosition.MyValue;
                    else
                        this.MyPosition.MyValue = defaultPosition;

                    if (source.MyDivisions != null)
                        this.MyDivisions.DeSerialize(source.MyDivisions);
                    else
                        this.MyDivisions.DeSerialize(null);
                }
                else
                {
                    this.IsEnabled = defaultIsSelected;
                    this.MyPosition.MyValue = defaultPosition;
                    this.MyDivisions.DeSerialize(null);
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion
        #region Double Values from Files
        [NonSerialized]
        double _MyDivisionEditable;
        /// <summary>
        /// Bound to typed input, so infinite and NaN entries are dropped without notification. A
        /// new value is clamped to the first and last list values and becomes a new MyDivision
        /// carrying the selected entry's prefix and postfix. For a list from 0.01 to 100, typing
        /// 500 yields 100. With no selected entry, only the field changes.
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

                    if ((MyDivision != null) && (MyDivision.MyValue != _MyDivisionEditable) && !Double.IsNaN(_MyDivisionEditable) && !Double.IsInfinity(_MyDivisionEditable))
                    {
                        DoublePrePostFormat templateItem = MyDivisions.MySelectedItem as DoublePrePostFormat;
                        // An empty list makes the end lookups throw; the exception is logged and
                        // the value stays unclamped.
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

                        if (templateItem != null)
                        {
                            MyDivision = new DoublePrePostFormat()
                            {
                                MyPostFix = templateItem.MyPostFix,
                                MyPreFix = templateItem.MyPreFix,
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
        /// Infinite and NaN values are dropped without notification. Otherwise the value is held
        /// between MinimumPosition and MaximumPosition and written to MyPosition.MyValue, whose
        /// change handler then finds the two equal and stops.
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
                    if ((MyPosition.MyValue != _MyPositionEditable) && !Double.IsNaN(_MyPositionEditable) && !Double.IsInfinity(_MyPositionEditable))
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
        /// No object-level error is reported; per-field checks are in the indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Only the two editable fields are checked, and only for NaN; every other column reports
        /// no error.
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
                    if (double.IsNaN(MyPositionEditable))
                        result = "Position Invalid";
                }
                return result;
            }
        }
        #endregion

        #region Set Units
        /// <summary>
        /// Rewrites the postfix on every list entry, and separately on the current division, which
        /// can be a free value not in the list, and on the position.
        /// </summary>
        public void SetUnits(string units)
        {
            currentUnit = units;
            currentPerUnit = units + " / Div";

            for (int i = 0; i < MyDivisions.MyItems.Count; i++)
            {
                (MyDivisions.MyItems[i] as DoublePrePostFormat).MyPostFix = currentPerUnit;
            }

            DoublePrePostFormat myItem = MyDivision;
            if (myItem != null)
                myItem.MyPostFix = currentPerUnit;

            myItem = MyPosition;
            if (myItem != null)
                myItem.MyPostFix = currentUnit;
        }
        #endregion

        #region Event Stuff
        /// <summary>
        /// Usage changes of the owning channel re-check trace visibility.
        /// </summary>
        private void container_UsageChanged(object sender, EventArgs e)
        {
            ValidateChannelVisibilityInBack();
        }
        #endregion

        #region Channel Visibility
        /// <summary>
        /// Off the dispatcher thread, the check is queued at Background priority and this returns
        /// at once; on that thread the check runs inline.
        /// </summary>
        public void ValidateChannelVisibilityInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
                AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateChannelVisibilityRunOnUI), DispatcherPriority.Background, new object[] { });
            else
                ValidateChannelVisibilityRunOnUI();
        }
        
        [NonSerialized]
        Channel container;
        /// <summary>
        /// Shows the trace and zero line only when the scope is enabled and the shared connection
        /// flag is set.
        /// </summary>
        private void ValidateChannelVisibilityRunOnUI()
        {
            try
            {
                if (container != null)
                {
                    bool lConnectionExists = IsEnabled;

                    // Removing first and adding only when enabled leaves at most one subscription
                    // from this method. Repeated checks do not stack handlers, and a disabled
                    // scope stops listening for connection changes.
                    SharedFlags.Instance.ConnectionChanged -= MainConnectionChanged;
                    if (lConnectionExists)
                        SharedFlags.Instance.ConnectionChanged += MainConnectionChanged;

                    lConnectionExists &= SharedFlags.Instance.IsConnected;
                    try
                    {
                        if (MyChannel != null)
                            MyChannel.Visible = lConnectionExists;

                        if ((myYAxis != null) && (myYAxis.DataView != null) && (myYAxis.DataView.ZeroLine != null))
                            myYAxis.DataView.ZeroLine.Visible = lConnectionExists;
                    }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    }
                }
                else
                    SharedFlags.Instance.ConnectionChanged -= MainConnectionChanged;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

        }
        /// <summary>
        /// Connection changes re-check visibility through the same marshalling path as usage
        /// changes.
        /// </summary>
        private void MainConnectionChanged(object sender, EventArgs e)
        {
            ValidateChannelVisibilityInBack();
        }

        /// <summary>
        /// Removing before adding keeps a single UsageChanged subscription if this is called again
        /// for the same channel. The container's possible value range seeds the division list
        /// bounds; a null container makes these reads throw into the constructor's catch.
        /// </summary>
        private void InitializeContainer(Channel container)
        {
            this.container = container;
            if (this.container != null)
            {
                container.UsageChanged -= container_UsageChanged;
                container.UsageChanged += container_UsageChanged;
            }


            largestDivision = container.MyInfo.MaxPossibleValue;
            smallestDivision = container.MyInfo.MinPossibleValue;
        }
        #endregion
        #region Commands
        #region IncViewDiv
        [NonSerialized]
        DelegateCommandManual<Object> _IncreaseDivisionsCommand;
        /// <summary>
        /// The command setters raise no change notification, so bindings see the commands created
        /// by InitializeCommands in the constructor.
        /// </summary>
        public DelegateCommandManual<Object> IncreaseDivisionsCommand
        {
            get { return _IncreaseDivisionsCommand; }
            set
            {
                _IncreaseDivisionsCommand = value;
            }
        }
        #endregion
        #region DecViewDiv
        [NonSerialized]
        DelegateCommandManual<Object> _DecreaseDivisionsCommand;
        public DelegateCommandManual<Object> DecreaseDivisionsCommand
        {
            get { return _DecreaseDivisionsCommand; }
            set
            {
                _DecreaseDivisionsCommand = value;
            }
        }
        #endregion
        #region IncPos
        [NonSerialized]
        DelegateCommandManual<Object> _IncreasePositionCommand;
        public DelegateCommandManual<Object> IncreasePositionCommand
        {
            get { return _IncreasePositionCommand; }
            set
            {
                _IncreasePositionCommand = value;
            }
        }
        #endregion
        #region DecPos
        [NonSerialized]
        DelegateCommandManual<Object> _DecreasePositionCommand;
        public DelegateCommandManual<Object> DecreasePositionCommand
        {
            get { return _DecreasePositionCommand; }
            set
            {
                _DecreasePositionCommand = value;
            }
        }
        #endregion
        #region ZeroPos
        [NonSerialized]
        DelegateCommandManual<Object> _ZeroPositionCommand;
        public DelegateCommandManual<Object> ZeroPositionCommand
        {
            get { return _ZeroPositionCommand; }
            set
            {
                _ZeroPositionCommand = value;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Increase moves to the next list entry, so it is allowed while a division exists and the
        /// selected index is below the last one; Decrease needs an index above zero.
        /// </summary>
        private bool IncreaseDivisionsCommand_CanExecute(Object obj)
        {
            if (MyDivision != null)
            {
                if (myYSelectedDivisionIndex < (MyDivisions.MyItems.Count - 1))
                    return true;
            }

            return false;
        }
        private bool DecreaseDivisionsCommand_CanExecute(Object obj)
        {
            if (MyDivision != null)
            {
                if (myYSelectedDivisionIndex > 0)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Selecting the neighbour raises the list event, which sets MyDivision; exceptions here
        /// are swallowed silently.
        /// </summary>
        private void IncreaseDivisionsCommand_Execute(Object obj)
        {
            try
            {
                if ((myYSelectedDivisionIndex + 1) < MyDivisions.MyItems.Count)
                    MyDivisions.MyItems[myYSelectedDivisionIndex + 1].IsSelected = true;
            }
            catch (Exception)
            {
            }

        }
        private void DecreaseDivisionsCommand_Execute(Object obj)
        {
            try
            {
                if (myYSelectedDivisionIndex > 0)
                    MyDivisions.MyItems[myYSelectedDivisionIndex - 1].IsSelected = true;
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// Position steps need both a division, which sets the step size, and a position to move.
        /// </summary>
        private bool IncreasePositionCommand_CanExecute(Object obj)
        {
            if ((MyDivision != null) && (MyPosition != null))
                return true;
            else
                return false;
        }
        private bool DecreasePositionCommand_CanExecute(Object obj)
        {
            if ((MyDivision != null) && (MyPosition != null))
                return true;
            else
                return false;
        }
        private bool ZeroPositionCommand_CanExecute(Object obj)
        {
            return true;
        }


        /// <summary>
        /// Each press moves a tenth of a division, which is 0.2 for a division of 2; the change
        /// handler then forwards the value and redraws.
        /// </summary>
        private void IncreasePositionCommand_Execute(Object obj)
        {
            MyPosition.MyValue += MyDivision.MyValue / 10.0;
        }
        private void DecreasePositionCommand_Execute(Object obj)
        {
            MyPosition.MyValue -= MyDivision.MyValue / 10.0;
        }

        /// <summary>
        /// Zeroing also goes through MyValue, so the group, the trigger limits and the axis follow.
        /// </summary>
        private void ZeroPositionCommand_Execute(Object obj)
        {
            MyPosition.MyValue = 0;
        }

        /// <summary>
        /// Binds each command to its execute and can-execute pair; the constructor calls this last.
        /// </summary>
        private void InitializeCommands()
        {
            IncreaseDivisionsCommand = new DelegateCommandManual<Object>(IncreaseDivisionsCommand_Execute, IncreaseDivisionsCommand_CanExecute);
            DecreaseDivisionsCommand = new DelegateCommandManual<Object>(DecreaseDivisionsCommand_Execute, DecreaseDivisionsCommand_CanExecute);

            IncreasePositionCommand = new DelegateCommandManual<Object>(IncreasePositionCommand_Execute, IncreasePositionCommand_CanExecute);
            DecreasePositionCommand = new DelegateCommandManual<Object>(DecreasePositionCommand_Execute, DecreasePositionCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<Object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);

        }
        #endregion
        #endregion

        #region ZoomHelpers
        /// <summary>
        /// Fits this channel to a zoom box. yMin and yMax are turned into this channel's values
        /// with the axis rule that value equals coordinate times division minus position. Nothing
        /// changes when the scope is disabled or the box lies wholly outside displayMin to
        /// displayMax. The new division is the first list entry at least a tenth of the box height,
        /// so the box fills about ten divisions; otherwise it is the last entry.
        /// </summary>
        public void AdjustForZoomRegionDiscreet(double displayMin, double displayMax, double yMin, double yMax)
        {
            if (IsEnabled == false)
                return;

            var tmpDiv = MyDivision.MyValue;
            var tmpPos = MyPosition.MyValue;

            double tmpMaxY = yMax * tmpDiv - tmpPos;
            double tmpMinY = yMin * tmpDiv - tmpPos;

            double tmpMidY = (tmpMaxY + tmpMinY) * 0.5;
            double tmpSpan = tmpMaxY - tmpMinY;

            if (displayMax < tmpMinY)
                return;


            if (displayMin > tmpMaxY)
                return;

            int index = -1;
            double newspan = (tmpMaxY - tmpMinY) * 0.1;
            for (int i = 0; i < MyDivisions.ItemsCountMinus1; i++)
            {
                if ((MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue >= newspan)
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
                index = MyDivisions.ItemsCountMinus1;

            double newdiv = (MyDivisions.MyItems[index] as DoublePrePostFormat).MyValue;

            double newpos = (tmpPos * newdiv) / tmpDiv;

            newpos = -0.5 * (tmpMaxY + tmpMinY);
            // Selecting the entry sets MyDivision through the list event with group notification
            // on; the position set below is forwarded to the group as well.
            MyDivisions.MyItems[index].IsSelected = true;
            // A box centred inside the display range gets minus its midpoint as position, which
            // centres the axis on it. Division 1, position 0 and a box from -1 to 3 give midpoint
            // 1 and a tenth of span 0.4, so with 0.5 in the list the axis runs from -1.5 to 3.5. A
            // midpoint beyond an edge is pinned to that edge, with the overshoot rescaled by the
            // ratio of new to old division.
            if (tmpMidY >= displayMax)
            {
                double diff = tmpMidY - displayMax;
                newpos = -(displayMax + (diff * newdiv) / tmpDiv);

            }
            else if (tmpMidY <= displayMin)
            {
                double diff = tmpMidY - displayMin;
                newpos = -(displayMin + (diff * newdiv) / tmpDiv);
            }
            else
            {
                newpos = -tmpMidY;
            }

            MyPosition.MyValue = newpos;
        }
        /// <summary>
        /// Uses the same fit as the discrete version, but the division is exactly a tenth of the
        /// box height, clamped to the list range. The previous division and position are recorded
        /// in zoomOperation for UndoZoom. Group notification is suppressed around both changes so
        /// only this channel moves.
        /// </summary>
        public void AdjustForZoomRegionContinuous(double displayMin, double displayMax, double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            if (IsEnabled == false)
                return;

            var tmpDiv = MyDivision.MyValue;
            var tmpPos = MyPosition.MyValue;

            double tmpMaxY = yMax * tmpDiv - tmpPos;
            double tmpMinY = yMin * tmpDiv - tmpPos;

            double tmpMidY = (tmpMaxY + tmpMinY) * 0.5;
            double tmpSpan = tmpMaxY - tmpMinY;

            if (displayMax < tmpMinY)
                return;


            if (displayMin > tmpMaxY)
                return;

            // Recorded before any change, so undo restores the values as they were before this
            // zoom step.
            zoomOperation.SubOperations.Add(new ZoomInternalSubOperation()
            {
                Division = MyDivision.MyValue,
                MyChannel = container,
                Position = MyPosition.MyValue
            });
            double newspan = (tmpMaxY - tmpMinY) * 0.1;

            newspan = newspan > maxPossibleDivision ? maxPossibleDivision : (newspan < minPossibleDivision ? minPossibleDivision : newspan);
            
            _OverrideDivisionChangeNotificationForGroups = true;
            MyDivision = new DoublePrePostFormat()
            {
                MyPostFix = currentPerUnit,
                MyPreFix = "Divs: ",
                MyValue = newspan
            };
            _OverrideDivisionChangeNotificationForGroups = false;


            double newdiv = newspan;

            double newpos = (tmpPos * newdiv) / tmpDiv;
            newpos = -0.5 * (tmpMaxY + tmpMinY);

            if (tmpMidY >= displayMax)
            {

                double diff = tmpMidY - displayMax;
                newpos = -(displayMax + (diff * newdiv) / tmpDiv);

            }
            else if (tmpMidY <= displayMin)
            {
                double diff = tmpMidY - displayMin;
                newpos = -(displayMin + (diff * newdiv) / tmpDiv);
            }
            else
            {
                newpos = -tmpMidY;
            }

            _OverridePositionChangeNotificationForGroups = true;
            MyPosition.MyValue = newpos;
            _OverridePositionChangeNotificationForGroups = false;
        }
        /// <summary>
        /// Restores the division and position recorded for this channel, with group notification
        /// suppressed; the selected list entry supplies the prefix and postfix. If several recorded
        /// entries match, the last one wins.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < zoomOperation.SubOperations.Count; i++)
            {
                if (zoomOperation.SubOperations[i].MyChannel == container)
                {
                    DoublePrePostFormat templateItem = MyDivisions.MySelectedItem as DoublePrePostFormat;


                    _OverrideDivisionChangeNotificationForGroups = true;
                    MyDivision = new DoublePrePostFormat()
                    {
                        MyPreFix = templateItem.MyPreFix,
                        MyPostFix = templateItem.MyPostFix,
                        MyValue = zoomOperation.SubOperations[i].Division
                    };
                    _OverrideDivisionChangeNotificationForGroups = false;

                    _OverridePositionChangeNotificationForGroups = true;
                    MyPosition.MyValue = zoomOperation.SubOperations[i].Position;
                    _OverridePositionChangeNotificationForGroups = false;
                }
            }


        }
        #endregion

        #region Other
        /// <summary>
        /// Places the position so the channel value position sits at positonMainAxis divisions on
        /// the shared axis. With a division of 2, a coordinate of 1 and a value of 0.5, the
        /// position becomes 1.5, and 1 times 2 minus 1.5 gives back 0.5.
        /// </summary>
        public void SetPositionForAutoSet(double positonMainAxis, double position)
        {
            inLockMode = true;
            MyPosition.MyValue = positonMainAxis * MyDivision.MyValue - position;
            inLockMode = false;

        }
        #endregion


        #region Implementation of IDisposable
        /// <summary>
        /// Detaches the connection, position and division handlers, clears the trace data on the
        /// calling thread, hides the trace and zero line, and drops the channel references. Every
        /// member is used without null checks, so construction must have completed.
        /// </summary>
        public void Dispose()
        {
            SharedFlags.Instance.ConnectionChanged -= MainConnectionChanged;
            MyPosition.ValueUpdated -= MyYPosition_NumericValueUpdated;
            MyDivisions.SelectionUpdated -= MyYDivisions_SelectionUpdated;

            ClearDataRunOnUI();
            MyChannel.Visible = false;
            myYAxis.DataView.ZeroLine.Visible = false;

            container = null;
            MyChannel = null;


        }



        #endregion
    }
}
