/*
 * Holds the vertical-axis settings for one input channel's trace on the shared spectrum (FFT)
 * plot, and pushes that channel's results onto the plot. The constructor binds to the owning
 * channel and takes the additional Y axis and plot channel at that channel's 1-based index. It
 * then creates the division list, the position and the commands. The division list is built later
 * by ValidateUnitsRunOnUI, from a fixed dB table or from a 1-2-5 style RMS series derived from the
 * channel's value range. Any change of division or position recomputes the axis limits as position
 * ±5 divisions and posts them to the plot thread. DisplayAsync converts MyResults into
 * MyConvertedResults on a worker thread and then hands them to the UI thread. The flags
 * shouldDivisionItemRaiseEvent and the two Override… properties stop changes from echoing back
 * into the list or the channel group.
 */
using Zooming.Helpers;
using GeneralItems.Classes;
using GeneralItems.Enums;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Methods;
using GeneralItems.IxvotixWrappers;
using Grouping.Interfaces;
using Ixvotix.PlotLab;
using Online.ApplicationWide;
using Online.Channels;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Online.ScopeSettings
{
    /// <summary>
    /// Among instance fields only _IsEnabled, _MyDivisions and _MyPosition lack [NonSerialized],
    /// and the event is excluded with a field target. DeSerialize copies exactly these three values
    /// back onto a live instance.
    /// </summary>
    [Serializable]
    public class SpectrumScope : BindableBase, IDisposable, IDataErrorInfo, IGroupMemberScope
    {
        [NonSerialized]
        private const bool defaultIsSelected = true;
        private bool _IsEnabled;

        /// <summary>
        /// Both OnOffChanged and PropertyChanged are raised only on a real change, in that order.
        /// IsEnabled also gates plot visibility in ValidateChannelVisibilityRunOnUI and makes
        /// AdjustForZoomRegionContinuous do nothing.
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
        /// Raises OnOffChanged with null event args.
        /// </summary>
        protected void OnOnOffChangedEvent()
        {
            if (OnOffChanged != null)
                OnOffChanged(this, null);
        }

        [NonSerialized]
        private string _MyName;

        public string MyName
        {
            get
            {
                return _MyName;
            }
            set
            {
                if (_MyName != value)
                {
                    _MyName = value;
                    OnPropertyChanged("MyName");
                }
            }
        }

        [NonSerialized]
        private SharedSpectrumScope _MySharedSpectrumScope;

        /// <summary>
        /// Supplies the shared plot control (MyScope) and the active FFT unit (MyUnit). The
        /// constructor takes it from the main view model before any axis or channel work, which
        /// depends on it.
        /// </summary>
        public SharedSpectrumScope MySharedSpectrumScope
        {
            get { return _MySharedSpectrumScope; }
            set
            {
                if (_MySharedSpectrumScope != value)
                {
                    _MySharedSpectrumScope = value;
                    OnPropertyChanged("MySharedSpectrumScope");
                }
            }
        }

        [NonSerialized]
        private bool inLockMode = true;

        /// <summary>
        /// Cached index of the selected division item. It is written by the SelectionUpdated
        /// handler and read by the increase/decrease CanExecute checks.
        /// </summary>
        [NonSerialized]
        private int myYSelectedDivisionIndex;

        [NonSerialized]
        private bool _OverrideDivisionChangeNotificationForGroups;

        /// <summary>
        /// While true, a new MyDivision is not forwarded to the channel group. Zoom and undo raise
        /// it around their own changes so that only this channel is rescaled.
        /// </summary>
        public bool OverrideDivisionChangeNotificationForGroups
        {
            get { return _OverrideDivisionChangeNotificationForGroups; }
            set { _OverrideDivisionChangeNotificationForGroups = value; }
        }

        [NonSerialized]
        private DoublePrePostFormat _MyDivision;

        public DoublePrePostFormat MyDivision
        {
            get { return _MyDivision; }
            // Assigning a new instance runs the whole chain: mirror to the editable value, notify
            // the group, sync the list selection, recompute the slider ranges, then update the
            // plot axis.
            set
            {
                if (_MyDivision != value)
                {
                    _MyDivision = value;
                    // _MyDivision is already assigned here, so the MyDivisionEditable setter finds
                    // MyValue equal. It only raises its change notice and builds no further
                    // division.
                    MyDivisionEditable = MyDivision.MyValue;

                    if (!_OverrideDivisionChangeNotificationForGroups)
                        if (container != null)
                            if (container.MyChannelGroup != null)
                                container.MyChannelGroup.UpdateVerticalSpectralDivisions(_MyDivision);

                    // Scans the list for this very instance (stop, nothing to reselect), an item
                    // of equal value (stop, select it) or else the nearest value. Example: items
                    // 1, 2, 5, 10 and a new value 3 give differences 2, 1, 2, 7, so index 1 is
                    // chosen. Ties keep the earlier item because the comparison is strict.
                    bool isFound = false;
                    double smallestDifference = Double.PositiveInfinity;
                    int nearestIndex = -1;

                    double newDif = 0;
                    for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                    {
                        if (MyDivisions.MyItems[i] == MyDivision)
                        {
                            isFound = true;
                            break;
                        }

                        var currDiv = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;
                        if (currDiv == MyDivision.MyValue)
                        {
                            nearestIndex = i;
                            break;
                        }

                        newDif = Math.Abs(currDiv - MyDivision.MyValue);
                        if (newDif < smallestDifference)
                        {
                            smallestDifference = newDif;
                            nearestIndex = i;
                        }
                    }

                    // An empty list skips the selection entirely.
                    if (!isFound)
                        if (MyDivisions.MyItems.Count > 0)
                        {
                            // nearestIndex stays -1 only if no difference compared smaller than
                            // infinity, as with a NaN value; the first item is used then.
                            if (nearestIndex < 0)
                                nearestIndex = 0;
                            // With the flag off, the SelectionUpdated handler only records the
                            // index. It does not replace the continuous MyDivision with the
                            // coarser list item.
                            shouldDivisionItemRaiseEvent = false;
                            MyDivisions.MyItems[nearestIndex].IsSelected = true;
                            shouldDivisionItemRaiseEvent = true;
                        }

                    // The slider covers ±5 divisions, with a small step of 0.2 division and a
                    // large step of one division. Example: division 2 gives Max 10, Min -10,
                    // SmallChange 0.4 and LargeChange 2.
                    MaxYPosition = MyDivision.MyValue * 5;
                    MinYPosition = -MaxYPosition;

                    SmallChange = MaxYPosition * 0.04;
                    LargeChange = SmallChange * 5;
                    AnglePerValue = AppConstants.anglePerSmallChange / SmallChange;

                    ValidateAxisRunInBack();
                    OnPropertyChanged("MyDivision");
                }
            }
        }

        /// <summary>
        /// Single-selection list of the offered division values. It is persisted, and its selection
        /// drives MyDivision through MyYDivisions_SelectionUpdated.
        /// </summary>
        private TwoStateSingleSelectableCollection _MyDivisions;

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
        /// When a user picks an item, MyDivision becomes that exact instance, so the setter's scan
        /// then finds it by reference and leaves the selection alone.
        /// </summary>
        private void MyYDivisions_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyDivisions.MySelectedItem != null)
            {
                myYSelectedDivisionIndex = MyDivisions.MySelectedIndex;
                if (shouldDivisionItemRaiseEvent)
                    MyDivision = MyDivisions.MySelectedItem as DoublePrePostFormat;
            }
        }

        /// <summary>
        /// Value range of the channel used to build the RMS series. The constructor sets it from
        /// device info, and ValidateMinMaxLimitForDivisions replaces it.
        /// </summary>
        [NonSerialized]
        private double largestDivision = 0;
        [NonSerialized]
        private double smallestDivision = 0;
        [NonSerialized]
        private int maxDivisionIndex = 0;
        [NonSerialized]
        private bool shouldDivisionItemRaiseEvent = true;

        /// <summary>
        /// Clamp bounds for continuous division changes (drag, zoom, auto-set). Each rebuild of the
        /// list resets them to the first and last values it produces.
        /// </summary>
        [NonSerialized]
        private double minPossibleDivision = 0.1;

        [NonSerialized]
        private double maxPossibleDivision = 100;

        /// <summary>
        /// Creates the list on the application dispatcher and attaches the handler that keeps
        /// MyDivision in step with the selection.
        /// </summary>
        private void InititalizeDivisions()
        {
            MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyDivisions.SelectionUpdated += new EventHandler<EventArgs>(MyYDivisions_SelectionUpdated);
        }

        /// <summary>
        /// Drag state captured by SetPressedTimeDivision and consumed by ChangeDivision.
        /// </summary>
        [NonSerialized]
        private double baseYDivision = 1;
        [NonSerialized]
        private double baseYPositionForDivRef = 0;
        [NonSerialized]
        private double pointOfClick = 0;

        /// <summary>
        /// Called at the start of a division drag. The reference offset equals the data value under
        /// the click point, division × click − position, which ChangeDivision keeps fixed. Example:
        /// division 2, click 3 and position 1 give a reference of 5.
        /// </summary>
        public void SetPressedTimeDivision(double pointOfClick)
        {
            baseYDivision = MyDivision.MyValue;
            this.pointOfClick = pointOfClick;
            baseYPositionForDivRef = (baseYDivision * pointOfClick) - MyPosition.MyValue;
        }

        /// <summary>
        /// Scales exponentially with drag distance: a deltaY/yDelta ratio of 100 multiplies the
        /// start division by 1.005^100 ≈ 1.65. The result is then clamped to the possible range.
        /// Prefix and postfix are copied from the first list item.
        /// </summary>
        public void ChangeDivision(double deltaY, double yDelta)
        {
            double newDivision = baseYDivision * Math.Pow(1.005, deltaY / yDelta);
            if (newDivision > maxPossibleDivision)
                newDivision = maxPossibleDivision;
            else if (newDivision < minPossibleDivision)
                newDivision = minPossibleDivision;
            if (MyDivisions.MyItems.Count > 0)
                if (MyDivision.MyValue != newDivision)
                {
                    var one2FiveDummy = (MyDivisions.MyItems[0] as DoublePrePostFormat);
                    MyDivision = new DoublePrePostFormat { MyPostFix = one2FiveDummy.MyPostFix, MyPreFix = one2FiveDummy.MyPreFix, MyValue = newDivision };
                }

            // Keeps the data value under the click point fixed. With the example above, a new
            // division of 4 gives a position of 4×3−5 = 7, and 4×3−7 is again 5. This runs even
            // when the list is empty or the division did not change.
            MyPosition.MyValue = (newDivision * pointOfClick) - baseYPositionForDivRef;
        }

        /// <summary>
        /// Returns the power of ten at or below smallestDivision, together with the start offset
        /// into the multiplier table. A zero minimum becomes 0.01, and largestDivision is pushed to
        /// 10000 × smallest if it does not exceed it.
        /// </summary>
        private double GetSmallestDivision(out int one2FiveIndex)
        {
            if (smallestDivision == 0)
                smallestDivision = 0.01;
            if (smallestDivision >= largestDivision)
                largestDivision = smallestDivision * 10000;

            // Example: 0.034 formats as "3.4E-002". The digits after the exponent sign give 2,
            // which the '-' makes -2, so the base is 10^-2 = 0.01.
            string expo = smallestDivision.ToString("E1", CultureInfo.InvariantCulture);
            int indexOfE = expo.IndexOf('E');
            string coreNumber = expo.Substring(indexOfE + 2);
            var processed = Double.Parse(coreNumber);
            if (expo[indexOfE + 1] == '-')
                processed *= -1;
            var baseDevision = Math.Pow(10, processed);
            var baseDevision2 = baseDevision * 2;
            var baseDevision5 = baseDevision * 5;

            // Continuing the example: 0.05 < 0.034 is false and 0.02 < 0.034 is true, so the
            // offset is 1. A value of exactly 0.02 yields offset 0 because both tests are strict.
            if (baseDevision5 < smallestDivision)
                one2FiveIndex = 2;
            else if (baseDevision2 < smallestDivision)
                one2FiveIndex = 1;
            else
                one2FiveIndex = 0;
            return baseDevision;
        }

        /// <summary>
        /// When called from another thread, it runs the rebuild synchronously on the application
        /// dispatcher.
        /// </summary>
        private void ValidateRMSDivisionsRunInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke((Action)(() =>
                {
                    ValidateRMSDivisionsRunOnUI();
                }));
            else
                ValidateRMSDivisionsRunOnUI();
        }

        /// <summary>
        /// Rebuilds the RMS list from the base value upward until it exceeds largestDivision or the
        /// multiplier table is used up. It then selects the item nearest to the previous division,
        /// or to 1 if there was none.
        /// </summary>
        private void ValidateRMSDivisionsRunOnUI()
        {
            inLockMode = true;
            try
            {
                double inDivision = 1;
                if (MyDivision != null)
                    inDivision = MyDivision.MyValue;
                MyDivisions.Clear();
                int one2FiveIndex = 0;
                var baseDevision = GetSmallestDivision(out one2FiveIndex);
                double foundDifference = Math.Abs(baseDevision - inDivision);
                int minIndex = 0;
                int counter = 0;
                double divition = baseDevision;
                minPossibleDivision = baseDevision;

                while (divition <= largestDivision)
                {
                    // The loop ends before the last multiplier, because the index is
                    // pre-incremented when the next value is computed.
                    if (one2FiveIndex >= AppConstants.SecondsAndHzMultipliers.Length - 1)
                        break;
                    MyDivisions.AddItem(new DoublePrePostFormat { MyPostFix = currentPerUnit, MyPreFix = "Divs: " , MyValue = divition });
                    if (Math.Abs(divition - inDivision) < foundDifference)
                    {
                        foundDifference = Math.Abs(divition - inDivision);
                        minIndex = counter;
                    }
                    // After the loop, maxPossibleDivision holds the last value actually added.
                    maxPossibleDivision = divition;
                    divition = baseDevision * AppConstants.SecondsAndHzMultipliers[++one2FiveIndex];
                    counter++;
                }

                // If no item was added, this indexing throws and the catch writes it to the error
                // log.
                MyDivisions.MyItems[minIndex].IsSelected = true;
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
            inLockMode = false;
        }

        [NonSerialized]
        private bool _OverridePositionChangeNotificationForGroups;

        /// <summary>
        /// While true, position changes are not forwarded to the channel group. It is used the same
        /// way as the division override.
        /// </summary>
        public bool OverridePositionChangeNotificationForGroups
        {
            get { return _OverridePositionChangeNotificationForGroups; }
            set { _OverridePositionChangeNotificationForGroups = value; }
        }

        [NonSerialized]
        private const double defaultPosition = 0;
        /// <summary>
        /// Persisted, and normally kept as one instance. Value changes arrive through its
        /// ValueUpdated event, not through this property's setter.
        /// </summary>
        private DoublePrePostFormat _MyPosition;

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

        private void InititalizePosition()
        {
            MyPosition = new DoublePrePostFormat { MyPreFix = "Pos :", MyValue = 0 };
            // The handler is attached only to the instance created here. Dispose detaches it from
            // whatever instance MyPosition holds then.
            MyPosition.ValueUpdated += new EventHandler<EventArgs>(MyYPosition_NumericValueUpdated);
        }

        /// <summary>
        /// Mirrors the value into the editable field, forwards it to the group unless suppressed,
        /// and recomputes the axis limits.
        /// </summary>
        private void MyYPosition_NumericValueUpdated(object sender, EventArgs e)
        {
            MyPositionEditable = MyPosition.MyValue;

            if (!_OverridePositionChangeNotificationForGroups)
                if (container != null)
                    if (container.MyChannelGroup != null)
                        container.MyChannelGroup.UpdateVerticalSpectralPosition(_MyPositionEditable);

            ValidateAxisRunInBack();
        }

        [NonSerialized]
        private double baseYPosition = 0;

        /// <summary>
        /// Captures the position at the start of a position drag.
        /// </summary>
        public void SetPressedTimePosition()
        {
            baseYPosition = _MyPositionEditable;
        }

        /// <summary>
        /// Each unit of deltaY moves the trace by a tenth of a division from the captured start.
        /// Example: division 2 and deltaY 5 lower the position by 1.
        /// </summary>
        public void ChangePosition(double deltaY)
        {
            MyPosition.MyValue = baseYPosition - (deltaY * (MyDivision.MyValue / 10));
        }

        /// <summary>
        /// Rebuilds the list for the active unit, selects the middle item (9 items give index 4)
        /// and resets the position to 0. For any unit other than dB or RMS the list is left empty.
        /// </summary>
        public void ValidateUnitsRunOnUI()
        {
            MyDivisions.Clear();
            if (MySharedSpectrumScope.MyUnit == FFTUnitType.DB)
            {
                for (int i = 0; i < AppConstants.SpectrumYDivsdB.Length; i++)
                {
                    MyDivisions.AddItem(new DoublePrePostFormat { MyPreFix = "Divs :", MyPostFix = "dB / Div", MyValue = AppConstants.SpectrumYDivsdB[i] });
                }
                // In dB mode the clamp bounds are taken from the first and last table entries.
                minPossibleDivision = AppConstants.SpectrumYDivsdB[0];
                maxDivisionIndex = MyDivisions.MyItems.Count - 1;
                maxPossibleDivision = AppConstants.SpectrumYDivsdB[maxDivisionIndex];

                MyDivisions.MyItems[maxDivisionIndex / 2].IsSelected = true;
                MyPosition.MyPostFix = "dB";
                MyPosition.MyValue = 0;
            }
            else if (MySharedSpectrumScope.MyUnit == FFTUnitType.RMS)
            {
                // This item is removed again by the Clear at the start of
                // ValidateRMSDivisionsRunOnUI. The middle selection below then replaces the
                // nearest-value choice made there.
                MyDivisions.AddItem(new DoublePrePostFormat { MyPreFix = "Divs :", MyPostFix = currentPerUnit, MyValue = largestDivision });

                ValidateRMSDivisionsRunOnUI();
                maxDivisionIndex = MyDivisions.MyItems.Count - 1;
                MyDivisions.MyItems[maxDivisionIndex / 2].IsSelected = true;

                MyPosition.MyPostFix = currentUnit;
                MyPosition.MyValue = 0;
            }
        }

        /// <summary>
        /// Copies persisted values onto the live MyPosition and MyDivisions objects instead of
        /// replacing them, so their event handlers stay attached. A null source restores enabled,
        /// position 0 and the list's own null handling. Failures are logged, not thrown.
        /// </summary>
        public void DeSerialize(SpectrumScope source)
        {
            try
            {
                if (source != null)
                {
                    IsEnabled = source.IsEnabled;
                    if (source.MyPosition != null)
                        MyPosition.MyValue = source.MyPosition.MyValue;
                    else
                        MyPosition.MyValue = 0;

                    if (source.MyDivisions != null)
                        MyDivisions.DeSerialize(source.MyDivisions);
                }
                else
                {
                    IsEnabled = true;
                    MyPosition.MyValue = 0;
                    MyDivisions.DeSerialize(null);
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Detaches the connection, selection and position handlers, hides the trace and its zero
        /// line, drops the container and clears the plotted data on the calling thread.
        /// </summary>
        public void Dispose()
        {
            SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);

            MyDivisions.SelectionUpdated -= new EventHandler<EventArgs>(MyYDivisions_SelectionUpdated);
            MyPosition.ValueUpdated -= new EventHandler<EventArgs>(MyYPosition_NumericValueUpdated);

            MyChannel.Visible = false;
            myYAxis.DataView.ZeroLine.Visible = false;

            container = null;
            ClearDataRunOnUI();
        }

        /// <summary>
        /// Extra Y axis in the shared plot that belongs to this channel. myYAxisIndex is 1-based
        /// and comes from the container's MyChannelIndex.
        /// </summary>
        [NonSerialized]
        private Ixvotix.PlotLab.AdditionalScopeYAxis myYAxis;

        [NonSerialized]
        private short myYAxisIndex;

        /// <summary>
        /// Adds axes until the collection has at least myYAxisIndex entries, then takes entry index
        /// − 1. Example: index 3 with one existing axis adds two.
        /// </summary>
        private void InititalizeYAxis()
        {
            while (myYAxisIndex > MySharedSpectrumScope.MyScope.YAxis.AdditionalAxes.Count)
                MySharedSpectrumScope.MyScope.YAxis.AdditionalAxes.Add();

            myYAxis = MySharedSpectrumScope.MyScope.YAxis.AdditionalAxes[myYAxisIndex - 1].Axis;
            myYAxis.DataView.ZeroLine.Visible = IsEnabled;

            IxvotixMethods.InitializeYAxis(myYAxis);
        }

        /// <summary>
        /// The visible range is position-shifted ±5 divisions. Example: position 2 and division 10
        /// give a max of 48 and a min of -52. The update is posted asynchronously when called off
        /// the plot's thread.
        /// </summary>
        private void ValidateAxisRunInBack()
        {
            if (MyDivision != null)
                if (MyPosition != null)
                {
                    double max = -MyPosition.MyValue + (5 * MyDivision.MyValue);
                    double min = -MyPosition.MyValue - (5 * MyDivision.MyValue);

                    if (MySharedSpectrumScope.MyScope.InvokeRequired)
                        MySharedSpectrumScope.MyScope.BeginInvoke((TwoDoublesDelegate)ValidateAxisRunOnUI,  max, min);
                    else
                        ValidateAxisRunOnUI(max, min);
                }
        }

        private delegate void TwoDoublesDelegate(double max, double min);

        /// <summary>
        /// Raw and converted extremes of the last displayed results. AdjustForZoomRegionContinuous
        /// compares the converted pair against the zoom band.
        /// </summary>
        [NonSerialized]
        private double _MyConvertedMaxValue;
        [NonSerialized]
        private double _MyConvertedMinValue;
        [NonSerialized]
        private double _MyMaxValue;
        [NonSerialized]
        private double _MyMinValue;

        /// <summary>
        /// Sets both DataValue and Value on each limit. Any plot exception is logged.
        /// </summary>
        private void ValidateAxisRunOnUI(double max, double min)
        {
            try
            {
                myYAxis.Max.DataValue = max;
                myYAxis.Max.Value = max;

                myYAxis.Min.DataValue = min;
                myYAxis.Min.Value = min;
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        public double MyConvertedMaxValue
        {
            get { return _MyConvertedMaxValue; }
            set { _MyConvertedMaxValue = value; }
        }

        public double MyConvertedMinValue
        {
            get { return _MyConvertedMinValue; }
            set { _MyConvertedMinValue = value; }
        }

        public double MyMaxValue
        {
            get { return _MyMaxValue; }
            set { _MyMaxValue = value; }
        }

        public double MyMinValue
        {
            get { return _MyMinValue; }
            set { _MyMinValue = value; }
        }

        /// <summary>
        /// When called off the plot's thread, the clear is queued asynchronously and the call
        /// returns at once.
        /// </summary>
        public void ClearDataRunInBack()
        {
            if (MySharedSpectrumScope.MyScope.InvokeRequired)
                MySharedSpectrumScope.MyScope.BeginInvoke((EmptyDelegate)ClearDataRunOnUI);
            else
                ClearDataRunOnUI();
        }

        private delegate void EmptyDelegate();

        private void ClearDataRunOnUI()
        {
            try
            {
                MyChannel.Data.Clear();
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Reused output buffer that also serves as the lock object for conversion. It is
        /// reallocated only when the result length changes.
        /// </summary>
        [NonSerialized]
        public double[] MyConvertedResults = new double[0];
        /// <summary>
        /// Input for display. DisplayDataRunOnAsync reads it once into a local, so a replacement
        /// during conversion does not affect that pass.
        /// </summary>
        [NonSerialized]
        public double[] MyResults = new double[0];

        /// <summary>
        /// Volatile so the worker's reset is seen by other threads. DisplayDataRunOnAsync clears
        /// it, and DisplayAsync clears it again in its finally block.
        /// </summary>
        [NonSerialized]
        public volatile bool IsDisplayInProgress = false;

        /// <summary>
        /// Runs the conversion on the thread pool and counts it in the shared queued-changes
        /// counter under its lock. The counter is decremented and the flag cleared in finally, even
        /// after a failure. Cancellation is ignored and other exceptions are logged.
        /// </summary>
        public void DisplayAsync()
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    try
                    {
                        DisplayDataRunOnAsync();
                    }
                    catch (TaskCanceledException)
                    {
                        //Task Cancelled
                    }
                    catch (Exception exc)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
                    }
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                    IsDisplayInProgress = false;
                }
            });
        }

        /// <summary>
        /// Empty results leave the plot as it is. Otherwise raw extremes are taken, the buffer is
        /// sized and the data is converted to MyUnit using the raw maximum, then converted extremes
        /// are taken. Finally the UI update runs synchronously.
        /// </summary>
        public void DisplayDataRunOnAsync()
        {
            double[] resultsToDisplay = MyResults;
            if (resultsToDisplay.Length > 0)
            {
                lock (MyConvertedResults)
                {
                    GenericMethods.GetMinMaxValues(resultsToDisplay, ref _MyMinValue, ref _MyMaxValue);

                    if (MyConvertedResults.Length != resultsToDisplay.Length)
                        MyConvertedResults = new double[resultsToDisplay.Length];
                    UnitConverter.ConvertNSByRef(ref resultsToDisplay, MySharedSpectrumScope.MyUnit, ref MyConvertedResults, MyMaxValue);
                    GenericMethods.GetMinMaxValues(MyConvertedResults, ref _MyConvertedMinValue, ref _MyConvertedMaxValue, 4);
                }
                DisplayDataRunInBack();
            }
            IsDisplayInProgress = false;
        }

        /// <summary>
        /// Invoke rather than BeginInvoke, so the worker waits until the plot holds the new data
        /// before it clears IsDisplayInProgress.
        /// </summary>
        private void DisplayDataRunInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                AppResources.MyDispatcher.Invoke((Action)(() =>
                    {
                        DisplayDataRunOnUI();
                    }), 
                    System.Windows.Threading.DispatcherPriority.Normal);
            else
                DisplayDataRunOnUI();
        }

        /// <summary>
        /// Reads the buffer field once; an empty buffer clears the trace. SetYData failures are
        /// logged by the inner catch.
        /// </summary>
        private void DisplayDataRunOnUI()
        {
            try
            {
                double[] passedResults = MyConvertedResults;
                if (passedResults.Length == 0)
                {
                    MyChannel.Data.Clear();
                }
                else
                {
                    try
                    {
                        MyChannel.Data.SetYData(passedResults);
                    }
                    catch (Exception exc)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Runs the empty background step and then the UI step with the channel's current value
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
        /// Order matters: the range must be stored before ValidateUnitsRunOnUI builds the RMS
        /// series from it. The axis is recomputed last from the resulting division and zeroed
        /// position. Visibility may be queued and applied after this returns.
        /// </summary>
        public void BulkValidateRunOnUI(double minChannelValue, double maxChannelValue)
        {
            ValidateChannelVisibilityInBack();

            ValidateMinMaxLimitForDivisions(minChannelValue, maxChannelValue);
            ValidateUnitsRunOnUI();

            ValidateAxisRunInBack();
        }

        /// <summary>
        /// The upper bound is doubled; a maximum of 10 allows divisions up to 20. Only RMS mode
        /// rebuilds the list here.
        /// </summary>
        public void ValidateMinMaxLimitForDivisions(double minChannelValue, double maxChannelValue)
        {
            try
            {
                smallestDivision = minChannelValue;
                largestDivision = maxChannelValue * 2;
                if (MySharedSpectrumScope.MyUnit == FFTUnitType.RMS)
                    ValidateRMSDivisionsRunInBack();
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Selects the first item whose value exceeds the reference, scanning in list order, or the
        /// last item if none does. Example: items 1, 2, 5, 10 give 5 for a reference of 3 and 10
        /// for 12. Requires a non-empty list.
        /// </summary>
        public void SetDevisionGreaterThanRefDiscreet(double referenece)
        {
            inLockMode = true;
            bool isFound = false;
            for (int indx = 0; indx < MyDivisions.MyItems.Count; indx++)
            {
                if ((MyDivisions.MyItems[indx] as DoublePrePostFormat).MyValue > referenece)
                {
                    MyDivisions.MyItems[indx].IsSelected = true;
                    isFound = true;
                    break;
                }
            }
            if (!isFound)
                MyDivisions.MyItems[MyDivisions.MyItems.Count - 1].IsSelected = true;
            inLockMode = false;
        }
        /// <summary>
        /// A finite reference gives 1.2 × reference, clamped, so 5 yields 6. NaN and infinities go
        /// to the discrete path: NaN and +∞ end on the last item, −∞ on the first.
        /// </summary>
        public void SetDevisionGreaterThanRefContinuous(double referenece)
        {
            if(referenece > Double.NegativeInfinity && referenece < Double.PositiveInfinity)
            {
                inLockMode = true;
                double newDivision = referenece*1.2;
                newDivision = newDivision > maxPossibleDivision ? maxPossibleDivision : newDivision < minPossibleDivision ? minPossibleDivision : newDivision;
                var newDivCompleteType= MyDivisions.MyItems[0] as DoublePrePostFormat;
                MyDivision = new DoublePrePostFormat { MyPreFix = newDivCompleteType.MyPreFix, MyPostFix= newDivCompleteType.MyPostFix, MyValue=newDivision};
                inLockMode = false;
            }
            else
                SetDevisionGreaterThanRefDiscreet(referenece);
        }
        /// <summary>
        /// Derives the position from the main axis position scaled by this channel's division,
        /// minus the given offset. Example: 2 × 5 − 3 = 7. A non-finite result falls back to the
        /// product alone.
        /// </summary>
        public void SetPositionForAutoSet(double positonMainAxis, double position)
        {
            inLockMode = true;
            var tempPosition = positonMainAxis * MyDivision.MyValue - position;
            MyPosition.MyValue = !double.IsInfinity(tempPosition) && !double.IsNaN(tempPosition) ? tempPosition : positonMainAxis* MyDivision.MyValue; 
            inLockMode = false;
        }

        [NonSerialized]
        private ScopeChannel _MyChannel;

        /// <summary>
        /// Plot channel at the same 1-based index as this scope's Y axis.
        /// </summary>
        public ScopeChannel MyChannel
        {
            get { return _MyChannel; }
            set { _MyChannel = value; }
        }

        /// <summary>
        /// Adds plot channels until index myYAxisIndex exists, then ties that channel to this
        /// scope's Y axis and to X axis 1.
        /// </summary>
        private void InitializeScopeChannel()
        {
            while (myYAxisIndex > MySharedSpectrumScope.MyScope.Channels.Count)
                MySharedSpectrumScope.MyScope.Channels.Add();

            MyChannel = MySharedSpectrumScope.MyScope.Channels[myYAxisIndex - 1];
            MyChannel.YAxisIndex = myYAxisIndex;
            MyChannel.XAxisIndex = 1;
            MyChannel.Width = 1;
            MyChannel.Visible = IsEnabled;
        }

        /// <summary>
        /// Gives the trace, its axis, the axis track and the zero line one color.
        /// </summary>
        public void ApplyColorChannelRunOnUI(System.Drawing.Color color)
        {
            MyChannel.Color = color;
            myYAxis.Color = color;
            myYAxis.TrackColor = color;
            myYAxis.DataView.ZeroLine.Pen.Color = color;
        }

        /// <summary>
        /// Off the dispatcher thread this is queued at Background priority, so the caller returns
        /// before visibility changes.
        /// </summary>
        public void ValidateChannelVisibilityInBack()
        {
            if (AppResources.MyDispatcher != Dispatcher.FromThread(System.Threading.Thread.CurrentThread))
                AppResources.MyDispatcher.BeginInvoke((EmptyDelegate)ValidateChannelVisibilityRunOnUI, DispatcherPriority.Background);
            else
                ValidateChannelVisibilityRunOnUI();
        }

        /// <summary>
        /// Removing before adding keeps at most one ConnectionChanged subscription, and only while
        /// enabled. The trace shows only when enabled and connected. Without a container it just
        /// unsubscribes.
        /// </summary>
        private void ValidateChannelVisibilityRunOnUI()
        {
            try
            {
                if (container != null)
                {
                    bool isVisible = IsEnabled;

                    SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);
                    if (isVisible)
                        SharedFlags.Instance.ConnectionChanged += new EventHandler<EventArgs>(MainConnectionChanged);
                    isVisible &= SharedFlags.Instance.IsConnected;

                    try
                    {
                        if (MyChannel != null)
                            MyChannel.Visible = isVisible;
                        if (myYAxis != null)
                            if (myYAxis.DataView != null)
                                if (myYAxis.DataView.ZeroLine != null)
                                    myYAxis.DataView.ZeroLine.Visible = isVisible;
                    }
                    catch (Exception exc)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
                    }
                }
                else
                    SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);

            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Re-evaluates visibility whenever the connection state changes.
        /// </summary>
        private void MainConnectionChanged(object sender, EventArgs e)
        {
            ValidateChannelVisibilityInBack();
        }

        [NonSerialized]
        private double _MinYPosition;

        /// <summary>
        /// Lower slider bound, kept at minus MaxYPosition by the MyDivision setter.
        /// </summary>
        public double MinYPosition
        {
            get { return _MinYPosition; }
            set
            {
                if (_MinYPosition != value)
                {
                    _MinYPosition = value;
                    OnPropertyChanged("MinYPosition");
                }
            }
        }

        [NonSerialized]
        private double _MaxYPosition;

        /// <summary>
        /// Upper slider bound of five divisions, set by the MyDivision setter.
        /// </summary>
        public double MaxYPosition
        {
            get { return _MaxYPosition; }
            set
            {
                if (_MaxYPosition != value)
                {
                    _MaxYPosition = value;
                    OnPropertyChanged("MaxYPosition");
                }
            }
        }

        [NonSerialized]
        private double _SmallChange;
        /// <summary>
        /// Unlike the properties above, these three raise PropertyChanged on every assignment, even
        /// when the value is unchanged.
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
        private double _LargeChange;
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
        private double _MaximumPosition = Double.MaxValue;

        /// <summary>
        /// Clamp bounds for MyPositionEditable. They default to the full double range, so nothing
        /// is clamped unless they are set.
        /// </summary>
        public double MaximumPosition
        {
            get { return _MaximumPosition; }
            set { _MaximumPosition = value; }
        }

        [NonSerialized]
        private double _MinimumPosition = Double.MinValue;

        public double MinimumPosition
        {
            get { return _MinimumPosition; }
            set { _MinimumPosition = value; }
        }

        /// <summary>
        /// Owning channel. It is used to reach the channel group, to match zoom sub-operations and
        /// to gate visibility. Dispose sets it to null.
        /// </summary>
        [NonSerialized]
        private Channel container;

        [NonSerialized]
        private string currentUnit = "";

        /// <summary>
        /// Division label suffix. It reads "/ Div" until a unit is known, then "&lt;unit&gt; /
        /// Div".
        /// </summary>
        [NonSerialized]
        private string currentPerUnit = "/ Div";

        /// <summary>
        /// The remove-then-add keeps a single UsageChanged subscription even if called twice.
        /// </summary>
        private void InitializeContainer(Channel container)
        {
            this.container = container;
            container.UsageChanged -= new EventHandler<EventArgs>(Container_UsageChanged);
            container.UsageChanged += new EventHandler<EventArgs>(Container_UsageChanged);
        }

        private void Container_UsageChanged(object sender, EventArgs e)
        {
            ValidateChannelVisibilityInBack();
        }

        /// <summary>
        /// The index and the shared scope are set first because InititalizeYAxis and
        /// InitializeScopeChannel read them. The range comes from device info, and units only from
        /// Input containers. The division list stays empty and MyDivision null until
        /// ValidateUnitsRunOnUI runs. An exception is logged and leaves a partly built object.
        /// </summary>
        public SpectrumScope(Channel container)
        {
            try
            {
                myYAxisIndex = container.MyChannelIndex;
                MySharedSpectrumScope = AppResources.MyMainViewModel.MySharedSpectrumScope;

                largestDivision = container.myDevResources.MyInfo.MaxPossibleValue;
                smallestDivision = container.myDevResources.MyInfo.MinPossibleValue;

                if (container is Inputs.Input)
                {
                    currentUnit = (container as Inputs.Input).MyUnits;
                    currentPerUnit = currentUnit + " / Div";
                }

                InitializeContainer(container);
                InititalizeYAxis();
                InitializeScopeChannel();

                AppResources.MyMainViewModel.ChannelWidthVM.ChangeWidthRunInBack();
                InititalizeDivisions();
                InititalizePosition();

                MyName = "FFT Scope";

                InititalizCommands();
                inLockMode = false;
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
            }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreaseDivisionsCommand;

        /// <summary>
        /// Button commands bound by the UI. Their CanExecute methods below depend on MyDivision,
        /// which stays null until a list has been built.
        /// </summary>
        public DelegateCommandManual<object> IncreaseDivisionsCommand
        {
            get { return _IncreaseDivisionsCommand; }
            set { _IncreaseDivisionsCommand = value; }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _DecreaseDivisionsCommand;

        public DelegateCommandManual<object> DecreaseDivisionsCommand
        {
            get { return _DecreaseDivisionsCommand; }
            set { _DecreaseDivisionsCommand = value; }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreasePositionCommand;

        public DelegateCommandManual<object> IncreasePositionCommand
        {
            get { return _IncreasePositionCommand; }
            set { _IncreasePositionCommand = value; }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _DecreasePositionCommand;

        public DelegateCommandManual<object> DecreasePositionCommand
        {
            get { return _DecreasePositionCommand; }
            set { _DecreasePositionCommand = value; }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _ZeroPositionCommand;

        public DelegateCommandManual<object> ZeroPositionCommand
        {
            get { return _ZeroPositionCommand; }
            set { _ZeroPositionCommand = value; }
        }

        /// <summary>
        /// Uses the cached selection index, so it is enabled only below the last item.
        /// </summary>
        private bool IncreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivision != null)
            {
                if (myYSelectedDivisionIndex < MyDivisions.MyItems.Count - 1)
                    return true;
            }
            return false;
        }

        private bool DecreaseDivisionsCommand_CanExecute(object obj)
        {
            if (MyDivision != null)
            {
                if (myYSelectedDivisionIndex > 0)
                    return true;
            }
            return false;
        }

        private bool IncreasePositionCommand_CanExecute(object obj)
        {
            if ((MyDivision != null) && (MyPosition != null))
                return true;
            else
                return false;
        }

        private bool DecreasePositionCommand_CanExecute(object obj)
        {
            if ((MyDivision != null) && (MyPosition != null))
                return true;
            else
                return false;
        }

        private bool ZeroPositionCommand_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Selects the neighbouring item, and the SelectionUpdated handler then updates MyDivision.
        /// An out-of-range index at either end is swallowed silently.
        /// </summary>
        private void IncreaseDivisionsCommand_Execute(object obj)
        {
            try
            {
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
                MyDivisions.MyItems[MyDivisions.MySelectedIndex - 1].IsSelected = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Steps by a tenth of a division; division 2 moves the position by 0.2.
        /// </summary>
        private void IncreasePositionCommand_Execute(object obj)
        {
            MyPosition.MyValue = MyPosition.MyValue + (MyDivision.MyValue / 10);
        }

        private void DecreasePositionCommand_Execute(object obj)
        {
            MyPosition.MyValue = MyPosition.MyValue - (MyDivision.MyValue / 10);
        }

        private void ZeroPositionCommand_Execute(object obj)
        {
            MyPosition.MyValue = 0;
        }

        /// <summary>
        /// Only ZeroPositionCommand gets an initial OnCanExecuteChanged call.
        /// </summary>
        private void InititalizCommands()
        {
            IncreaseDivisionsCommand = new DelegateCommandManual<object>(IncreaseDivisionsCommand_Execute, IncreaseDivisionsCommand_CanExecute);
            DecreaseDivisionsCommand = new DelegateCommandManual<object>(DecreaseDivisionsCommand_Execute, DecreaseDivisionsCommand_CanExecute);
            IncreasePositionCommand = new DelegateCommandManual<object>(IncreasePositionCommand_Execute, IncreasePositionCommand_CanExecute);
            DecreasePositionCommand = new DelegateCommandManual<object>(DecreasePositionCommand_Execute, DecreasePositionCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);
            ZeroPositionCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// yMin and yMax are in division units, mapped to data as y × division − position. A
        /// channel whose converted data lies wholly outside the band is skipped. Otherwise the old
        /// state is recorded for undo, and the band is made to fill ten divisions centred on
        /// screen.
        /// </summary>
        public void AdjustForZoomRegionContinuous(double yMin, double yMax, ZoomInternalOperation zoomOperation)
        {
            if (!IsEnabled)
                return;

            //configure Y

            double currentDiv = MyDivision.MyValue;
            double currentPosition = MyPosition.MyValue;

            // Example: division 2, position 0, yMin -1 and yMax 3 give a data band of -2..6, a
            // middle of 2 and a span of 8.
            double currentYMax = yMax * currentDiv - currentPosition;
            double currentYMin = yMin * currentDiv - currentPosition;

            double yMiddle = (currentYMax + currentYMin) * 0.5;
            double yDelta = currentYMax - currentYMin;

            if (_MyConvertedMaxValue < currentYMin)
                return;
            if (_MyConvertedMinValue > currentYMax)
                return;

            zoomOperation.SubOperations.Add(new Zooming.Helpers.ZoomInternalSubOperation
            {
                Division = MyDivision.MyValue,
                MyChannel = container,
                Position = MyPosition.MyValue
            });

            // Continuing: the new division is 0.8 and the position is -2, so the axis shows 2 ± 4,
            // which is -2..6 again.
            double newDiv = (yDelta) * 0.1;

            newDiv = newDiv > maxPossibleDivision ? maxPossibleDivision : newDiv < minPossibleDivision ? minPossibleDivision : newDiv;
            _OverrideDivisionChangeNotificationForGroups = true;
            MyDivision = new DoublePrePostFormat
            {
                MyPostFix = (MyDivisions.MySelectedItem as DoublePrePostFormat).MyPostFix,
                MyPreFix = "Divs: ",
                MyValue = newDiv
            };
            _OverrideDivisionChangeNotificationForGroups = false;

            _OverridePositionChangeNotificationForGroups = true;
            MyPosition.MyValue = -yMiddle;
            _OverridePositionChangeNotificationForGroups = false;
        }

        /// <summary>
        /// Restores the recorded division and position for entries matching this container by
        /// reference, without notifying the group. If several entries match, the last one applied
        /// wins.
        /// </summary>
        public void UndoZoom(ZoomInternalOperation zoomOperation)
        {
            for (int i = 0; i < zoomOperation.SubOperations.Count; i++)
            {
                if (zoomOperation.SubOperations[i].MyChannel == container)
                {
                    var currentUnitType = MyDivisions.MySelectedItem as DoublePrePostFormat;
                    _OverrideDivisionChangeNotificationForGroups = true;
                    MyDivision = new DoublePrePostFormat
                    {
                        MyPreFix = currentUnitType.MyPreFix,
                        MyPostFix = currentUnitType.MyPostFix,
                        MyValue = zoomOperation.SubOperations[i].Division
                    };
                    _OverrideDivisionChangeNotificationForGroups = false;
                    _OverridePositionChangeNotificationForGroups = true;
                    MyPosition.MyValue = zoomOperation.SubOperations[i].Position;
                    _OverridePositionChangeNotificationForGroups = false;
                }
            }
        }

        [NonSerialized]
        private double _MyDivisionEditable;

        /// <summary>
        /// Text-box backing for the division. NaN and infinity are dropped without notification. A
        /// differing value is clamped to the first and last list item values (500 becomes 100 for a
        /// 0.1..100 list) and becomes a new MyDivision labelled like the selected item.
        /// </summary>
        public double MyDivisionEditable
        {
            get { return _MyDivisionEditable; }
            set
            {
                if (_MyDivisionEditable != value)
                {
                    if (!double.IsInfinity(value) && !double.IsNaN(value))
                    {
                        _MyDivisionEditable = value;
                        if (MyDivision != null)
                        {
                            if (MyDivision.MyValue != _MyDivisionEditable)
                            {
                                if ((!double.IsNaN(_MyDivisionEditable)) && (!double.IsInfinity(_MyDivisionEditable)))
                                {
                                    var selectedUnit = MyDivisions.MySelectedItem as DoublePrePostFormat;
                                    try
                                    {
                                        // With an empty list this indexing throws; the error is
                                        // logged and the unclamped value is used.
                                        if ((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable)
                                            _MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
                                        else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable)
                                            _MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
                                    }
                                    catch (Exception exc)
                                    {
                                        ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, exc);
                                    }

                                    // Without a selected item only the editable field changes and
                                    // MyDivision keeps its value.
                                    if (selectedUnit != null)
                                    {
                                        MyDivision = new DoublePrePostFormat
                                        {
                                            MyPostFix = selectedUnit.MyPostFix,
                                            MyPreFix = selectedUnit.MyPreFix,
                                            MyValue = _MyDivisionEditable
                                        };
                                    }
                                }
                            }
                        }
                        OnPropertyChanged("MyDivisionEditable");
                    }
                }
            }
        }

        [NonSerialized]
        private double _MyPositionEditable;

        /// <summary>
        /// Text-box backing for the position. NaN and infinity are dropped, and other values are
        /// clamped to MinimumPosition..MaximumPosition before being written to MyPosition. The
        /// handler writes the same value back, and the equality check stops the loop.
        /// </summary>
        public double MyPositionEditable
        {
            get { return _MyPositionEditable; }
            set
            {
                if (_MyPositionEditable != value)
                {
                    if (!double.IsInfinity(value) && !double.IsNaN(value))
                    {
                        _MyPositionEditable = value;
                        if (MyPosition.MyValue != _MyPositionEditable)
                        {
                            if ((!double.IsNaN(_MyPositionEditable)) && (!double.IsInfinity(_MyPositionEditable)))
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
        }



        /// <summary>
        /// No object-level validation error is reported.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        /// <summary>
        /// Per-property validation for the two editable fields, flagging NaN only.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string output = null;
                if (columnName == "MyDivisionEditable")
                {
                    if (Double.IsNaN(MyDivisionEditable))
                        output = "Divisions are not correct";
                }
                else
                    if (columnName == "MyPositionEditable")
                    {
                        if (Double.IsNaN(MyPositionEditable))
                            output = "Position Invalid";
                    }
                return output;
            }
        }

        /// <summary>
        /// Stores the unit labels. In RMS mode it also relabels every list item, the current
        /// division and the position in place. dB labels are left untouched.
        /// </summary>
        public void SetUnits(string units)
        {
            currentUnit = units;
            currentPerUnit = units + " / Div";

            if(MySharedSpectrumScope.MyUnit == FFTUnitType.RMS)
            {
                for (int i = 0; i < MyDivisions.MyItems.Count; i++)
                {
                    (MyDivisions.MyItems[i] as DoublePrePostFormat).MyPostFix = currentPerUnit;
                }
                if (MyDivision != null)
                    MyDivision.MyPostFix = currentPerUnit;
                if(MyPosition != null)
                    MyPosition.MyPostFix = currentUnit;
            }
        }
    }
}
