/*
 * Holds the vertical settings of one channel's trace on a spectrum plot shared by all channels.
 * Per channel it keeps a selectable list of per-division steps, a position, the channel's Y axis
 * and its plot trace. Changing the division or the position recomputes the axis range ten
 * divisions tall and hands the new value to the channel group. In the other direction, the group,
 * zoom and auto-set routines can change them without echoing back. Raw spectrum results are
 * converted to the shared unit on a worker task, then pushed to the plot on the WPF dispatcher.
 * Plot-control and list changes are marshalled to their owning threads by the RunInBack/RunOnUI
 * method pairs.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using GeneralItems.Classes;
using norleZo.ApplicationWide;
using Ixvotix.PlotLab;
using GeneralItems.IxvotixWrappers;
using SharedOnlineAndViewer.Helpers;
using System.Windows.Forms;
using norleZo.Channels;
using SharedOnlineAndViewer.SingleInstance;
using System.Windows.Threading;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Methods;
using GeneralItems.Enums;
using Zooming.Interfaces;
using Zooming.Helpers;
using System.Windows.Media;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace norleZo.ScopeSettings
{
	[Serializable]
	public class SpectrumScope : BindableBase, IDisposable, IDataErrorInfo, Grouping.Interfaces.IGroupMemberScope
	{
		[NonSerialized]
		const bool defaultIsSelected = true;
		bool _IsEnabled;
		/// <summary>
		/// Raises OnOffChanged before PropertyChanged, and only on a real change. Visibility is not
		/// updated here; it is recomputed when ValidateChannelVisibilityInBack runs.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _IsEnabled;
			}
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

		[NonSerialized]
		string _MyName;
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
		SharedSpectrumScope _MySharedSpectrumScope;
		public SharedSpectrumScope MySharedSpectrumScope
		{
			get
			{
				return _MySharedSpectrumScope;
			}
			set
			{
				if (_MySharedSpectrumScope != value)
				{
					_MySharedSpectrumScope = value;
					OnPropertyChanged("MySharedSpectrumScope");
				}
			}
		}

		[field: NonSerializedAttribute()]
		public event EventHandler<EventArgs> OnOffChanged;

		/// <summary>
		/// The event is raised with null arguments rather than EventArgs.Empty, so handlers must
		/// not read the arguments.
		/// </summary>
		protected void OnOnOffChangedEvent()
		{
			if (OnOffChanged != null)
			{
				OnOffChanged(this, null);
			}
		}

		/// <summary>
		/// Raised while a division list is rebuilt, during construction and during auto-set
		/// changes.
		/// </summary>
		[NonSerialized]
		bool inLockMode = true;

		[NonSerialized]
		double largestDivision = 0.0;

		[NonSerialized]
		double smallestDivision = 0.0;
		[NonSerialized]
		int myYSelectedDivisionIndex;
		[NonSerialized]
		int maxDivisionIndex = 0;
		/// <summary>
		/// Cleared while the setter of MyDivision highlights a list item, so the selection handler
		/// does not replace a free-form division with the item's rounded value.
		/// </summary>
		[NonSerialized]
		bool shouldDivisionItemRaiseEvent = true;
		/// <summary>
		/// Bounds for dragged, auto-set, zoomed and deserialized divisions. They start at 0.1 and
		/// 100 and are reset by every division-list build to the list's first and last values.
		/// </summary>
		[NonSerialized]
		double minPossibleDivision = 0.1;
		[NonSerialized]
		double maxPossibleDivision = 100.0;

		/// <summary>
		/// The initialisation order matters. The axis and trace lookups need myYAxisIndex and
		/// MySharedSpectrumScope. The position handler and the setter of MyDivision need
		/// MyDivisions to exist. Any exception is logged, and the object is left partly built.
		/// </summary>
		public SpectrumScope(Channel container)
		{
			try
			{
				// The channel index is 1-based. It picks both the additional Y axis and the plot
				// channel, so each channel gets its own axis and trace.
				myYAxisIndex = container.MyChannelIndex;
				MySharedSpectrumScope = AppResources.MyMainViewModel.MySharedSpectrumScope;
				largestDivision = container.MyInfo.MaxPossibleValue;
				smallestDivision = container.MyInfo.MinPossibleValue;
				if (container is norleZo.Inputs.Input)
				{
					// Only inputs carry a unit. Other containers keep the empty unit and a bare "/
					// Div" suffix until SetUnits is called.
					currentUnit = (container as norleZo.Inputs.Input).MyUnits;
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
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Sets the span that the RMS division list must cover. The upper limit is twice the
		/// channel maximum: a maximum of 5 gives a list up to 10. The list is rebuilt only in RMS
		/// mode, because the dB list is a fixed table.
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
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		[NonSerialized]
		bool _OverrideDivisionChangeNotificationForGroups;
		public bool OverrideDivisionChangeNotificationForGroups
		{
			get
			{
				return _OverrideDivisionChangeNotificationForGroups;
			}
			set
			{
				_OverrideDivisionChangeNotificationForGroups = value;
			}
		}

		[NonSerialized]
		DoublePrePostFormat _MyDivision;
		/// <summary>
		/// Every new division is mirrored to the editable value and passed to the channel group,
		/// unless a zoom has set the override. It also moves the list highlight to the nearest item
		/// and resizes the position range and step sizes. Finally it recomputes the axis range.
		/// </summary>
		public DoublePrePostFormat MyDivision
		{
			get
			{
				return _MyDivision;
			}
			set
			{
				if (_MyDivision != value)
				{
					_MyDivision = value;
					// MyDivision already holds this value, so the setter of MyDivisionEditable
					// only stores it and raises its notification; it does not loop back into this
					// setter.
					MyDivisionEditable = MyDivision.MyValue;
					if ((!_OverrideDivisionChangeNotificationForGroups) && (container != null) && (container.MyChannelGroup != null))
						container.MyChannelGroup.UpdateVerticalSpectralDivisions(_MyDivision);
					// Scans for the same object first, then for an equal value, then for the
					// nearest value. With items 1, 2 and 5, a division of 3 picks index 1, because
					// the distance 1 is smaller than 2. The scan stops at the first equal value,
					// so the nearest index is taken only from the items before it.
					bool divisionItemFound = false;
					double smallestDifference = double.PositiveInfinity;
					int smallestDifferrenceIndex = -1;
					double difference = 0;
					for (int i = 0; i < MyDivisions.MyItems.Count; i++)
					{
						if (MyDivisions.MyItems[i] == MyDivision)
						{
							divisionItemFound = true;
							break;
						}
						double itemValue = (MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue;
						if (itemValue == MyDivision.MyValue)
						{
							smallestDifferrenceIndex = i;
							break;
						}
						difference = Math.Abs(itemValue - MyDivision.MyValue);
						if (difference < smallestDifference)
						{
							smallestDifference = difference;
							smallestDifferrenceIndex = i;
						}
					}

					// When the exact object is already in the list, the selection is left alone.
					// An empty list is also left alone.
					if ((!divisionItemFound) && (MyDivisions.MyItems.Count > 0))
					{
						if (smallestDifferrenceIndex < 0)
							smallestDifferrenceIndex = 0;
						shouldDivisionItemRaiseEvent = false;
						MyDivisions.MyItems[smallestDifferrenceIndex].IsSelected = true;
						shouldDivisionItemRaiseEvent = true;
					}

					// The position range spans five divisions on each side. Example: a division of
					// 2 gives a range of -10 to 10, a small change of 0.4, a large change of 2 and
					// AnglePerValue 37.5. That last value is 15 per small change.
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
		public TwoStateSingleSelectableCollection MyDivisions
		{
			get
			{
				return _MyDivisions;
			}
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
		/// The selected index is cached for the CanExecute checks of the step commands, even when
		/// the division itself is not reassigned.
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
		/// The list is created with the application dispatcher. Its SelectionUpdated event drives
		/// MyDivision whenever the user picks an item.
		/// </summary>
		private void InititalizeDivisions()
		{
			MyDivisions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
			MyDivisions.SelectionUpdated += new EventHandler<EventArgs>(MyYDivisions_SelectionUpdated);
		}

		[NonSerialized]
		double baseYDivision = 1;
		[NonSerialized]
		double baseYPositionForDivRef = 0;
		[NonSerialized]
		double pointOfClick = 0;
		/// <summary>
		/// Call at the start of a drag, before ChangeDivision. It stores the division and a
		/// reference offset so the value under the pressed point stays fixed while the scale
		/// changes.
		/// </summary>
		public void SetPressedTimeDivision(double pointOfClick)
		{
			baseYDivision = MyDivision.MyValue;
			this.pointOfClick = pointOfClick;
			baseYPositionForDivRef = baseYDivision * pointOfClick - MyPosition.MyValue;
		}

		/// <summary>
		/// The division scales exponentially with the drag. A ratio deltaY/yDelta of 100 multiplies
		/// it by 1.005^100, about 1.65, so 2 becomes about 3.3. The result is clamped to the
		/// current division limits. The item format of the first list entry is reused.
		/// </summary>
		public void ChangeDivision(double deltaY, double yDelta)
		{
			double newValue = baseYDivision * Math.Pow(1.005, deltaY / yDelta);
			if (newValue > maxPossibleDivision)
				newValue = maxPossibleDivision;
			else if (newValue < minPossibleDivision)
				newValue = minPossibleDivision;
			if (MyDivisions.MyItems.Count > 0)
				if (MyDivision.MyValue != newValue)
				{
					DoublePrePostFormat format = MyDivisions.MyItems[0] as DoublePrePostFormat;
					MyDivision = new DoublePrePostFormat() { MyPostFix = format.MyPostFix, MyPreFix = format.MyPreFix, MyValue = newValue };
				}
			// Re-derived from the values stored in SetPressedTimeDivision. When the new value
			// equals the stored division, the position returns to its pressed value.
			MyPosition.MyValue = newValue * pointOfClick - baseYPositionForDivRef;
		}

		/// <summary>
		/// Returns the power of ten at or below smallestDivision, and reports through one2FiveIndex
		/// where the step sequence should continue. A zero minimum is treated as 0.01. If the
		/// minimum is not below the maximum, the maximum is set to 10000 times the minimum.
		/// </summary>
		private double GetSmallestDivision(out int one2FiveIndex)
		{
			if (smallestDivision == 0)
				smallestDivision = 0.01;
			if (smallestDivision >= largestDivision)
				largestDivision = smallestDivision * 10000;
			// Reads the exponent from E1 notation with invariant culture. For 0.034 this gives a
			// mantissa of 3.4, exponent digits "002" and a minus sign, so the power is -2 and the
			// base step is 0.01. The sign is handled separately because the digits are parsed
			// after it.
			string limitedMinimum = smallestDivision.ToString("E1", CultureInfo.InvariantCulture);
			int signIndex = limitedMinimum.IndexOf('E');
			string limitedMinimumUnsigned = limitedMinimum.Substring(signIndex + 2);
			double power = double.Parse(limitedMinimumUnsigned);
			if (limitedMinimum[signIndex + 1] == '-')
				power *= -1;
			double divisionMin = Math.Pow(10, power);
			double division20 = divisionMin * 2;
			double division50 = divisionMin * 5;
			// This picks where the 1-2-5 sequence starts so that the first step is not far below
			// the minimum. For 0.034, 0.02 is below it and 0.05 is not, so the index is 1; for 0.06
			// both are below it, so the index is 2.
			if (division50 < smallestDivision)
				one2FiveIndex = 2;
			else if (division20 < smallestDivision)
				one2FiveIndex = 1;
			else
				one2FiveIndex = 0;
			return divisionMin;
		}

		/// <summary>
		/// Runs the rebuild synchronously on the application dispatcher when called from another
		/// thread. The caller therefore sees the new list and limits once this returns.
		/// </summary>
		void ValidateRMSDivisionsRunInBack()
		{
			if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
				AppResources.MyDispatcher.Invoke(() =>
				{
					ValidateRMSDivisionsRunOnUI();
				});
			else
				ValidateRMSDivisionsRunOnUI();
		}

		/// <summary>
		/// Rebuilds the RMS list from the base step up to largestDivision. The first item is always
		/// the base step itself. Later items are the base step times the multipliers that follow
		/// one2FiveIndex. The item closest to the previous division is reselected, so a rebuild
		/// keeps the scale as near as possible to what it was.
		/// </summary>
		void ValidateRMSDivisionsRunOnUI()
		{
			inLockMode = true;
			try
			{
				double currentDivision = 1;
				if (MyDivision != null)
					currentDivision = MyDivision.MyValue;

				MyDivisions.Clear();
				int one2FiveIndex = 0;
				double divisionMin = GetSmallestDivision(out one2FiveIndex);
				double closestTo = Math.Abs(divisionMin - currentDivision);
				int closestToIndex = 0;
				int currentIndex = 0;
				double currDivi = divisionMin;
				minPossibleDivision = divisionMin;
				// The loop also stops one short of the end of the multiplier table, because the
				// index is pre-incremented before it is read.
				while ((currDivi <= largestDivision) && (one2FiveIndex < AppConstants.SecondsAndHzMultipliers.Length - 1))
				{
					MyDivisions.AddItem(new DoublePrePostFormat() { MyPostFix = currentPerUnit, MyPreFix = "Divs: ", MyValue = currDivi });
					if (Math.Abs(currDivi - currentDivision) < closestTo)
					{
						closestTo = Math.Abs(currDivi - currentDivision);
						closestToIndex = currentIndex;
					}
					maxPossibleDivision = currDivi;
					// After each item is added, maxPossibleDivision is the value just added. When
					// the loop ends, it is the largest item in the list.
					currDivi = divisionMin * AppConstants.SecondsAndHzMultipliers[++one2FiveIndex];
					currentIndex++;
				}
				// Selecting the item goes through the selection handler with events enabled, so
				// MyDivision becomes this list item.
				MyDivisions.MyItems[closestToIndex].IsSelected = true;
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
			inLockMode = false;
		}

		[NonSerialized]
		bool _OverridePositionChangeNotificationForGroups;
		public bool OverridePositionChangeNotificationForGroups
		{
			get
			{
				return _OverridePositionChangeNotificationForGroups;
			}
			set
			{
				_OverridePositionChangeNotificationForGroups = value;
			}
		}

		[NonSerialized]
		const double defaultPosition = 0;
		DoublePrePostFormat _MyPosition;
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

		/// <summary>
		/// The position starts at zero. Its ValueUpdated event is the single path through which
		/// position changes reach the editable mirror, the group and the axis.
		/// </summary>
		private void InititalizePosition()
		{
			MyPosition = new DoublePrePostFormat() { MyPreFix = "Pos :", MyValue = defaultPosition };
			MyPosition.ValueUpdated += new EventHandler<EventArgs>(MyYPosition_NumericValueUpdated);
		}

		/// <summary>
		/// Runs on every position change, including programmatic ones. Each change redraws the axis
		/// range, and it is forwarded to the group unless a zoom has set the override.
		/// </summary>
		private void MyYPosition_NumericValueUpdated(object sender, EventArgs e)
		{
			MyPositionEditable = MyPosition.MyValue;
			if ((!_OverridePositionChangeNotificationForGroups) && (container != null) && (container.MyChannelGroup != null))
				container.MyChannelGroup.UpdateVerticalSpectralPosition(_MyPositionEditable);
			ValidateAxisRunInBack();
		}

		[NonSerialized]
		double baseYPosition = 0;
		public void SetPressedTimePosition()
		{
			baseYPosition = _MyPositionEditable;
		}

		/// <summary>
		/// Call after SetPressedTimePosition. A drag of 10 units moves the position by one
		/// division; with a division of 5 and a drag of 10, the position drops by 5.
		/// </summary>
		public void ChangePosition(double deltaY)
		{
			MyPosition.MyValue = baseYPosition - deltaY * (MyDivision.MyValue / 10);
		}

		/// <summary>
		/// MyResults is written from outside. The converted copy is reallocated only when the
		/// result length changes.
		/// </summary>
		[NonSerialized]
		public double[] MyConvertedResults = new double[0];
		[NonSerialized]
		public double[] MyResults = new double[0];

		[NonSerialized]
		string currentUnit = "";
		[NonSerialized]
		string currentPerUnit = "/ Div";

		/// <summary>
		/// Rebuilds the division list for the shared unit and resets the position to zero with the
		/// matching suffix. Units other than decibel and RMS leave the list empty.
		/// </summary>
		public void ValidateUnitsRunOnUI()
		{
			MyDivisions.Clear();
			if (MySharedSpectrumScope.MyUnit == FFTUnitType.decibel)
			{
				for (int i = 0; i < AppConstants.SpectrumYDivsdB.Length; i++)
				{
					MyDivisions.AddItem(new DoublePrePostFormat() { MyPreFix = "Divs :", MyPostFix = "dB / Div", MyValue = AppConstants.SpectrumYDivsdB[i] });
				}

				minPossibleDivision = AppConstants.SpectrumYDivsdB[0];
				maxDivisionIndex = MyDivisions.MyItems.Count - 1;
				maxPossibleDivision = AppConstants.SpectrumYDivsdB[maxDivisionIndex];
				// The middle of the table is selected by integer division: with 7 items, index 3.
				MyDivisions.MyItems[maxDivisionIndex / 2].IsSelected = true;

				MyPosition.MyPostFix = "dB";
				MyPosition.MyValue = defaultPosition;

			}
			else if (MySharedSpectrumScope.MyUnit == FFTUnitType.RMS)
			{
				// The RMS rebuild clears the list first. Selection afterwards again takes the
				// middle item, overriding the closest-match pick made during the rebuild.
				MyDivisions.AddItem(new DoublePrePostFormat() { MyPreFix = "Divs :", MyPostFix = currentPerUnit, MyValue = largestDivision });
				ValidateRMSDivisionsRunOnUI();
				maxDivisionIndex = MyDivisions.MyItems.Count - 1;
				MyDivisions.MyItems[maxDivisionIndex / 2].IsSelected = true;

				MyPosition.MyPostFix = currentUnit;
				MyPosition.MyValue = defaultPosition;
			}
		}

		double dBPosition;
		double dBDivision;
		double RMSPosition;
		double RMSDivision;
		/// <summary>
		/// Copies enablement and the saved dB and RMS settings from a stored instance, clamps and
		/// sanitises them, then applies the pair for the current unit. The clamping uses the
		/// division limits left by the latest list build, so the list for the current unit must be
		/// built before this call. A null source restores the defaults.
		/// </summary>
		public void DeSerialize(SpectrumScope source)
		{
			try
			{
				if (source != null)
				{
					IsEnabled = source.IsEnabled;
					dBPosition = source.dBPosition;
					dBDivision = source.dBDivision;
					RMSPosition = source.RMSPosition;
					RMSDivision = source.RMSDivision;

					if (dBDivision < minPossibleDivision)
						dBDivision = minPossibleDivision;
					else if (dBDivision > maxPossibleDivision)
						dBDivision = maxPossibleDivision;

					if (RMSDivision < minPossibleDivision)
						RMSDivision = minPossibleDivision;
					else if (RMSDivision > maxPossibleDivision)
						RMSDivision = maxPossibleDivision;

					if ((double.IsNaN(dBPosition)) || double.IsInfinity(dBPosition))
						dBPosition = defaultPosition;
					if ((double.IsNaN(RMSPosition)) || double.IsInfinity(RMSPosition))
						RMSPosition = defaultPosition;

					// Only the pair for the active unit is applied. The other pair is kept in its
					// field unchanged.
					switch (MySharedSpectrumScope.MyUnit)
					{
						case FFTUnitType.decibel:
							MyDivision = new DoublePrePostFormat() { MyPreFix = "Divs :", MyPostFix = "dB / Div", MyValue = dBDivision };
							MyPosition.MyValue = dBPosition;
							break;
						case FFTUnitType.RMS:
							MyDivision = new DoublePrePostFormat() { MyPreFix = "Divs :", MyPostFix = currentPerUnit, MyValue = RMSDivision };
							MyPosition.MyValue = RMSPosition;
							break;
					}
				}
				else
				{
					IsEnabled = defaultIsSelected;
					MyPosition.MyValue = defaultPosition;
					MyDivisions.DeSerialize(null);
				}
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Detaches every handler attached by this object and hides its trace and zero line. It
		/// then drops the container, so later visibility checks only unsubscribe. Delegates are
		/// removed by target and method, so the new delegates match the ones added earlier.
		/// </summary>
		public void Dispose()
		{
			SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);
			container.UsageChanged -= new EventHandler<EventArgs>(Container_UsageChanged);
			MyDivisions.SelectionUpdated -= new EventHandler<EventArgs>(MyYDivisions_SelectionUpdated);
			MyPosition.ValueUpdated -= new EventHandler<EventArgs>(MyYPosition_NumericValueUpdated);
			MyChannel.Visible = false;
			myYAxis.DataView.ZeroLine.Visible = false;
			container = null;
			ClearDataRunOnUI();
		}

		[NonSerialized]
		AdditionalScopeYAxis myYAxis;
		[NonSerialized]
		short myYAxisIndex;
		[NonSerialized]
		double _MyConvertedMaxValue;
		[NonSerialized]
		double _MyConvertedMinValue;
		[NonSerialized]
		double _MyMaxValue;
		[NonSerialized]
		double _MyMinValue;
		[NonSerialized]
		ScopeChannel _MyChannel;

		/// <summary>
		/// Axes are addressed 1-based. With index 3 and one existing additional axis, two axes are
		/// added before index 2 of the collection is taken.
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
		/// Computes a range ten divisions tall around the negated position. With division 10 and
		/// position 20, max is 30 and min is -70. The bounds are computed first and passed as
		/// values, so the plot thread draws this call's range even if they change before it runs.
		/// </summary>
		private void ValidateAxisRunInBack()
		{
			if ((MyDivision != null) && (MyPosition != null))
			{
				double tempMax = -MyPosition.MyValue + 5 * MyDivision.MyValue;
				double tempMin = -MyPosition.MyValue - 5 * MyDivision.MyValue;
				// BeginInvoke does not wait, so the axis may still show the old range when this
				// method returns.
				if (MySharedSpectrumScope.MyScope.InvokeRequired)
					MySharedSpectrumScope.MyScope.BeginInvoke(new TwoDoublesDelegate(ValidateAxisRunOnUI), tempMax, tempMin);
				else
					ValidateAxisRunOnUI(tempMax, tempMin);
			}
		}

		delegate void TwoDoublesDelegate(double max, double min);

		private void ValidateAxisRunOnUI(double max, double min)
		{
			try
			{
				myYAxis.Max.DataValue = max;
				myYAxis.Max.Value = max;
				myYAxis.Min.DataValue = min;
				myYAxis.Min.Value = min;
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		public double MyConvertedMaxValue
		{
			get
			{
				return _MyConvertedMaxValue;
			}
			set
			{
				_MyConvertedMaxValue = value;
			}
		}

		public double MyConvertedMinValue
		{
			get
			{
				return _MyConvertedMinValue;
			}
			set
			{
				_MyConvertedMinValue = value;
			}
		}

		public double MyMaxValue
		{
			get
			{
				return _MyMaxValue;
			}
			set
			{
				_MyMaxValue = value;
			}
		}

		public double MyMinValue
		{
			get
			{
				return _MyMinValue;
			}
			set
			{
				_MyMinValue = value;
			}
		}

		/// <summary>
		/// Clears the trace on the plot control's thread, asynchronously when called from
		/// elsewhere.
		/// </summary>
		public void ClearDataRunInBack()
		{
			if (MySharedSpectrumScope.MyScope.InvokeRequired)
				MySharedSpectrumScope.MyScope.BeginInvoke(new EmptyDelegate(ClearDataRunOnUI));
			else
				ClearDataRunOnUI();
		}

		delegate void EmptyDelegate();

		private void ClearDataRunOnUI()
		{
			try
			{
				MyChannel.Data.Clear();
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		/// <summary>
		/// Cleared by the display path when it finishes. Callers may poll it to skip starting a
		/// second display while one is running.
		/// </summary>
		[NonSerialized]
		public volatile bool IsDisplayInProgress = false;

		/// <summary>
		/// Counts itself in the shared queued-changes counter under its lock for as long as it
		/// runs. The finally block always decrements the counter and clears the progress flag.
		/// Cancellation is ignored; other errors are logged.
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
					DisplayDataRunOnAsync();
				}
				catch (TaskCanceledException)
				{
				}
				catch (Exception ex)
				{
					ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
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
		/// Can be called directly or through DisplayAsync. An empty result array leaves the trace
		/// showing its previous data.
		/// </summary>
		public void DisplayDataRunOnAsync()
		{
			// Takes one reference to MyResults, so the whole pass works on the same array even if
			// another thread assigns a new one.
			double[] tempSource = MyResults;

			if (tempSource.Length > 0)
			{
				lock (MyConvertedResults)
				{
					GenericMethods.GetMinMaxValues(tempSource, out _MyMinValue, out _MyMaxValue);

					if (MyConvertedResults.Length != tempSource.Length)
						MyConvertedResults = new double[tempSource.Length];

					// The raw maximum is passed into the conversion. The min and max are
					// recomputed afterwards so the zoom checks compare against values in the
					// displayed unit.
					UnitConverter.ConvertNSByRef(ref tempSource, MySharedSpectrumScope.MyUnit, ref MyConvertedResults, MyMaxValue);

					GenericMethods.GetMinMaxValues(MyConvertedResults, ref _MyConvertedMinValue, ref _MyConvertedMaxValue);
				}

				// Waits on the UI thread through a synchronous Invoke, so the worker stays busy
				// until the plot has the data.
				DisplayDataRunInBack();
			}
			IsDisplayInProgress = false;
		}

		private void DisplayDataRunInBack()
		{
			if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
				AppResources.MyDispatcher.Invoke(() =>
				{
					DisplayDataRunOnUI();
				}, System.Windows.Threading.DispatcherPriority.Normal);
			else
				DisplayDataRunOnUI();
		}

		/// <summary>
		/// Sends the converted array to the trace as Y data, or clears the trace when the array is
		/// empty. The inner catch logs plotting errors separately from errors in reading the array.
		/// </summary>
		private void DisplayDataRunOnUI()
		{
			try
			{
				double[] tempSource = MyConvertedResults;

				if (tempSource.Length == 0)
					MyChannel.Data.Clear();
				else
				{
					try
					{
						MyChannel.Data.SetYData(tempSource);
					}
					catch (Exception ex)
					{
						ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
					}
				}
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		public void BulkValidateAll(double minChannelValue, double maxChannelValue)
		{
			BulkValidateRunInBack();
			BulkValidateRunOnUI(minChannelValue, maxChannelValue);
		}

		public void BulkValidateRunInBack()
		{
		}

		/// <summary>
		/// Order matters. Visibility is queued first. The limits are then set before the unit list
		/// is built from them. Last, the axis is redrawn from the division that the list build
		/// selected.
		/// </summary>
		public void BulkValidateRunOnUI(double minChannelValue, double maxChannelValue)
		{
			ValidateChannelVisibilityInBack();
			ValidateMinMaxLimitForDivisions(minChannelValue, maxChannelValue);
			ValidateUnitsRunOnUI();
			ValidateAxisRunInBack();
		}

		/// <summary>
		/// Selects the first item strictly above the reference, so the list is expected in
		/// ascending order. With items 1, 2, 5 and 10 and a reference of 2, it picks 5. If none is
		/// larger, as with NaN, it picks the last item.
		/// </summary>
		public void SetDevisionGreaterThanRefDiscreet(double referenece)
		{
			inLockMode = true;
			bool found = false;
			for (int i = 0; i < MyDivisions.MyItems.Count; i++)
			{
				if ((MyDivisions.MyItems[i] as DoublePrePostFormat).MyValue > referenece)
				{
					MyDivisions.MyItems[i].IsSelected = true;
					found = true;
					break;
				}
			}
			if (!found)
				MyDivisions.MyItems[MyDivisions.MyItems.Count - 1].IsSelected = true;
			inLockMode = false;
		}

		/// <summary>
		/// A finite reference gives a free division 20 percent above it, clamped: 4 becomes 4.8.
		/// NaN and both infinities fall back to the list. Positive infinity and NaN then pick the
		/// last item, and negative infinity picks the first.
		/// </summary>
		public void SetDevisionGreaterThanRefContinuous(double referenece)
		{
			if ((referenece > double.NegativeInfinity) && (referenece < double.PositiveInfinity))
			{
				inLockMode = true;
				double newDivision = referenece * 1.2;
				newDivision = newDivision > maxPossibleDivision ? maxPossibleDivision : newDivision < minPossibleDivision ? minPossibleDivision : newDivision;

				DoublePrePostFormat format = MyDivisions.MyItems[0] as DoublePrePostFormat;
				MyDivision = new DoublePrePostFormat() { MyPreFix = format.MyPreFix, MyPostFix = format.MyPostFix, MyValue = newDivision };
				inLockMode = false;
			}
			else
				SetDevisionGreaterThanRefDiscreet(referenece);
		}

		/// <summary>
		/// Scales the main-axis position by this channel's division and subtracts the offset. If
		/// that is not finite, only the scaled main position is used.
		/// </summary>
		public void SetPositionForAutoSet(double positonMainAxis, double position)
		{
			inLockMode = true;
			double newPosition = positonMainAxis * MyDivision.MyValue - position;
			MyPosition.MyValue = (!double.IsInfinity(newPosition) && !double.IsNaN(newPosition)) ? newPosition : positonMainAxis * MyDivision.MyValue;
			inLockMode = false;
		}

		public ScopeChannel MyChannel
		{
			get
			{
				return _MyChannel;
			}
			set
			{
				_MyChannel = value;
			}
		}

		/// <summary>
		/// Channels are addressed 1-based like axes. Each trace is bound to its own Y axis and to
		/// the first X axis.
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
		/// Gives the trace, the axis, the axis track and the zero line the same color, so each axis
		/// is easy to match with its trace.
		/// </summary>
		public void ApplyColorChannelRunOnUI(System.Drawing.Color color)
		{
			MyChannel.Color = color;
			myYAxis.Color = color;
			myYAxis.TrackColor = color;
			myYAxis.DataView.ZeroLine.Pen.Color = color;
		}

		/// <summary>
		/// Unlike the RMS rebuild, this queues work on the dispatcher at background priority
		/// without waiting, when called from another thread.
		/// </summary>
		public void ValidateChannelVisibilityInBack()
		{
			if (AppResources.MyDispatcher != Dispatcher.FromThread(Thread.CurrentThread))
				AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(ValidateChannelVisibilityRunOnUI), DispatcherPriority.Background);
			else
				ValidateChannelVisibilityRunOnUI();
		}

		/// <summary>
		/// The trace and zero line are shown only when the scope is enabled and the shared
		/// connection is up. The connection handler is attached only while enabled.
		/// </summary>
		private void ValidateChannelVisibilityRunOnUI()
		{
			try
			{
				if (container != null)
				{
					bool localIsVisisble = IsEnabled;

					// Unsubscribing first keeps at most one connection handler attached, however
					// often this runs.
					SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);
					if (localIsVisisble)
						SharedFlags.Instance.ConnectionChanged += new EventHandler<EventArgs>(MainConnectionChanged);
					localIsVisisble &= SharedFlags.Instance.IsConnected;

					try
					{
						if (MyChannel != null)
							MyChannel.Visible = localIsVisisble;

						if ((myYAxis != null) && (myYAxis.DataView != null) && (myYAxis.DataView.ZeroLine != null))
							myYAxis.DataView.ZeroLine.Visible = localIsVisisble;
					}
					catch (Exception ex)
					{
						ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
					}
				}
				else
					SharedFlags.Instance.ConnectionChanged -= new EventHandler<EventArgs>(MainConnectionChanged);
			}
			catch (Exception ex)
			{
				ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
			}
		}

		private void MainConnectionChanged(object sender, EventArgs e)
		{
			ValidateChannelVisibilityInBack();
		}

		[NonSerialized]
		double _MinYPosition;
		public double MinYPosition
		{
			get
			{
				return _MinYPosition;
			}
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
		double _MaxYPosition;
		public double MaxYPosition
		{
			get
			{
				return _MaxYPosition;
			}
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
		double _SmallChange;
		public double SmallChange
		{
			get
			{
				return _SmallChange;
			}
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
			get
			{
				return _LargeChange;
			}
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
			get
			{
				return _AnglePerValue;
			}
			set
			{
				_AnglePerValue = value;
				OnPropertyChanged("AnglePerValue");
			}
		}

		[NonSerialized]
		Channel container;

		/// <summary>
		/// These limits are used only by the editable position setter. They default to the full
		/// double range.
		/// </summary>
		[NonSerialized]
		double _MaximumPosition = double.MaxValue;
		public double MaximumPosition
		{
			get
			{
				return _MaximumPosition;
			}
			set
			{
				_MaximumPosition = value;
			}
		}

		[NonSerialized]
		double _MinimumPosition = double.MinValue;
		public double MinimumPosition
		{
			get
			{
				return _MinimumPosition;
			}
			set
			{
				_MinimumPosition = value;
			}
		}
		/// <summary>
		/// Removing the handler before adding it keeps a single subscription if the same container
		/// is initialised twice.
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

		[NonSerialized]
		DelegateCommandManual<object> _IncreaseDivisionsCommand;
		public DelegateCommandManual<object> IncreaseDivisionsCommand
		{
			get
			{
				return _IncreaseDivisionsCommand;
			}
			set
			{
				_IncreaseDivisionsCommand = value;
			}
		}

		[NonSerialized]
		DelegateCommandManual<object> _DecreaseDivisionsCommand;
		public DelegateCommandManual<object> DecreaseDivisionsCommand
		{
			get
			{
				return _DecreaseDivisionsCommand;
			}
			set
			{
				_DecreaseDivisionsCommand = value;
			}
		}

		/// <summary>
		/// Uses the index cached by the selection handler. Increase is allowed below the last item,
		/// and decrease above the first.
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

		/// <summary>
		/// Selecting the next or previous list item raises the selection handler, which sets
		/// MyDivision. A step past either end is caught and ignored.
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

		[NonSerialized]
		DelegateCommandManual<object> _IncreasePositionCommand;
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

		[NonSerialized]
		DelegateCommandManual<object> _DecreasePositionCommand;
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

		[NonSerialized]
		DelegateCommandManual<object> _ZeroPositionCommand;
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
		/// Moves the position by a tenth of a division. With division 5, each step is 0.5.
		/// </summary>
		private void IncreasePositionCommand_Execute(object obj)
		{
			MyPosition.MyValue += MyDivision.MyValue / 10.0;
		}

		private void DecreasePositionCommand_Execute(object obj)
		{
			MyPosition.MyValue -= MyDivision.MyValue / 10.0;
		}

		private void ZeroPositionCommand_Execute(object obj)
		{
			MyPosition.MyValue = 0;
		}

		/// <summary>
		/// The commands are created last in the constructor, because their checks read MyDivision,
		/// MyPosition and the list. The zero command is always executable, so it is refreshed once
		/// at creation.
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

		[NonSerialized]
		double _MyDivisionEditable;

		/// <summary>
		/// Text-box side of the division. NaN and infinities are rejected. A new value is clamped
		/// to the first and last list items and applied as a free division, with the selected
		/// item's prefix and suffix. With items from 0.01 to 50, entering 80 gives 50.
		/// </summary>
		public double MyDivisionEditable
		{
			get
			{
				return _MyDivisionEditable;
			}
			set
			{
				if (_MyDivisionEditable != value)
				{
					if (double.IsInfinity(value) || double.IsNaN(value))
						return;

					_MyDivisionEditable = value;
					if ((MyDivision != null) && (MyDivision.MyValue != _MyDivisionEditable) && (!double.IsNaN(_MyDivisionEditable)) && (!double.IsInfinity(_MyDivisionEditable)))
					{
						DoublePrePostFormat fwdFormat = MyDivisions.MySelectedItem as DoublePrePostFormat;
						try
						{
							if ((MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue > _MyDivisionEditable)
								_MyDivisionEditable = (MyDivisions.MyItems[0] as DoublePrePostFormat).MyValue;
							else if ((MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue < _MyDivisionEditable)
								_MyDivisionEditable = (MyDivisions.MyItems[MyDivisions.ItemsCountMinus1] as DoublePrePostFormat).MyValue;
						}
						catch (Exception ex)
						{
							ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
						}
						// Without a selected item, the clamped value is stored but MyDivision
						// keeps its old value.
						if (fwdFormat != null)
						{
							MyDivision = new DoublePrePostFormat() { MyPostFix = fwdFormat.MyPostFix, MyPreFix = fwdFormat.MyPreFix, MyValue = _MyDivisionEditable };
						}
					}
					OnPropertyChanged("MyDivisionEditable");
				}
			}
		}

		[NonSerialized]
		double _MyPositionEditable;

		/// <summary>
		/// Text-box side of the position. Non-finite input is rejected. A new value is clamped to
		/// MinimumPosition and MaximumPosition and written to MyPosition. The ValueUpdated handler
		/// then writes the same value back here, and since it is unchanged, no loop follows.
		/// </summary>
		public double MyPositionEditable
		{
			get
			{
				return _MyPositionEditable;
			}
			set
			{
				if (_MyPositionEditable != value)
				{
					if (double.IsInfinity(value) || double.IsNaN(value))
						return;

					_MyPositionEditable = value;
					if ((MyPosition.MyValue != _MyPositionEditable) && (!double.IsNaN(_MyPositionEditable)) && (!double.IsInfinity(_MyPositionEditable)))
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
		/// Zooms this channel to a rectangle given in main-axis division units. Disabled scopes are
		/// skipped. So are scopes whose converted data lies wholly outside the rectangle. The
		/// previous division and position are recorded so UndoZoom can restore them.
		/// </summary>
		public void AdjustForZoomRegionContinuous(double yMin, double yMax, ZoomInternalOperation zoomOperation)
		{
			if (!IsEnabled)
				return;

			double currentDivisionValue = MyDivision.MyValue;
			double currentPositionValue = MyPosition.MyValue;

			// Converts the zoom bounds into this channel's values. With division 10, position 0,
			// yMin -1 and yMax 3, the bounds are -10 and 30 and the midpoint is 10. The new
			// division is then 4 and the position -10, which gives an axis range of -10 to 30.
			double max2 = yMax * currentDivisionValue - currentPositionValue;
			double min2 = yMin * currentDivisionValue - currentPositionValue;
			double mid = (max2 + min2) * 0.5;

			if (MyConvertedMaxValue < min2)
				return;

			if (MyConvertedMinValue > max2)
				return;

			zoomOperation.SubOperations.Add(new Zooming.Helpers.ZoomInternalSubOperation() { Division = MyDivision.MyValue, MyChannel = container, Position = MyPosition.MyValue });

			double newDivisionValue = (max2 - min2) * 0.1;

			newDivisionValue = newDivisionValue > maxPossibleDivision ? maxPossibleDivision : newDivisionValue < minPossibleDivision ? minPossibleDivision : newDivisionValue;
			// Each zoomed scope handles its own change, so propagation to the group is suppressed
			// around both assignments.
			_OverrideDivisionChangeNotificationForGroups = true;

			MyDivision = new DoublePrePostFormat() { MyPostFix = (MyDivisions.MySelectedItem as DoublePrePostFormat).MyPostFix, MyPreFix = "Divs: ", MyValue = newDivisionValue };

			_OverrideDivisionChangeNotificationForGroups = false;

			double newYOffsetValue = -mid;

			_OverridePositionChangeNotificationForGroups = true;

			MyPosition.MyValue = newYOffsetValue;

			_OverridePositionChangeNotificationForGroups = false;
		}

		/// <summary>
		/// Restores the division and position recorded for this scope's container, keeping the
		/// selected item's formatting. Group propagation is suppressed around each restore.
		/// </summary>
		public void UndoZoom(ZoomInternalOperation zoomOperation)
		{
			for (int i = 0; i < zoomOperation.SubOperations.Count; i++)
			{
				if (zoomOperation.SubOperations[i].MyChannel == container)
				{
					DoublePrePostFormat fwdFormat = MyDivisions.MySelectedItem as DoublePrePostFormat;
					_OverrideDivisionChangeNotificationForGroups = true;
					MyDivision = new DoublePrePostFormat() { MyPreFix = fwdFormat.MyPreFix, MyPostFix = fwdFormat.MyPostFix, MyValue = zoomOperation.SubOperations[i].Division };
					_OverrideDivisionChangeNotificationForGroups = false;

					_OverridePositionChangeNotificationForGroups = true;
					MyPosition.MyValue = zoomOperation.SubOperations[i].Position;
					_OverridePositionChangeNotificationForGroups = false;
				}
			}
		}

		public string Error
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Validation lookup used by the binding. Only the two editable values are checked, and
		/// only NaN is reported.
		/// </summary>
		public string this[string columnName]
		{
			get
			{
				string finalString = null;
				if (columnName == "MyDivisionEditable")
				{
					if (double.IsNaN(MyDivisionEditable))
						finalString = "Divisions are not correct";
				}
				else if (columnName == "MyPositionEditable")
				{
					if (double.IsNaN(MyPositionEditable))
						finalString = "Position Invalid";
				}
				return finalString;
			}
		}

		/// <summary>
		/// Stores the new unit and rebuilds the per-division suffix. Only RMS items and values are
		/// retitled, because dB labels keep their fixed suffix.
		/// </summary>
		public void SetUnits(string units)
		{
			currentUnit = units;
			currentPerUnit = units + " / Div";

			if (MySharedSpectrumScope.MyUnit == FFTUnitType.RMS)
			{
				for (int i = 0; i < MyDivisions.MyItems.Count; i++)
				{
					(MyDivisions.MyItems[i] as DoublePrePostFormat).MyPostFix = currentPerUnit;
				}

				if (MyDivision != null)
					MyDivision.MyPostFix = currentPerUnit;

				if (MyPosition != null)
					MyPosition.MyPostFix = currentUnit;
			}
		}
	}
}
