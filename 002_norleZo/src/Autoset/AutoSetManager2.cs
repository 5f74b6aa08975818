/*
 * Runs a one-shot automatic setup of the oscilloscope and spectrum views when its command fires,
 * working on a thread-pool task while holding the shared change lock. AutoSetRunOnAsync shows a
 * modal busy window and then works under the spatial display lock. There it counts active
 * oscilloscope groups, lets the first suitable input choose time divisions and the trigger source,
 * and fits vertical axes per channel group. Next, under the spectral display lock, it fits
 * spectrum vertical axes per group and one shared horizontal range. Each vertical pass merges min
 * and max per ChannelGroup before applying one range per group, and the busy window is closed at
 * the end.
 */
using GeneralItems.Classes;
using GeneralItems.Enums;
using Grouping;
using norleZo.ApplicationWide;
using norleZo.Channels;
using norleZo.Inputs;
using Measurements.Managers;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using GeneralItems.FlagsAndLocks;

namespace norleZo.Autoset
{
    public class AutoSetManager2
    {
        MainViewModelMulti mainViewModel;
        AppResources myAppResources;
        const double periodDifferenceAllowed = 0.9;

        /// <summary>
        /// The attribute applies to this backing field, so serializers that honour it leave the
        /// command out.
        /// </summary>
        [NonSerialized]
        private DelegateCommandManual<object> _AutoSetCmd;
        /// <summary>
        /// Built in the constructor from AutoSetCmd_Execute and AutoSetCmd_CanExecute; the setter
        /// replaces it without raising any change notification.
        /// </summary>
        public DelegateCommandManual<object> AutoSetCmd
        {
            get { return _AutoSetCmd; }
            set { _AutoSetCmd = value; }
        }

