/*
 * Runs two lowest-priority background loops that refresh the spatial and spectral displays until
 * AppFlagsAndLocks.IsAppClosing is set. Each pass takes its own display lock and works only while
 * SharedFlags reports a connection. It redraws only when a one-shot request flag is set, and
 * clears that flag under the lock. A spatial redraw finds a trigger window from the scope's
 * division and position and the player's current time, then drives the input, operation,
 * measurement and channel managers. A spectral redraw fetches a spectrum at the current time and
 * passes it through the input, operation and channel managers.
 */
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Threading;
using System.Windows;
using norleZo.Interfaces;
using norleZo.ApplicationWide;
using norleZo.Trigger;
using System.Reflection;
using System.Diagnostics;

namespace norleZo.Helpers
{
    public class DataHandlerAsyncRead : BindableBase, IDataHandler
    {
        AppResources myAppResources;
        /// <summary>
        /// One thread per display, created once in the constructor and kept for the object's
        /// lifetime.
        /// </summary>
        Thread displaySpatialDataThread;
        Thread displaySpectralDataThread;

        bool _IsConnectedToDevices;
        public bool IsConnectedToDevices
        {
            get
            {
                return _IsConnectedToDevices;
            }
            set
            {
                _IsConnectedToDevices = value;
                OnPropertyChanged("IsConnectedToDevices");
            }
        }
        [NonSerialized]
        long spectrumCounter = 0;

