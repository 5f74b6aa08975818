/*
 * Runs the data acquisition pipeline as a set of background threads that coordinate through the
 * shared flags, locks and event handles in AppFlagsAndLocks. A coordinator thread holds the input
 * lock while it reads pending reports from every device package. It then waits for each worker to
 * finish the previous cycle, fills the device data containers and signals the spatial, spectral,
 * log, analysis and auto-set workers. The spatial and spectral workers gather data and, when a
 * frame is ready, mark it pending and wake a display thread, which clears the pending flag after
 * drawing. A device that does not answer within five seconds turns input off, requests a
 * disconnect and is recorded as unresponsive.
 */
using System.Threading;
using GeneralItems.Classes;
using Online.ApplicationWide;
using SharedOnlineAndViewer.Helpers;
using Online.Interfaces;
using System.Diagnostics;
using System.Reflection;
using System;
using Online.DeviceWide;
using System.Windows;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Online.Inputs;
using Online.Channels;


namespace Online.Helpers
{
    public class DataHandlerAsyncRead : BindableBase, IDataHandler
    {
        /// <summary>
        /// One thread per loop below. Each is created in the constructor and started once by
        /// StartReading, because a Thread object cannot be started a second time.
        /// </summary>
        Thread acquireDataThread;
        Thread acquireSpatialDataThread, displaySpatialDataThread;
        Thread acquireSpectralDataThread, displaySpectralDataThread;
        Thread acquireLogDataThread;
        Thread acquireAnalysisDataThread;
        Thread acquireAutoSetDataThread;
        
        [NonSerialized]
        long spectrumCounter = 0;


        ApplicationWide.AppResources myAppResources;
        /// <summary>
        /// Builds and configures all eight threads but starts none of them; the loops only begin
        /// when StartReading is called.
        /// </summary>
        public DataHandlerAsyncRead(ApplicationWide.AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            
                // Created here so the coordinator thread can clear and append to it from its very
                // first cycle.
                this._MyUnResponsiveDevices = new List<DevPackage>();
                
            acquireDataThread = new Thread(new ThreadStart(ManageDataSynchronization));
            acquireSpatialDataThread = new Thread(new ThreadStart(AcquireSpatialData));
            displaySpatialDataThread = new Thread(new ThreadStart(DisplaySpatialData));
            acquireSpectralDataThread = new Thread(new ThreadStart(AcquireSpectralData));
            displaySpectralDataThread = new Thread(new ThreadStart(DisplaySpectralData));
            acquireLogDataThread = new Thread(new ThreadStart(AcquireLogData));
            acquireAnalysisDataThread = new Thread(new ThreadStart(AnalysisThread));
            acquireAutoSetDataThread = new Thread(new ThreadStart(AutoSetThread));

            // Background threads do not keep the process alive, so the application can end while
            // these loops are still blocked in WaitOne.
            acquireDataThread.IsBackground = true;
            acquireSpatialDataThread.IsBackground = true;
            displaySpatialDataThread.IsBackground = true;
            acquireSpectralDataThread.IsBackground = true;
            displaySpectralDataThread.IsBackground = true;
            acquireLogDataThread.IsBackground = true;
            acquireAnalysisDataThread.IsBackground = true;
            acquireAutoSetDataThread.IsBackground = true;

            // The acquisition loops get the highest priority and the two display loops the lowest,
            // so drawing yields to data collection when they compete for the CPU.
            acquireDataThread.Priority = ThreadPriority.Highest;
            acquireAnalysisDataThread.Priority = ThreadPriority.Highest;
            acquireAutoSetDataThread.Priority = ThreadPriority.Highest;
            acquireLogDataThread.Priority = ThreadPriority.Highest;
            acquireSpatialDataThread.Priority = ThreadPriority.Highest;
            acquireSpectralDataThread.Priority = ThreadPriority.Highest;
            displaySpatialDataThread.Priority = ThreadPriority.Lowest;
            displaySpectralDataThread.Priority = ThreadPriority.Lowest;
        }