        /// <summary>
        /// Always true, so this check never disables the command.
        /// </summary>
        private bool AutoSetCmd_CanExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// The async void signature lets it serve as the command delegate. The work runs on a
        /// thread-pool thread through Task.Run, and any exception escaping AutoSetRunOnAsync is
        /// written to the error file instead of reaching the caller. The await completes only after
        /// the whole autoset has finished.
        /// </summary>
        private async void AutoSetCmd_Execute(object obj)
        {
            await Task.Run(() =>
            {
                try
                {
                    AutoSetRunOnAsync();
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            });
        }
        /// <summary>
        /// Created with the instance. The constructor calls AllApplicable on it once, and
        /// FindExtrapolation passes it to every TryAutoSet call.
        /// </summary>
        MeasurementManager myMeasurementManager = new MeasurementManager();

        public AutoSetManager2(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // Read from the static AppResources.MyMainViewModel at construction time, while the
            // instance argument is only stored.
            mainViewModel = AppResources.MyMainViewModel;

            myMeasurementManager.AllApplicable();

            AutoSetCmd = new DelegateCommandManual<object>(
              AutoSetCmd_Execute,
              AutoSetCmd_CanExecute);
            AutoSetCmd.OnCanExecuteChanged();
        }

        /// <summary>
        /// Holds LockChanges for the whole run, so other code taking that lock waits until the
        /// autoset ends. The spatial and spectral display locks are taken one after the other, not
        /// nested, each only while its own display is being set.
        /// </summary>
        private void AutoSetRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............";
                try
                {
                    mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                    // Read once before any change, so FindExtrapolation and AutoSetSpatialY work
                    // from the same playback time; it is decimal here and cast to double for the
                    // spatial axis pass.
                    decimal currentTime = mainViewModel.MyPlayer.Tracker.CurrentTime;
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        int noOfOscilloscopes = FindNoOfOnOscilloscopes();
                        mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............" + Environment.NewLine + "Setting Oscilloscope";
                        // With no spatial-selected channel the oscilloscope step is skipped
                        // entirely. FindExtrapolation runs even when SharedFlags reports no
                        // connection, while the vertical fit needs a connection; AutoSetSpatialY
                        // reads the selected division after FindExtrapolation has run.
                        if (noOfOscilloscopes > 0)
                        {
                            FindExtrapolation(currentTime);
                            if (SharedFlags.Instance.IsConnected)
                            {
                                AutoSetSpatialY(noOfOscilloscopes, (double)currentTime);
                            }
                        }
                    }

                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        int noOfFFTs = FindNoOfOnFFTs();
                        mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Autoset in progress ............" + Environment.NewLine + "Setting Spectrum";
                        // The group count gates both spectral passes. The vertical pass runs
                        // before the horizontal one, and both need a connection.
                        if (noOfFFTs > 0)
                            if (SharedFlags.Instance.IsConnected)
                            {
                                AutoSetSpectralY(noOfFFTs);
                                AutoSetSpectralX();
                            }
                    }
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                }
                // Placed after the catch, so the modal window closes after a logged failure as
                // well as after success.
                mainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Walks the inputs in list order and stops at the first spatial-selected one whose
        /// TryAutoSet returns a positive time. That time picks the divisions, and that input
        /// becomes the trigger source. If no input returns a positive value, divisions and trigger
        /// stay as they were.
        /// </summary>
        private void FindExtrapolation(decimal currentTime)
        {
            GeneralItems.Classes.TwoStateSingleSelectableCollection divisions = mainViewModel.MySharedSpatialScope.MyDivisions;

            // The decimal constructor with low word 1 and scale 1 yields 0.1, so
            // minimumRequiredTime is 1.0 and totalSamplesRequired equals the sample rate.
            decimal minimumTimePeriodAllowed = new decimal(1, 0, 0, false, 1);
            decimal minimumRequiredTime = minimumTimePeriodAllowed * 10;
            for (int i = 0; i < mainViewModel.MyInputManager.MyInputs.Count; i++)
            {
                if (mainViewModel.MyInputManager.MyInputs[i].IsSelectedSpatialBuffered)
                {
                    List<int> intervalsToCheck = new System.Collections.Generic.List<int>();
                    decimal sampleRate = mainViewModel.MyInputManager.MyInputs[i].Info.SampleRateDecimal;
                    decimal totalSamplesRequired = minimumRequiredTime * sampleRate;
                    // For example, a sample rate of 100000 gives 100000 / 2000 = 50 as the largest
                    // interval to try; the int cast truncates, so 5999 gives 2.
                    int maxIncrementToExtrapolate = Math.Max(1, (int)(totalSamplesRequired / 2000)); //To make sure that at least a 2000 samples are availale for measurements in case we extrapolate 
                    int noOfIntervalsChanged = 1;
                    // Intervals grow by a factor of 3 up to the maximum, and the maximum is always
                    // added last. With 50 this gives 1, 3, 9, 27, 50. Below 2000 samples per unit
                    // the maximum is 1, so the list is just [1].
                    while (noOfIntervalsChanged < maxIncrementToExtrapolate)
                    {
                        intervalsToCheck.Add(noOfIntervalsChanged);
                        noOfIntervalsChanged *= 3;
                    }
                    // When the maximum is itself a power of three it appears once: 3 gives [1, 3],
                    // while 4 gives [1, 3, 4].
                    intervalsToCheck.Add(maxIncrementToExtrapolate);

                    double minimumTimeRequired = mainViewModel.MyInputManager.MyInputs[i].TryAutoSet(intervalsToCheck, currentTime, myMeasurementManager);
                    // A result of zero or below means this input produced nothing, and the loop
                    // moves on to the next input.
                    if (minimumTimeRequired > 0)
                    {
                        mainViewModel.MySharedSpatialScope.SelectDivisionsOnAutoSet(minimumTimeRequired);
                        mainViewModel.MyTriggerManager.SelectInput(mainViewModel.MyInputManager.MyInputs[i]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes spatial data from inputs and operations, then sizes each channel group's
        /// oscilloscope axis to cover all its channels. noOfChannels is the group count from
        /// FindNoOfOnOscilloscopes. That count includes groups whose channels all fail
        /// AutoSetOscilloscope, so the itemCount values handed out can end below it.
        /// IsTempGroupChanger is false while the axes are set and true afterwards.
        /// </summary>
        private void AutoSetSpatialY(int noOfChannels, double currentTime)
        {
            double selectedDivision = mainViewModel.MySharedSpatialScope.MyDivision.MyValue;
            double requiredInterval = selectedDivision * 5;
            double actualStartTime = currentTime - requiredInterval;
            double actualEndTime = currentTime + requiredInterval;

            // These three calls come before the channel loop, so every AutoSetOscilloscope call
            // follows the restart registration and data collection.
            AppResources.MyMainViewModel.MyInputVariantsManager.RegisterSpatialRestart();
            mainViewModel.MyInputManager.CollectSpatialData();
            mainViewModel.MyOperationManager.CollectSpatialData();

            int itemCount = 0;
            // Three parallel lists share one index per group: groupsAffected[k] has its lowest min
            // in gminValues[k] and its highest max in gmaxValues[k].
            var groupsAffected = new List<ChannelGroup>();
            var gminValues = new List<double>();
            var gmaxValues = new List<double>();
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel ch = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                if (ch.IsSelectedSpatialBuffered)
                {
                    double min, max;
                    if (ch.AutoSetOscilloscope(out min, out max))
                    {
                        // The trigger level changes only when the trigger channel is an Input.
                        // With AC coupling it goes to 0. With any other coupling it goes to the
                        // midpoint of min and max, for example -2 and 6 give 2.
                        if (ch == AppResources.MyMainViewModel.MyTriggerManager.MySelectedChannel)
                        {
                            if (AppResources.MyMainViewModel.MyTriggerManager.MySelectedChannel is Input)
                            {
                                if (ch.MyBufferedCouplingType != CouplingType.AC)
                                    AppResources.MyMainViewModel.MyTriggerManager.MyTriggerLevel.MyValue = (min + max) / 2;
                                else
                                    AppResources.MyMainViewModel.MyTriggerManager.MyTriggerLevel.MyValue = 0;
                            }
                        }
                        // Merging widens the group range: channels of one group spanning -1..3 and
                        // -2..2 leave the group at -2..3.
                        int index = groupsAffected.IndexOf(ch.MyChannelGroup);
                        if (index < 0)
                        {
                            groupsAffected.Add(ch.MyChannelGroup);
                            gminValues.Add(min);
                            gmaxValues.Add(max);
                        }
                        else
                        {
                            if (gminValues[index] > min)
                                gminValues[index] = min;
                            if (gmaxValues[index] < max)
                                gmaxValues[index] = max;
                        }
                    }
                }
            }
            // The second pass applies each group's range once, to its first channel in
            // ConnectedChannels order, even when that channel was not spatial-selected. Removing
            // the entry makes IndexOf miss for later channels of the same group. itemCount numbers
            // the groups 0, 1, 2 in that order.
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel ch = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                int index = groupsAffected.IndexOf(ch.MyChannelGroup);
                if (index >= 0)
                {
                    ch.SetOscilloscopeAxisAccordingToAutoSet(gminValues[index], gmaxValues[index], noOfChannels, itemCount++);
                    gminValues.RemoveAt(index);
                    gmaxValues.RemoveAt(index);
                    groupsAffected.RemoveAt(index);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Uses the same two-pass per-group merge as AutoSetSpatialY, keyed on spectral selection
        /// and using AutoSetSpectrum and SetSpectrumAxisAccordingToAutoSet. noOfChannels is the
        /// count from FindNoOfOnFFTs, and no data collection step precedes the loop.
        /// </summary>
        private void AutoSetSpectralY(int noOfChannels)
        {
            int itemCount = 0;

            var groupsAffected = new List<ChannelGroup>();
            var minValues = new List<double>();
            var maxValues = new List<double>();
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = false;
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel ch = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                if (ch.IsSelectedSpectralBuffered)
                {
                    double min, max;
                    if (ch.AutoSetSpectrum(out min, out max))
                    {
                        int index = groupsAffected.IndexOf(ch.MyChannelGroup);
                        if (index < 0)
                        {
                            groupsAffected.Add(ch.MyChannelGroup);
                            minValues.Add(min);
                            maxValues.Add(max);
                        }
                        else
                        {
                            if (minValues[index] > min)
                                minValues[index] = min;
                            if (maxValues[index] < max)
                                maxValues[index] = max;
                        }
                    }
                }
            }
            // As in the spatial pass, each group is applied once, to its first connected channel,
            // and its entry is removed so later members skip it.
            for (int i = 0; i < AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel ch = AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels[i];
                int index = groupsAffected.IndexOf(ch.MyChannelGroup);
                if (index >= 0)
                {
                    ch.SetSpectrumAxisAccordingToAutoSet(minValues[index], maxValues[index], noOfChannels, itemCount++);
                    minValues.RemoveAt(index);
                    maxValues.RemoveAt(index);
                    groupsAffected.RemoveAt(index);
                }
            }
            AppResources.MyMainViewModel.MyGroupingManager.IsTempGroupChanger = true;
        }

        /// <summary>
        /// Takes the largest MySpectralMaxAfterAutoSet and the smallest MySpectralMinAfterAutoSet
        /// over spectral-selected channels and passes them to the shared spectrum scope, max first.
        /// It runs after AutoSetSpectralY. The start values are -1 and Double.MaxValue, so a
        /// channel maximum replaces the start only when it exceeds -1. Example: channels spanning
        /// 10..500 and 20..800 pass 800 and 10.
        /// </summary>
        private void AutoSetSpectralX()
        {
            double maxValue = -1;
            double minValue = Double.MaxValue;
            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                if (mainViewModel.MyChannelManager.ConnectedChannels[i].IsSelectedSpectralBuffered)
                {
                    if (maxValue < mainViewModel.MyChannelManager.ConnectedChannels[i].MySpectralMaxAfterAutoSet)
                        maxValue = mainViewModel.MyChannelManager.ConnectedChannels[i].MySpectralMaxAfterAutoSet;
                    if (minValue > mainViewModel.MyChannelManager.ConnectedChannels[i].MySpectralMinAfterAutoSet)
                        minValue = mainViewModel.MyChannelManager.ConnectedChannels[i].MySpectralMinAfterAutoSet;
                }
            }
            mainViewModel.MySharedSpectrumScope.SetAxisForValues(maxValue, minValue);
        }

        /// <summary>
        /// Counts distinct ChannelGroups with at least one connected spatial-selected channel;
        /// channels A1 and A2 in group A plus B1 in group B give 2. AutoSetSpatialY passes this
        /// total to each SetOscilloscopeAxisAccordingToAutoSet call.
        /// </summary>
        private int FindNoOfOnOscilloscopes()
        {
            int numberOfOscillscopes = 0;
            List<ChannelGroup> channelsSet = new List<ChannelGroup>();
            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel channel = mainViewModel.MyChannelManager.ConnectedChannels[i];
                if (channel.IsSelectedSpatialBuffered)
                {
                    if (!channelsSet.Contains(channel.MyChannelGroup))
                    {
                        channelsSet.Add(channel.MyChannelGroup);
                        numberOfOscillscopes++;
                    }
                }
            }
            return numberOfOscillscopes;
        }

        /// <summary>
        /// Gives the same distinct-group count as FindNoOfOnOscilloscopes, keyed on spectral
        /// selection; zero skips both spectral passes.
        /// </summary>
        private int FindNoOfOnFFTs()
        {
            int numberOfFFTs = 0;
            List<ChannelGroup> channelsSet = new List<ChannelGroup>();
            for (int i = 0; i < mainViewModel.MyChannelManager.ConnectedChannels.Count; i++)
            {
                Channel channel = mainViewModel.MyChannelManager.ConnectedChannels[i];
                if (channel.IsSelectedSpectralBuffered)
                {
                    if (!channelsSet.Contains(channel.MyChannelGroup))
                    {
                        channelsSet.Add(channel.MyChannelGroup);
                        numberOfFFTs++;
                    }
                }
            }
            return numberOfFFTs;
        }
    }
}
