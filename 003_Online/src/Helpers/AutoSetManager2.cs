/*
 * Runs an autoset of the oscilloscope and spectrum views on a background task. AutoSetRunOnAsync
 * counts the channel groups shown in each view. It has FindExtrapolation set the oscilloscope
 * divisions and pick a trigger input from measured signal periods, then sets each group's vertical
 * range and the spectrum's frequency range. Hand-offs with the acquisition side go through
 * AppInfo.BufferedMode and AppFlagsAndLocks.ReportAutoSetInternalEvent: a step sets a request
 * mode, blocks on the event, then reads AutoSetData. SelectedInputForTrigger carries
 * FindExtrapolation's choice into AutoSetSpatialY, which sets the trigger level from it. The run
 * holds BasicFlagsAndLocks.LockChanges and restores the previous buffered mode at the end.
 */
using Online.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using GeneralItems.Classes;
using GeneralItems.Enums;
using GeneralItems.FlagsAndLocks;
using Grouping;
using Measurements.Managers;
using Online.Channels;
using Online.Inputs;
using Online.Operations;

namespace Online.Helpers
{
    public class AutoSetManager2
    {
        private readonly AppResources myAppResources;
        /// <summary>
        /// Set in FindExtrapolation to each input in turn. After a run it holds the last input
        /// examined, which is the trigger input when one was found.
        /// </summary>
        public Input SelectedInput;
        /// <summary>
        /// Lower bound for average/period in FindExtrapolation's consistency check. Example:
        /// periods 10, 10, 11 average 10.33, and 10.33/11 = 0.94 passes. Periods 10, 10, 12 average
        /// 10.67, and 10.67/12 = 0.89 fails.
        /// </summary>
        private const double periodDifferenceAllowed = 0.9;
        private const decimal MaxTimeSpanForTrigger = 0.5M;

        #region "Command Implementation"

        private DelegateCommandManual<object> _AutoSetCmd;
        /// <summary>
        /// Command for the autoset, built in the constructor with AutoSetCmd_Execute and a
        /// CanExecute that always returns true.
        /// </summary>
        public DelegateCommandManual<object> AutoSetCmd
        {
            get { return _AutoSetCmd; }
            set { _AutoSetCmd = value; }
        }

        private bool AutoSetCmd_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Moves the run onto a thread-pool task, since it blocks on ReportAutoSetInternalEvent and
        /// would otherwise stall the calling thread. Exceptions are caught and written through
        /// ErrorFileStream inside the task, so none escape this async void method.
        /// </summary>
        private async void AutoSetCmd_Execute(object obj)
        {
            await Task.Run(() =>
               {
                   try
                   {
                       AutoSetRunOnAsync();
                   }
                   catch (Exception e)
                   {
                       ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                   }
               });
        }
        #endregion
        /// <summary>
        /// Sample buffer for FindExtrapolation. It is sized to MaxAutoSetIndex (6000) and read as
        /// three blocks of 2000 after each data request. It is replaced by an empty array when the
        /// search ends normally.
        /// </summary>
        public double[] AutoSetData = new double[0];
        public int MaxAutoSetIndex = 0;
        public int ReachedAutoSetIndex = 0;
        public long StartIndex = 0;
        /// <summary>
        /// AllApplicable is called on it in the constructor, before any Compute. FindExtrapolation
        /// reads only its MyPeriod result.
        /// </summary>
        MeasurementManager myMeasurementManager = new MeasurementManager();
        /// <summary>
        /// Null unless FindExtrapolation found a stable period. AutoSetSpatialY compares channels
        /// against it to decide which one sets the trigger level.
        /// </summary>
        Input SelectedInputForTrigger = null;
        public int CurrentExtrapolation = 1;
        /// <summary>
        /// Creates AutoSetCmd and raises its CanExecuteChanged once, so a bound control re-reads
        /// CanExecute.
        /// </summary>
        public AutoSetManager2(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            myMeasurementManager.AllApplicable();
            AutoSetCmd = new DelegateCommandManual<object>(AutoSetCmd_Execute, AutoSetCmd_CanExecute);
            AutoSetCmd.OnCanExecuteChanged();
        }