        /// <summary>
        /// Coordinator loop. Each cycle it reads all devices, waits for the workers to finish the
        /// previous cycle, refills the data containers and wakes the workers again. When input is
        /// inactive it only sleeps and polls.
        /// </summary>
        void ManageDataSynchronization()
        {
            // Times each phase of a cycle in turn: lock wait, device reads, worker wait, container
            // fill and signalling.
            Stopwatch sw = new Stopwatch();
            while (AppFlagsAndLocks.IsAppClosing == false)
            {
                sw.Start();
                // LockInput is held for the whole cycle, so any code that takes the same lock
                // cannot change IsInputActive or the devices mid-cycle.
                lock (AppFlagsAndLocks.LockInput)
                {
                    sw.Stop();
                    double ms_g1 = sw.ElapsedMilliseconds;
                    sw.Reset();
                    if (AppFlagsAndLocks.IsInputActive)
                    {
                        sw.Start();
                        this._MyUnResponsiveDevices.Clear();
                        // Every read is started before any of them is awaited, so the devices are
                        // read concurrently and a cycle takes about as long as the slowest device.
                        List<Task<int>> tasks = new List<Task<int>>();
                        for(int i=0;i<AppResources.MyMainViewModel.MyDevicePackages.Count;i++)
                        tasks.Add(AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.ReadPendingReportsAsync());
                        // i1 is declared outside the try block so that the catch block can name
                        // the device whose wait threw.
                        int i1 = 0;
                        try
                        {
                            for (; i1 < AppResources.MyMainViewModel.MyDevicePackages.Count; i1++)
                            {
                                // Each task gets up to 5000 ms, counted from the moment its own
                                // Wait starts. On success, the byte count the task returns is
                                // stored on that device's communicator.
                                if(tasks[i1].Wait(5000)==true)
                                {
                                    AppResources.MyMainViewModel.MyDevicePackages[i1].MyCommunicator.MyReadBytesCount = tasks[i1].Result;
                                }
                                else
                                {
                                    // On a timeout the user sees the failing serial number, a
                                    // disconnect is requested, the device is recorded and input is
                                    // switched off. The break skips the remaining devices for this
                                    // cycle.
                                    UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Auto Disconnect", "The following Device Failed to Respond\r\nDevice ID : " + AppResources.MyMainViewModel.MyDevicePackages[i1].MyCommunicator.MySrNo, MessageBoxButton.OK));
                                    AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.Disconnect);
                                    this._MyUnResponsiveDevices.Add(AppResources.MyMainViewModel.MyDevicePackages[i1]);
                                    AppFlagsAndLocks.IsInputActive = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A faulted read task makes Wait throw. That case is handled like a
                            // timeout for the device at index i1.
                            AppFlagsAndLocks.IsInputActive = false;
                            UIResponseBasic.DisplayModalMessage(new WPFMessageBoxViewModel("Auto Disconnect", "The following Device Failed to Respond\r\nDevice ID : " + AppResources.MyMainViewModel.MyDevicePackages[i1].MyCommunicator.MySrNo, MessageBoxButton.OK));
                            AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.Disconnect);
                            this._MyUnResponsiveDevices.Add(AppResources.MyMainViewModel.MyDevicePackages[i1]);
                        }
                        
                        sw.Stop();
                        double ms_g2 = sw.ElapsedMilliseconds;
                        sw.Reset();

                        // Checked again because a timeout or a fault above clears IsInputActive.
                        // In that case the fill and the worker signals are skipped.
                        if (AppFlagsAndLocks.IsInputActive)
                        {
                            sw.Start();
                            bool b = false;
                            // The waits only run after a cycle that signalled the workers, because
                            // each worker sets its completion event once for each request it
                            // serves.
                            if (AppFlagsAndLocks.WasPreviousReadValid)
                            {
                                // Blocks until all five workers report that the previous cycle is
                                // done, so the containers are not refilled while a worker is still
                                // processing the earlier data.
                                AppFlagsAndLocks.SpatialAcquireRequestCompleted.WaitOne();
                                AppFlagsAndLocks.SpectralAcquireRequestCompleted.WaitOne();
                                AppFlagsAndLocks.LogAcquireRequestCompleted.WaitOne();
                                AppFlagsAndLocks.ReportAnalyzeCollectedEvent.WaitOne();
                                AppFlagsAndLocks.ReportAutoSetCollectedEvent.WaitOne();
                            }
                            sw.Stop();
                            double ms_g3 = sw.ElapsedMilliseconds;
                            sw.Reset();

                            sw.Start();
                            for (int i = 0; i < AppResources.MyMainViewModel.MyDevicePackages.Count; i++)
                            {
                                if (AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.FillDataContainer())
                                    b = true;
                            }
                            sw.Stop();
                            double ms_g4 = sw.ElapsedMilliseconds;
                            sw.Reset();

                            sw.Start();
                            // Wakes each worker for one pass over the freshly filled containers.
                            // Each worker answers with its matching completion event, which the
                            // next cycle waits on.
                            AppFlagsAndLocks.SpatialAcquireRequested.Set();
                            AppFlagsAndLocks.SpectralAcquireRequested.Set();
                            AppFlagsAndLocks.LogAcquireRequested.Set();
                            AppFlagsAndLocks.RequestAnalyzeCollectEvent.Set();
                            AppFlagsAndLocks.RequestAutoSetCollectEvent.Set();

                            AppFlagsAndLocks.WasPreviousReadValid = true;
                            sw.Stop();
                            double ms_g5 = sw.ElapsedMilliseconds;
                            sw.Reset();

                            if (ms_g1 + ms_g2 + ms_g3 + ms_g4 + ms_g5 > 50)
                            {

                            }
                        }
                        else
                        {
                            sw.Stop();
                        }
                    }
                    else         // input active
                    {   
                        
                    }
                }
                // The sleep runs outside the lock, which gives other threads a chance to take
                // LockInput between cycles. It also runs while input is inactive, so the loop
                // polls rather than spins.
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Spatial worker. It waits for the coordinator's request and gathers spatial samples under
        /// LockSpatialInput. When no earlier frame is still waiting for display, it also computes
        /// the trigger limits, prepares the X and Y data and wakes the display thread.
        /// SpatialAcquireRequestCompleted is set after each pass, whether or not any data was
        /// gathered.
        /// </summary>
        void AcquireSpatialData()
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {


                // False while the worker waits for a request, and true while a pass is running.
                AppFlagsAndLocks.IsSpatialInputStarted = false;
                AppFlagsAndLocks.SpatialAcquireRequested.WaitOne();


                AppFlagsAndLocks.IsSpatialInputStarted = true;

                lock (AppFlagsAndLocks.LockSpatialInput)
                {
                    if (AppFlagsAndLocks.IsSpatialInputActive && AppInfo.BufferedMode == OperationalModeType.None)
                    {
                        // This flag is set in the else branch while spatial input is off or a
                        // buffered mode runs. The first active pass after that recomputes the
                        // extrapolations, derives the first sample index from the reference
                        // input's next index and resets the channel spatial indexes.
                        if (AppFlagsAndLocks.IsSpatialInputActiveRefreshed)
                        {
                            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ComputeSpatialExtrapolations();
                            long nextIndex_ReferenceId = AppResources.MyMainViewModel.MyInputManager.GetNextIndex_ForReferenceInput();
                            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ComputeFirstSpatialSampleIndex(nextIndex_ReferenceId);
                            AppResources.MyMainViewModel.MyChannelManager.ResetSpatialIndexes();
                            AppFlagsAndLocks.IsSpatialInputActiveRefreshed = false;
                            AppResources.MyMainViewModel.MyStatusBar.MyMessage = "Oscilloscope Viewing Area Refreshed";
                        }

                        AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ResetSpatialDataGathering();
                        AppResources.MyMainViewModel.MyInputManager.ConfigureBeforeSpatialDataGathering();
                        AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ConfigureBeforeSpatialDataGathering();

                        AppResources.MyMainViewModel.MyInputManager.GatherSpatialData();

                        AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ConfigureAfterSpatialDataGathering();

                        // IsSpatialInputPending stays true from here until the display thread has
                        // drawn the frame. While a frame waits, new samples are still gathered but
                        // are not prepared into X and Y data.
                        if (AppFlagsAndLocks.IsSpatialInputPending == false)
                        {
                            AppFlagsAndLocks.IsSpatialInputPending = true;

                            decimal xScopeLeft, xScopeRight, xTrigger, triggerShift;
                            decimal triggerTime = 0;
                            decimal triggerDelay = 0;
                            decimal limitsDelay;

                            AppResources.MyMainViewModel.MySharedSpatialScope.GetTriggerTimeLimits(out triggerShift, out xTrigger);
                            bool enoughSamples = AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.GetTriggerLimits(triggerShift, xTrigger, out xScopeLeft, out xScopeRight, out limitsDelay);

                            // When no trigger limits are found, triggerDelay stays 0 and enoughSamples=false
                            // is passed on. Otherwise the delay is the trigger point minus the
                            // shift: a point of 12.5 with a shift of 2.5 gives 10.
                            if (enoughSamples)
                            {
                                triggerTime = AppResources.MyMainViewModel.MyTriggerManager.GetTriggerPoint(xScopeLeft, xScopeRight);
                                triggerDelay = triggerTime - triggerShift;
                            }

                            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.PrepareSpatialXData_AcquirePass(triggerDelay, enoughSamples, limitsDelay, AppResources.MyMainViewModel.MySharedSpatialScope.HalfTimeSpan_Decimal);
                            AppResources.MyMainViewModel.MyInputManager.PrepareSpatialYData();

                            AppFlagsAndLocks.SpatialDisplayRequested.Set();
                        }
                    }
                    else
                    {
                        // Marks the state as stale so that the next active pass starts with the
                        // refresh steps above.
                        AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
                    }
                }




                AppFlagsAndLocks.SpatialAcquireRequestCompleted.Set();
            }
        }

        /// <summary>
        /// Display side of the spatial pipeline. For each request it works under
        /// LockSpatialDisplay, but only when spatial display is active and no buffered mode runs.
        /// It prepares the display X data, draws the channels, recomputes the dual-channel
        /// measurements and flags the cursors for an update.
        /// </summary>
        void DisplaySpatialData()
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                try
                {

                    // False while waiting for a frame, and true from the wake-up until the next
                    // wait.
                    AppFlagsAndLocks.IsSpatialDisplayStarted = false;
                    AppFlagsAndLocks.SpatialDisplayRequested.WaitOne();

                    AppFlagsAndLocks.IsSpatialDisplayStarted = true;
                    lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        if (AppFlagsAndLocks.IsSpatialDisplayActive && AppInfo.BufferedMode == OperationalModeType.None)
                        {
                            AppResources.MyMainViewModel.MyInputVariantsManager.RegisterSpatialRestart();
                            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.PrepareSpatialXData_DisplayPass();
                            AppResources.MyMainViewModel.MyChannelManager.DisplaySpatialData();
                            AppResources.MyMainViewModel.MyDualChannelMeasurementManager.Compute();
                            AppResources.MyMainViewModel.MySharedSpatialScope.UpdateRequirementForCursors.Value = true;
                        }
                    }
                    // The 20 ms pause comes before IsSpatialInputPending is cleared, so the
                    // acquirer cannot prepare a new frame until 20 ms after each draw. This keeps
                    // spatial frames below 50 per second.
                    Thread.Sleep(20);
                    AppFlagsAndLocks.IsSpatialInputPending = false;
                }
                catch (Exception e)
                {
                    // Clearing the pending flag on failure keeps one bad frame from blocking every
                    // later frame. The error is logged and the loop carries on.
                    AppFlagsAndLocks.IsSpatialInputPending = false;
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }

        /// <summary>
        /// Spectral worker. Under LockSpectralInput it feeds every input that is activated and
        /// selected for spectral view. It raises a frame only when at least one such input exists
        /// and every one of them has filled its buffer up to its spectrum size. It sets
        /// SpectralAcquireRequestCompleted after each pass.
        /// </summary>
        void AcquireSpectralData()
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {


                AppFlagsAndLocks.IsSpectralInputStarted = false;
                AppFlagsAndLocks.SpectralAcquireRequested.WaitOne();

                AppFlagsAndLocks.IsSpectralInputStarted = true;

                lock (AppFlagsAndLocks.LockSpectralInput)
                {
                    // The pending check is part of this gate. While a spectrum waits for display,
                    // the pass gathers nothing and marks the state as refreshed, so the spectral
                    // indexes are reset on the next pass that is let through.
                    if (AppFlagsAndLocks.IsSpectralInputActive & AppFlagsAndLocks.IsSpectralInputPending == false && AppInfo.BufferedMode == OperationalModeType.None)
                    {
                        if (AppFlagsAndLocks.IsSpectralInputActiveRefreshed)
                        {
                            AppResources.MyMainViewModel.MyChannelManager.ResetSpectralIndexes();
                            AppFlagsAndLocks.IsSpectralInputActiveRefreshed = false;
                        }

                        bool gatheredAll = true;
                        bool atleast1Input = false;
                        for (int i = 0; i < AppResources.MyMainViewModel.MyDevicePackages.Count; i++)
                        {
                            for (int j = 0; j < AppResources.MyMainViewModel.MyDevicePackages[i].MyInputs.Count; j++)
                            {
                                Input tmpInput = AppResources.MyMainViewModel.MyDevicePackages[i].MyInputs[j];
                                if (tmpInput.IsActivatedBuffered && tmpInput.IsSelectedSpectralBuffered)
                                {
                                    atleast1Input = true;
                                    tmpInput.GatherSpectralData();
                                    // Example: with a SpectrumSize of 1024, an input whose index
                                    // has reached only 1000 keeps gatheredAll false, and no
                                    // spectrum is shown on this pass.
                                    if (tmpInput.SpectralDataIndex != tmpInput.MyHABIV.SpectrumSize)
                                        gatheredAll = false;
                                }
                            }
                        }
                        if (atleast1Input && gatheredAll)
                        {
                            // Stays set until the display thread has drawn the spectrum. This
                            // blocks further gathering, as the gate above shows.
                            AppFlagsAndLocks.IsSpectralInputPending = true;
                            AppFlagsAndLocks.SpectralDisplayRequested.Set();
                        }
                    }
                    else
                    {
                        AppFlagsAndLocks.IsSpectralInputActiveRefreshed = true;
                    }
                }

                AppFlagsAndLocks.SpectralAcquireRequestCompleted.Set();
            }
        }