        public DataHandlerAsyncRead(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            displaySpatialDataThread = new Thread(DisplaySpatialData);
            displaySpectralDataThread = new Thread(DisplaySpectralData);
            // Background threads do not keep the process alive, so both loops end with the process
            // even if the closing flag is never set.
            displaySpatialDataThread.IsBackground = true;
            displaySpectralDataThread.IsBackground = true;
            displaySpatialDataThread.Priority = ThreadPriority.Lowest;
            displaySpectralDataThread.Priority = ThreadPriority.Lowest;
        }
        private void DisplaySpatialData()
        {
            // The closing flag is checked only between passes; a pass already holding the lock
            // runs to its end.
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                try
                {
                    // PauseModeViewModel's queued pause and play switches also take this lock, so
                    // a redraw and such a switch do not run at the same time.
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        if (SharedFlags.Instance.IsConnected)
                        {
                            TriggerBufferedSettings triggerBufferedSettings = new TriggerBufferedSettings();
                            // The displayed span is ten divisions. For example, a division value
                            // of 2 gives TimeSpan 20 and HalfTimeSpan 10.
                            triggerBufferedSettings.TimeSpan = AppResources.MyMainViewModel.MySharedSpatialScope.MyDivision.MyValue * 10;
                            triggerBufferedSettings.HalfTimeSpan = triggerBufferedSettings.TimeSpan / 2;
                            bool isNewSpatialViewRequired = false;
                            // The request flag is cleared here under the lock, so repeated
                            // requests made before the next pass lead to one redraw.
                            if (AppFlagsAndLocks.IsNewSpatialViewRequired)
                            {
                                // When the active spatial input was refreshed, the extrapolations,
                                // the first sample index (from the reference input's next index)
                                // and the spatial mean are recomputed before the redraw, and that
                                // flag is cleared too.
                                if (AppFlagsAndLocks.IsSpatialInputActiveRefreshed)
                                {
                                    AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ComputeSpatialExtrapolations();
                                    var index = AppResources.MyMainViewModel.MyInputManager.GetNextIndex_ForReferenceInput();
                                    AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ComputeFirstSpatialSampleIndex(index);
                                    AppResources.MyMainViewModel.MyChannelManager.ResetSpatialMean();
                                    AppFlagsAndLocks.IsSpatialInputActiveRefreshed = false;
                                }
                                AppFlagsAndLocks.IsNewSpatialViewRequired = false;
                                isNewSpatialViewRequired = true;
                            }
                            // These values are read on every pass, even with no redraw, because
                            // the branches below also set the pause centre from CenterTime.
                            triggerBufferedSettings.TriggerRelativeTime = AppResources.MyMainViewModel.MySharedSpatialScope.MyPosition.MyValue;
                            triggerBufferedSettings.IsPaused = AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered;
                            triggerBufferedSettings.CenterTime = AppResources.MyMainViewModel.MyPlayer.Tracker.CurrentTime;
                            if (isNewSpatialViewRequired)
                            {
                                AppResources.MyMainViewModel.MyInputVariantsManager.RegisterSpatialRestart();
                                TriggerResults triggerResults = AppResources.MyMainViewModel.MyTriggerManager.GetTriggerPoint(triggerBufferedSettings);
                                // For a valid trigger, the pause centre is the midpoint of the
                                // displayed window; for example, start 3 and end 7 give 5.
                                // Otherwise the pause centre falls back to the player's current
                                // time.
                                if (triggerResults.IsValid)
                                {
                                    AppResources.MyMainViewModel.MyPauseViewModel.IsCenterTimeTakenAtPause = AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered;
                                    AppResources.MyMainViewModel.MyPauseViewModel.CenterTimeAtPause = (decimal)((triggerResults.DisplayEndTime + triggerResults.DisplayStartTime) / 2);
                                    // The X data is built from the trigger window, the tracker's
                                    // ending time and half the span before any manager collects
                                    // data.
                                    AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.PrepareSpatialXData((decimal)triggerResults.DisplayStartTime, (decimal)triggerResults.DisplayEndTime, AppResources.MyMainViewModel.MyPlayer.Tracker.EndingTime, (decimal)triggerBufferedSettings.HalfTimeSpan);
                                    AppResources.MyMainViewModel.MyInputManager.CollectSpatialData();
                                    AppResources.MyMainViewModel.MyOperationManager.CollectSpatialData();
                                    AppResources.MyMainViewModel.MyDualChannelMeasurementManager.Compute();
                                    AppResources.MyMainViewModel.MyChannelManager.DisplayAllChannelsSpatial();
                                    AppResources.MyMainViewModel.MySharedSpatialScope.UpdateRequirementForCursors.Value = true;

                                }
                                else
                                {
                                    AppResources.MyMainViewModel.MyPauseViewModel.IsCenterTimeTakenAtPause = AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered;
                                    AppResources.MyMainViewModel.MyPauseViewModel.CenterTimeAtPause = triggerBufferedSettings.CenterTime;
                                }
                            }
                            else
                            {
                                // With no redraw, the pause centre follows the live current time,
                                // so a pause taken now places the tracker where playback already
                                // is.
                                AppResources.MyMainViewModel.MyPauseViewModel.IsCenterTimeTakenAtPause = AppResources.MyMainViewModel.MyPauseViewModel.IsPausedBuffered;
                                AppResources.MyMainViewModel.MyPauseViewModel.CenterTimeAtPause = triggerBufferedSettings.CenterTime;
                            }
                        }
                    }
                    // The 40 ms sleep is outside the lock, so other holders of LockSpatialDisplay
                    // can take it between passes. A pass that throws skips the sleep and retries
                    // at once.
                    Thread.Sleep(40);
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }
        /// <summary>
        /// sw first measures how long the pass waited to enter LockSpectralDisplay, because it
        /// starts before the lock and stops just inside it. It then times each spectral step
        /// separately.
        /// </summary>
        private void DisplaySpectralData()
        {
            Stopwatch sw = new Stopwatch();
            double totalExec = 0;
            double spectrumRetrieveTime = 0;
            double xPrepTime = 0;
            double inputSpectrumTime = 0;
            double operationSpectrumTime = 0;
            Stopwatch forWaiting = new Stopwatch();
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                try
                {
                    sw.Start();
                    lock (BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        // forWaiting times the work done while the lock is held, and that time
                        // sets the pause after the pass.
                        forWaiting.Start();
                        sw.Stop();
                        totalExec = sw.Elapsed.TotalMilliseconds;
                        sw.Reset();
                        if (SharedFlags.Instance.IsConnected)
                        {
                            bool isNewSpectralViewRequired = false;
                            if (AppFlagsAndLocks.IsNewSpectralViewRequired)
                            {
                                AppFlagsAndLocks.IsNewSpectralViewRequired = false;
                                isNewSpectralViewRequired = true;
                                // The current time is read once, so every step of this redraw uses
                                // the same instant.
                                double currentTime = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.CurrentTime;
                                sw.Start(); sw.Stop();
                                xPrepTime = sw.Elapsed.TotalMilliseconds;
                                sw.Reset();
                                sw.Start();
                                AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.GetSpectrum(currentTime);
                                sw.Stop();
                                spectrumRetrieveTime = sw.Elapsed.TotalMilliseconds;
                                sw.Reset();
                                sw.Start();
                                AppResources.MyMainViewModel.MyInputManager.CollectSpectrumData();
                                sw.Stop();
                                inputSpectrumTime = sw.Elapsed.TotalMilliseconds;
                                sw.Reset();
                                sw.Start();
                                AppResources.MyMainViewModel.MyOperationManager.CollectSpectrumData();
                                sw.Stop();
                                operationSpectrumTime = sw.Elapsed.TotalMilliseconds;
                                sw.Reset();
                                AppResources.MyMainViewModel.MyChannelManager.DisplayAllChannelsSpectrum();

                                // The previous spectrum is marked valid again only after the new
                                // one has been displayed.
                                AppFlagsAndLocks.IsPreviousSpectrumInvalid = false;
                            }
                        }
                        forWaiting.Stop();
                    }
                    // The pause is three times the time the lock was held, plus 1 ms. A 10 ms pass
                    // sleeps 31 ms, and a pass under a third of a millisecond sleeps 1 ms, so
                    // slower redraws are spaced further apart.
                    Thread.Sleep(((int)(forWaiting.Elapsed.TotalMilliseconds * 3)) + 1);
                    forWaiting.Reset();
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }
        /// <summary>
        /// Starts both loops. A second call throws, because a Thread object can be started only
        /// once.
        /// </summary>
        public void StartReading()
        {
            displaySpatialDataThread.Start();
            displaySpectralDataThread.Start();
        }
        public void StopReading()
        {
        }
    }
}