        #region "Autoset Main"
        /// <summary>
        /// Order matters. Groups are counted first. The oscilloscope is handled next: divisions and
        /// trigger input, then a wait in AutoSetSpec mode, then vertical ranges. The spectrum comes
        /// last: vertical ranges, then frequency range. Each wait is followed by a fresh
        /// IsConnected check, since the connection can drop while blocked.
        /// </summary>
        void AutoSetRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                var previousMode = AppInfo.BufferedMode;
                AppInfo.BufferedMode = OperationalModeType.ContinuewiseScrollPauseLH;
                AppResources.DisableBoth("AutoSetRunOnAsync");

                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                try
                {

                    // Counts are taken once here; a view whose count is zero is left untouched.
                    int m = FindNoOfOnOscilloscopes();
                    int n = FindNoOfOnFFTs();
                    AppInfo.BufferedMode = OperationalModeType.DataBased;
                    AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............" + Environment.NewLine + "Setting Oscilloscope";
                    if (m > 0)
                    {
                        AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = true;
                        FindExtrapolation();
                        if (SharedFlags.Instance.IsConnected)
                        {
                            AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = true;
                            AppInfo.BufferedMode = OperationalModeType.AutoSetSpec;
                            // Blocks with no timeout until the event is signalled. LockChanges
                            // stays held meanwhile, so other code waiting on that lock waits too.
                            AppFlagsAndLocks.ReportAutoSetInternalEvent.WaitOne();
                            if (SharedFlags.Instance.IsConnected)
                            {
                                AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = true;
                                AppInfo.BufferedMode = OperationalModeType.DataBased;
                                AutoSetSpatialY(m);
                            }
                        }
                    }
                    AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............" + Environment.NewLine + "Setting Spectrum";
                    // AutoSetSpectralY runs before AutoSetSpectralX, which reads each channel's
                    // MySpectralMinAfterAutoSet and MySpectralMaxAfterAutoSet.
                    if (n > 0)
                        if (SharedFlags.Instance.IsConnected)
                        {
                            AutoSetSpectralY(n);
                            AutoSetSpectralX();
                        }
                }
                catch (Exception e)
                {
                    // Only logged. The busy window is still closed and the previous mode and
                    // enabled state restored below, since those steps sit outside the try.
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();

                AppInfo.BufferedMode = previousMode;
                AppResources.EnableBoth("AutoSetRunOnAsync");
            }
        }