        /// <summary>
        /// Display side of the spectral pipeline. It draws channel spectra under
        /// LockSpectralDisplay when spectral display is active and no buffered mode runs. It then
        /// waits in proportion to the draw time before releasing the acquirer.
        /// </summary>
        void DisplaySpectralData()
        {
            Stopwatch sw = new Stopwatch();
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                try
                {
                    AppFlagsAndLocks.IsSpectralDisplayStarted = false;
                    AppFlagsAndLocks.SpectralDisplayRequested.WaitOne();
                    AppFlagsAndLocks.IsSpectralDisplayStarted = true;
                    lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockSpectralDisplay)
                    {
                        sw.Start();
                        if (AppFlagsAndLocks.IsSpectralDisplayActive && AppInfo.BufferedMode == OperationalModeType.None)
                        {
                            AppResources.MyMainViewModel.MyChannelManager.DisplaySpectralData();
                        }
                        sw.Stop();
                    }
                    // The sleep scales with the draw time. A 30 ms draw gives (int)33.0 + 1 = 34
                    // ms, and a 0 ms draw still sleeps 1 ms. The acquirer stays blocked until
                    // IsSpectralInputPending is cleared after this sleep.
                    Thread.Sleep((int)(sw.Elapsed.TotalMilliseconds * 1.1) + 1);
                    sw.Reset();
                    AppFlagsAndLocks.IsSpectralInputPending = false;
                }
                catch (Exception e)
                {
                    // The stopwatch is reset so that the next draw is timed from zero, even when
                    // this pass failed before Reset ran.
                    sw.Reset();
                    AppFlagsAndLocks.IsSpectralInputPending = false;
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
        }