        /// <summary>
        /// Takes each input shown in the oscilloscope view, in list order, and tries a rising
        /// series of extrapolation factors. For each factor it requests one capture, waits, and
        /// measures the period in samples 0–1999, 2000–3999 and 4000–5999. The first factor whose
        /// three periods agree sets the divisions from the largest period and makes that input the
        /// trigger input, ending the search. Disconnection returns at once; closing the application
        /// stops the current input's factors.
        /// </summary>
        private void FindExtrapolation()
        {
            // find extrapolation
            SelectedInputForTrigger = null;
            for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
            {
                SelectedInput = AppResources.MyMainViewModel.MyInputs[i];
                if (!SelectedInput.IsSelectedSpatialBuffered)
                    continue;
                List<int> allExtrapolations = new List<int>();
                decimal maxRateInMs = SelectedInput.MyHABIV.DecimalSamplingRate;
                // Example: a sampling rate of 100000 gives 50000, and 50000 / 2000 gives a maximum
                // extrapolation of 25, so the tried list is 1, 5, 25. A rate below 4000 gives a
                // maximum of 1, so the list is 1.
                decimal minRateInTimeSpan = 0.5M * maxRateInMs;
                // Never below 1, so a slow rate still gives one try. The cast truncates: 0.5 ×
                // 70000 / 2000 = 17.5 becomes 17.
                int maxExtrapolation = Math.Max(1, (int)(minRateInTimeSpan / 2000M));
                int blockStart = 0;
                // Three blocks of 2000 samples; the buffer is reallocated only when its length
                // differs.
                MaxAutoSetIndex = 6000;
                double per1, per2, per3;
                bool gotit = false;
                double bestPeriod = 0;
                if (AutoSetData.Length != MaxAutoSetIndex)
                    AutoSetData = new double[MaxAutoSetIndex];

                CurrentExtrapolation = 1;
                while (CurrentExtrapolation < maxExtrapolation)
                {
                    allExtrapolations.Add(CurrentExtrapolation);
                    CurrentExtrapolation *= 5;
                }
                // maxExtrapolation is always the last entry, so the list is not only powers of 5.
                // A maximum of 30 gives 1, 5, 25, 30; a maximum of exactly 25 gives 1, 5, 25 with
                // no duplicate.
                allExtrapolations.Add(maxExtrapolation);

                // One 2000-sample buffer is reused for every block; Compute takes it by ref.
                double[] data = new double[2000];
                for (int j = 0; j < allExtrapolations.Count; j++)
                {
                    CurrentExtrapolation = allExtrapolations[j];
                    ReachedAutoSetIndex = 0;
                    SelectedInput.ResetAutoSetXAxisCollection = true;

                    // Requests a single capture, blocks until the event is signalled, then
                    // switches back to DataBased. On disconnection the method returns at once,
                    // skipping the buffer release at the end.
                    AppInfo.BufferedMode = OperationalModeType.DataRequestOnce;
                    AppFlagsAndLocks.ReportAutoSetInternalEvent.WaitOne();
                    if (!SharedFlags.Instance.IsConnected)
                        return;
                    AppInfo.BufferedMode = OperationalModeType.DataBased;

                    if (AppFlagsAndLocks.IsAppClosing)
                    {
                        break;
                    }
                    for (int k = 0; k < 2000; k++)
                        data[k] = AutoSetData[k];

                    // The second argument is the time between samples at this factor, computed in
                    // decimal and then cast: factor 5 at a rate of 100000 gives 0.00005.
                    myMeasurementManager.Compute(ref data, (double)((decimal)CurrentExtrapolation / maxRateInMs),
                        0D, SelectedInput.MyTriggerTolerance);
                    // Any block without a computed period moves on to the next factor, discarding
                    // the periods found so far.
                    if (!myMeasurementManager.MyPeriod.IsComputed)
                        continue;
                    per1 = myMeasurementManager.MyPeriod.MyValue;

                    blockStart = 2000;

                    for (int k = 0; k < 2000; k++)
                        data[k] = AutoSetData[k + blockStart];

                    myMeasurementManager.Compute(ref data, (double)((decimal)CurrentExtrapolation / maxRateInMs),
                        0D, SelectedInput.MyTriggerTolerance);
                    if (!myMeasurementManager.MyPeriod.IsComputed)
                        continue;
                    per2 = myMeasurementManager.MyPeriod.MyValue;

                    blockStart = 4000;

                    for (int k = 0; k < 2000; k++)
                        data[k] = AutoSetData[k + blockStart];

                    myMeasurementManager.Compute(ref data, (double)((decimal)CurrentExtrapolation / maxRateInMs),
                        0D, SelectedInput.MyTriggerTolerance);
                    if (!myMeasurementManager.MyPeriod.IsComputed)
                        continue;
                    per3 = myMeasurementManager.MyPeriod.MyValue;

                    // All three periods must lie close to their average (see
                    // periodDifferenceAllowed); otherwise the next, larger factor is tried.
                    double average = (per1 + per2 + per3) / 3;
                    if ((average / per1 > periodDifferenceAllowed) && (average / per2 > periodDifferenceAllowed) && (average / per3 > periodDifferenceAllowed))
                    {
                        gotit = true;
                        bestPeriod = per2;
                        if (per1 > per2)
                            bestPeriod = per1;
                        if (bestPeriod < per3)
                            bestPeriod = per3;
                        break;
                    }
                }
                // On success the divisions follow the largest period and the trigger manager
                // selects this input. The outer loop then stops, so later inputs are not tried.
                if (gotit)
                {
                    AppResources.MyMainViewModel.MySharedSpatialScope.SelectDivisionsOnAutoSet((float)bestPeriod);
                    AppResources.MyMainViewModel.MyTriggerManager.SelectInput(SelectedInput);
                    SelectedInputForTrigger = SelectedInput;
                    break;
                }
            }

            AutoSetData = new double[0];

        }

        /// <summary>
        /// Counts distinct channel groups among connected channels shown in the oscilloscope view.
        /// Example: three such channels in groups A, A and B give 2.
        /// </summary>
        private int FindNoOfOnOscilloscopes()
        {
            int groupCounter = 0;
            List<ChannelGroup> myAvailableChannelsGroups = new List<ChannelGroup>();
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                var myOneChannelItem = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                if (!myOneChannelItem.IsSelectedSpatialBuffered)
                    continue;

                if (!myAvailableChannelsGroups.Contains(myOneChannelItem.MyChannelGroup))
                {
                    myAvailableChannelsGroups.Add(myOneChannelItem.MyChannelGroup);
                    groupCounter++;
                }
            }
            return groupCounter;
        }

        /// <summary>
        /// Same count for the spectrum view, using IsSelectedSpectralBuffered.
        /// </summary>
        private int FindNoOfOnFFTs()
        {
            int groupCounter = 0;
            List<ChannelGroup> myAvailableChannelsGroups = new List<ChannelGroup>();
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                var myOneChannelItem = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                if (!myOneChannelItem.IsSelectedSpectralBuffered)
                    continue;

                if (!myAvailableChannelsGroups.Contains(myOneChannelItem.MyChannelGroup))
                {
                    myAvailableChannelsGroups.Add(myOneChannelItem.MyChannelGroup);
                    groupCounter++;
                }
            }
            return groupCounter;
        }

        /// <summary>
        /// First pass merges, per channel group, the lowest min and highest max that
        /// AutoSetOscilloscope reports; ranges -1..2 and -3..1 in one group give -3..2. Channels
        /// whose AutoSetOscilloscope returns false add nothing. Second pass walks ConnectedChannels
        /// in order and applies each group's range to the first connected channel found in it, with
        /// the next groupCounter value. The group is then dropped, so its other channels are
        /// skipped. IsTempGroupChanger is false during the work and set true afterwards.
        /// </summary>
        private void AutoSetSpatialY(int noOfChannels)
        {
            int groupCounter = 0;
            List<ChannelGroup> myAvailableChannelsGroups = new List<ChannelGroup>();
            List<double> PossibleMins = new List<double>();
            List<double> PossibleMaxs = new List<double>();
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            double myMin, myMax;
            foreach (Channel myOneChannelItem in AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels)
            {
                if (myOneChannelItem.IsSelectedSpatialBuffered)
                {
                    if (myOneChannelItem.AutoSetOscilloscope(out myMin, out myMax))
                    {
                        // Only the trigger input chosen by FindExtrapolation sets the trigger
                        // level. AC coupling uses 0; any other coupling uses the midpoint of min
                        // and max.
                        if (myOneChannelItem == SelectedInputForTrigger)
                        {
                            if (SelectedInputForTrigger.MyBufferedCouplingType != CouplingType.AC)
                                AppResources.MyMainViewModel.MyTriggerManager.MyTriggerLevel.MyValue = ((myMin + myMax) / 2);
                            else
                                AppResources.MyMainViewModel.MyTriggerManager.MyTriggerLevel.MyValue = 0;
                        }
                        // The group, min and max lists stay aligned by index. An unseen group
                        // appends to all three; a known one widens its range.
                        int i = myAvailableChannelsGroups.IndexOf(myOneChannelItem.MyChannelGroup);
                        if (i < 0)
                        {
                            myAvailableChannelsGroups.Add(myOneChannelItem.MyChannelGroup);
                            PossibleMins.Add(myMin);
                            PossibleMaxs.Add(myMax);
                        }
                        else
                        {
                            if (PossibleMins[i] > myMin)
                                PossibleMins[i] = myMin;
                            if (PossibleMaxs[i] < myMax)
                                PossibleMaxs[i] = myMax;
                        }
                    }
                }
            }
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                var myOneChannelItem = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                int j = myAvailableChannelsGroups.IndexOf(myOneChannelItem.MyChannelGroup);
                if (j < 0)
                    continue;
                myOneChannelItem.SetOscilloscopeAxisAccordingToAutoSet(PossibleMins[j], PossibleMaxs[j], noOfChannels, groupCounter++);
                // Removing at the same index from all three lists keeps them aligned and applies
                // each group only once.
                PossibleMins.RemoveAt(j);
                PossibleMaxs.RemoveAt(j);
                myAvailableChannelsGroups.RemoveAt(j);
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Same two-pass merge as AutoSetSpatialY, driven by AutoSetSpectrum and
        /// IsSelectedSpectralBuffered, with no trigger handling. Each group's range goes to
        /// SetSpectrumAxisAccordingToAutoSet.
        /// </summary>
        private void AutoSetSpectralY(int noOfChannels)
        {
            int groupCounter = 0;
            List<ChannelGroup> myAvailableChannelsGroups = new List<ChannelGroup>();
            List<double> PossibleMins = new List<double>();
            List<double> PossibleMaxs = new List<double>();
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;

            double myMin, myMax;
            foreach (Channel myOneChannelItem in AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels)
            {
                if (myOneChannelItem.IsSelectedSpectralBuffered)
                {
                    if (myOneChannelItem.AutoSetSpectrum(out myMin, out myMax))
                    {
                        int i = myAvailableChannelsGroups.IndexOf(myOneChannelItem.MyChannelGroup);
                        if (i < 0)
                        {
                            myAvailableChannelsGroups.Add(myOneChannelItem.MyChannelGroup);
                            PossibleMins.Add(myMin);
                            PossibleMaxs.Add(myMax);
                        }
                        else
                        {
                            if (PossibleMins[i] > myMin)
                                PossibleMins[i] = myMin;
                            if (PossibleMaxs[i] < myMax)
                                PossibleMaxs[i] = myMax;
                        }
                    }
                }
            }
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                var myOneChannelItem = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                int j = myAvailableChannelsGroups.IndexOf(myOneChannelItem.MyChannelGroup);
                if (j < 0)
                    continue;
                myOneChannelItem.SetSpectrumAxisAccordingToAutoSet(PossibleMins[j], PossibleMaxs[j], noOfChannels, groupCounter++);
                PossibleMins.RemoveAt(j);
                PossibleMaxs.RemoveAt(j);
                myAvailableChannelsGroups.RemoveAt(j);
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Takes the smallest MySpectralMinAfterAutoSet and largest MySpectralMaxAfterAutoSet over
        /// spectrum channels, each scaled by 1/HzToBinConverter. SetAxisForValues receives them
        /// maximum first. Example: a HzToBinConverter of 2 gives 0.5, so 10..400 becomes 5..200.
        /// With no spectrum channel the axis gets -1 and double.MaxValue.
        /// </summary>
        private void AutoSetSpectralX()
        {
            double theMaxValue = -1;
            double theMinValue = double.MaxValue;
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel myOneChannelItem = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                double hzPerBin = 1;
                // Inputs use their own converter; any other channel is treated as an Operation and
                // uses its first input's converter. The factor is computed for every connected
                // channel, even those outside the spectrum view.
                if (myOneChannelItem is Input)
                    hzPerBin = 1 / (double)(myOneChannelItem as Input).MyHABIV.HzToBinConverter;
                else
                    hzPerBin = 1 / (double)(myOneChannelItem as Operation).AllInputs[0].MyHABIV.HzToBinConverter;
                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i].IsSelectedSpectralBuffered)
                {
                    double tempMin = myOneChannelItem.MySpectralMinAfterAutoSet * hzPerBin;
                    double tempMax = myOneChannelItem.MySpectralMaxAfterAutoSet * hzPerBin;
                    if (theMinValue > tempMin)
                        theMinValue = tempMin;
                    if (theMaxValue < tempMax)
                        theMaxValue = tempMax;
                }

            }
            AppResources.MyMainViewModel.MySharedSpectrumScope.SetAxisForValues(theMaxValue, theMinValue);
        }
        /// <summary>
        /// Returns the reached position kept here and on each input to 0.
        /// </summary>
        public void Reset()
        {
            ReachedAutoSetIndex = 0;
            for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
            {
                AppResources.MyMainViewModel.MyInputs[i].AutosetReachedIndex = 0;
            }
        }

        #endregion
    }
}