        /// <summary>
        /// Calls the logging manager's AddData once for each coordinator request, with no lock and
        /// no mode check, and then reports completion.
        /// </summary>
        void AcquireLogData()
        {
            
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                AppFlagsAndLocks.LogAcquireRequested.WaitOne();
                AppResources.MyMainViewModel.MyLoggingManager.AddData();
                AppFlagsAndLocks.LogAcquireRequestCompleted.Set();
            }
        }

        /// <summary>
        /// Analysis worker. It only collects while BufferedMode is AnalysisContinous. When every
        /// input reports complete, it switches the mode to AnalysisContinousResults and signals
        /// ReportAnalyzeInternalEvent. After that switch, later passes take the else branch.
        /// </summary>
        void AnalysisThread()
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                AppFlagsAndLocks.RequestAnalyzeCollectEvent.WaitOne();
                bool isCollectionComplete = true;
                lock (AppFlagsAndLocks.LockAnalysisInput)
                {
                    if (AppInfo.BufferedMode == OperationalModeType.AnalysisContinous)
                    {
                        // This flag is true on the first pass after a completed run or after a
                        // pass in another mode, so a new run starts with reset indexers.
                        if (AppFlagsAndLocks.IsAnalysisInputActiveRefreshed)
                        {
                            AppResources.MyMainViewModel.MyInputManager.ResetAnalysisIndexers();
                            AppFlagsAndLocks.IsAnalysisInputActiveRefreshed = false;
                        }

                        // Every input is polled even after one returns false, so all inputs
                        // advance in the same cycle.
                        for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
                        {
                            if (AppResources.MyMainViewModel.MyInputs[i].CollectAnalysisData() == false)
                                isCollectionComplete = false;
                        }

                        if (isCollectionComplete == true)
                        {
                            AppFlagsAndLocks.IsAnalysisInputActiveRefreshed = true;
                            AppInfo.BufferedMode = OperationalModeType.AnalysisContinousResults;
                            AppFlagsAndLocks.ReportAnalyzeInternalEvent.Set();
                        }
                    }
                    else
                    {
                        AppFlagsAndLocks.IsAnalysisInputActiveRefreshed = true;
                    }

                }
                // Set outside the lock and on every pass, so the coordinator's wait on
                // ReportAnalyzeCollectedEvent is released even when no analysis is running.
                AppFlagsAndLocks.ReportAnalyzeCollectedEvent.Set();
            }
        }

        /// <summary>
        /// Auto-set worker. In AutoSetSpat it feeds only the auto-set manager's selected input. In
        /// AutoSetSpec it polls every input and, once all are done, switches BufferedMode to
        /// AnalysisContinousResults and signals ReportAutoSetInternalEvent. In any other mode it
        /// only reports completion.
        /// </summary>
        void AutoSetThread()
        {
            
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                AppFlagsAndLocks.RequestAutoSetCollectEvent.WaitOne();

                // The mode is read once, so both branch tests see the same value even if another
                // thread changes BufferedMode during the pass.
                OperationalModeType mode = AppInfo.BufferedMode;
                if (mode == OperationalModeType.AutoSetSpat)
                {
                    if (AppFlagsAndLocks.IsAutoSetInputActiveRefreshed)
                    {
                        AppResources.MyMainViewModel.MyAutoSetManager.Reset();
                        AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = false;
                    }
                    AppResources.MyMainViewModel.MyAutoSetManager.SelectedInput.CollectAutoSetSpatialDataX();
                }
                else if (mode == OperationalModeType.AutoSetSpec)
                {
                    if (AppFlagsAndLocks.IsAutoSetInputActiveRefreshed)
                    {
                        AppResources.MyMainViewModel.MyAutoSetManager.Reset();
                        AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = false;
                    }
                    bool isCollectionComplete = true;
                    for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
                    {
                        // As in the analysis loop, every input is polled even after one reports
                        // that it is incomplete.
                        if (AppResources.MyMainViewModel.MyInputs[i].CollectAutoSetSpatialDataY() == false)
                        {
                            isCollectionComplete = false;
                        }
                    }
                    if (isCollectionComplete == true)
                    {
                        AppInfo.BufferedMode = OperationalModeType.AnalysisContinousResults;
                        AppFlagsAndLocks.ReportAutoSetInternalEvent.Set();
                    }
                }

                AppFlagsAndLocks.ReportAutoSetCollectedEvent.Set();
            }
        }

        /// <summary>
        /// Starts each thread once. A second call throws, because a thread that has already been
        /// started cannot be restarted.
        /// </summary>
        public void StartReading()
        {
            acquireDataThread.Start();
            acquireSpatialDataThread.Start();
            displaySpatialDataThread.Start();
            acquireSpectralDataThread.Start();
            displaySpectralDataThread.Start();
            acquireLogDataThread.Start();
            acquireAutoSetDataThread.Start();
            acquireAnalysisDataThread.Start();
        }

        public void StopReading()
        {
        }

        /// <summary>
        /// Holds the devices that timed out or faulted in the latest read cycle. The coordinator
        /// thread clears it at the start of each active cycle and adds to it afterwards.
        /// </summary>
        private List<DevPackage> _MyUnResponsiveDevices;
        public List<DevPackage> MyUnResponsiveDevices { get {return _MyUnResponsiveDevices; } set { _MyUnResponsiveDevices = value; } }


        private bool _IsConnectedToDevices;
        /// <summary>
        /// Every set raises PropertyChanged through OnPropertyChanged, even when the value does not
        /// change.
        /// </summary>
        public bool IsConnectedToDevices { get { return _IsConnectedToDevices; } set { _IsConnectedToDevices = value; OnPropertyChanged("IsConnectedToDevices"); } }
    }
}
