/*
 * Produces the playback clock for an opened file. A background loop every 5 ms computes the
 * current time as stopwatch milliseconds times a signed speed factor, plus an anchor time
 * (PauseTime). At each end of the file it either wraps around or stops, depending on the cycling
 * mode. NewCurrentTime is a two-way value under one lock: the clock publishes its time there, and
 * outside writes to it are taken as seek requests on the next pass. A second background loop every
 * 20 ms raises the slider notification and, on every third pass, copies CurrentTime into
 * CurrentTimeUI. Commands switch direction and step the playback speed through a fixed list of
 * factors.
 */
using GeneralItems.Classes;
using norleZo.ApplicationWide;
using norleZo.Helpers;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Timers;

namespace norleZo.Player
{
    /// <summary>
    /// Class for returning the current time. Currently, the time is based
    /// on the clock time
    /// </summary>
    [Serializable]
    public class TimeTracker : BindableBase, norleZo.Interfaces.ITimeTracker
    {
        /// <summary>
        /// Taken from AppResources at construction. It is used to move the spatial scope position
        /// and to set the pause flag when playback stops at an end.
        /// </summary>
        [NonSerialized]
        private MainViewModelMulti mainViewModel;

        /// <summary>
        /// Most state is excluded from serialization. Only the direction, the speed options, the
        /// speed and the cyclic flag are serialized.
        /// </summary>
        [NonSerialized]
        private decimal _CurrentTime;
        [NonSerialized]
        private bool isPaused = false;
        /// <summary>
        /// Anchor of the running clock. Current time equals this value plus elapsed milliseconds
        /// times speedMultiplier, so every stopwatch reset must first move the current time in
        /// here.
        /// </summary>
        [NonSerialized]
        private decimal _PauseTime = 0;
        private PlayDirection _Direction;
        /// <summary>
        /// Equals PositiveSpeed/1000, negated for reverse. It stays 0 until the Direction or
        /// PositiveSpeed setter runs.
        /// </summary>
        [NonSerialized]
        private decimal speedMultiplier = 0;
        [NonSerialized]
        private decimal __EndTime;
        [NonSerialized]
        private decimal __StartingTime;

        /// <summary>
        /// Largest milliseconds component seen for one GetCurrentTime pass.
        /// </summary>
        [NonSerialized]
        double maxCurrentTimeValue = 0;
        [NonSerialized]
        private Object locker = new Object();
        [NonSerialized]
        private System.Diagnostics.Stopwatch timeEvaluator = new System.Diagnostics.Stopwatch();
        [NonSerialized]
        private Thread timeEvaluationThread;
        [NonSerialized]
        private FileCycleTypes _CyclingBehaviour = FileCycleTypes.StopAtEnd;
        [NonSerialized]
        private double _NewCurrentTime;
        /// <summary>
        /// Guards NewCurrentTime and the three flags that go with it: isExternalCurrentTime,
        /// isUpdatedNewCurrentTime and isNewTimeForSliderAvailable.
        /// </summary>
        [NonSerialized]
        private object timeChangerExternalLock = new Object();
        /// <summary>
        /// True means the next change to NewCurrentTime comes from outside and is a seek. The clock
        /// clears it around its own writes so they are not mistaken for seeks.
        /// </summary>
        [NonSerialized]
        private bool isExternalCurrentTime = true;
        /// <summary>
        /// Set when an outside write to NewCurrentTime is pending. The clock consumes it on its
        /// next pass.
        /// </summary>
        [NonSerialized]
        private bool isUpdatedNewCurrentTime = false;
        [NonSerialized]
        private double _TimeSmallDelta;
        [NonSerialized]
        private double _TimeLargeDelta;
        /// <summary>
        /// Tells the UI loop to request a NewCurrentTime notification. It is set on every change.
        /// </summary>
        [NonSerialized]
        private bool isNewTimeForSliderAvailable = true;
        /// <summary>
        /// Guarded by uiTimeUpdateLock. Set whenever CurrentTime changes, and cleared when
        /// CurrentTimeUI copies it.
        /// </summary>
        [NonSerialized]
        private bool isTimeUpdated = true;

        /// <summary>
        /// The speed options are built before the commands exist, and both background loops start
        /// here, so the clock starts running as soon as the object is created.
        /// </summary>
        public TimeTracker()
        {
            InitializeSpeedParameters();
            mainViewModel = AppResources.MyMainViewModel;
            InitializeTimeRecomputation();
            InitializeFwdCmd();
            InitializeRevrsCmd();
            InitializeDecreaseCmd();
            InitializeIncreaseCmd();
            InitializeTimerForUIUpdate();
        
        }

        /// <summary>
        /// Time
        /// </summary>
        public decimal CurrentTime
        {
            get
            {
                return this._CurrentTime;
            }

            private set
            {
                // Only a real change marks the spatial and spectral views for a new computation
                // and flags the throttled UI copy.
                if (this._CurrentTime != value)
                {
                    this._CurrentTime = value;
                    AppFlagsAndLocks.IsNewSpatialViewRequired = true;
                    AppFlagsAndLocks.IsNewSpectralViewRequired = true;
                    lock (uiTimeUpdateLock)
                        isTimeUpdated = true;
                    OnPropertyChanged("CurrentTime");
                }
            }
        }

        /// <summary>
        /// One pass of the clock, run by the background loop. It does nothing while not connected.
        /// While paused, the time is held at PauseTime and any pending seek is applied. While
        /// playing, it computes the new time, handles the file ends, applies a pending seek or
        /// publishes the time, and then sets CurrentTime.
        /// </summary>
        private void GetCurrentTime()
        {            
            Stopwatch lockTimeCheck = new Stopwatch();
            Stopwatch totalTimeCheck = new Stopwatch();

            totalTimeCheck.Start();
            {
                if (SharedFlags.Instance.IsConnected)
                {
                    // While paused, a pending seek moves the scope position and the anchor.
                    // Otherwise the held time is mirrored into NewCurrentTime as an internal
                    // write. The monitor lock is reentrant, so the setter's nested lock on the
                    // same object does not block.
                    if (this.isPaused)
                    {
                        lockTimeCheck.Start();
                        lock (this.timeChangerExternalLock)
                        {

                            lockTimeCheck.Stop();
                            if (lockTimeCheck.Elapsed.TotalMilliseconds > 2)
                            {
                               
                            }
                            lockTimeCheck.Reset();

                            if (this.isUpdatedNewCurrentTime)
                            {

                                this.mainViewModel.MySharedSpatialScope.MyPosition.MyValue = this.NewCurrentTime;
                                this.PauseTime = (decimal)this.NewCurrentTime;
                                this.isUpdatedNewCurrentTime = false;
                            }
                            else
                            {
                                this.isExternalCurrentTime = false;
                                this.NewCurrentTime = (double)this.PauseTime;
                                this.isExternalCurrentTime = true;
                            }

                        }
                        this.CurrentTime = PauseTime;
                    }
                    else
                    {
                        // For example, with PauseTime 10 and forward speed 2, the multiplier is
                        // 0.002, so after 1500 ms the new time is 10 + 3 = 13. At speed 1 the
                        // clock advances one unit per 1000 ms.
                        decimal newTime = (decimal)this.timeEvaluator.ElapsedMilliseconds * speedMultiplier + this.PauseTime;

                        //Check for end of file cases
                        if (newTime < 0)
                        {
                            //This is for the first phase when speedmultiplier is negative
                            //Reaches to the starting of the file
                            bool isSyncHappened = true;

                            // Running past the start. In Cycle mode while reversing, the stopwatch
                            // is reset with the anchor at the end time, so this pass reports the
                            // end time and later passes count down from there. In StopAtEnd mode
                            // the pause view model is flagged and the clock halts at 0. Every
                            // other case is clamped to 0 below.
                            switch (this.CyclingBehaviour)
                            {
                                case FileCycleTypes.Cycle:
                                    if (this.speedMultiplier < 0)
                                    {
                                        StopAutotime();
                                        this.PauseTime = this.__EndTime;
                                        newTime = __EndTime;
                                        StartAutoTime();
                                        isSyncHappened = false;
                                    }
                                    break;

                                case FileCycleTypes.StopAtEnd:
                                    this.mainViewModel.MyPauseViewModel.IsPaused = true;
                                    StopAutotime();
                                    newTime = 0;
                                    this.PauseTime = 0;
                                    break;
                            }

                            if (isSyncHappened)
                                newTime = 0;
                        }
                        else if (newTime > this.__EndTime)
                        {
                            //This is for the scenario when speed multiple is positive
                            //.i.e playing forward

                            bool isSyncHappened = true;
                            // Running past the end. In Cycle mode while going forward, the anchor
                            // returns to 0 and the stopwatch restarts. This pass still reports the
                            // computed value, and the next pass starts from 0. In StopAtEnd mode
                            // the clock halts at the end time, and every other case is clamped to
                            // the end time.
                            switch (this.CyclingBehaviour)
                            {
                                case FileCycleTypes.Cycle:
                                    if (this.speedMultiplier > 0)
                                    {
                                        StopAutotime();
                                        this.PauseTime = 0;
                                        StartAutoTime();
                                        isSyncHappened = false;
                                    }
                                    break;

                                case FileCycleTypes.StopAtEnd:
                                    this.mainViewModel.MyPauseViewModel.IsPaused = true;
                                    StopAutotime();
                                    newTime = __EndTime;
                                    this.PauseTime = this.__EndTime;
                                    break;
                            }

                            if(isSyncHappened)
                                newTime = this.__EndTime;
                        }
                        
                        lockTimeCheck.Start();
                        // A pending seek replaces the computed time and becomes the new anchor,
                        // and the stopwatch restarts so that elapsed time counts from the seek.
                        // Without one, the computed time is written to NewCurrentTime as an
                        // internal write, so it is not taken as a seek.
                        lock (this.timeChangerExternalLock)
                        {

                            lockTimeCheck.Stop();
                            if (lockTimeCheck.Elapsed.TotalMilliseconds > 2)
                            {
                            
                            }
                            lockTimeCheck.Reset();

                            if (this.isUpdatedNewCurrentTime)
                            {
                                newTime = (decimal)this.NewCurrentTime;
                                this.PauseTime = newTime;
                                this.timeEvaluator.Reset();
                                this.timeEvaluator.Start();
                            }
                            else
                            {
                                this.isExternalCurrentTime = false;
                                this.NewCurrentTime = (double)newTime;
                                this.isExternalCurrentTime = true;
                            }
                            // The pending seek flag is cleared in both branches, so each seek is
                            // applied at most once.
                            this.isUpdatedNewCurrentTime = false;
                        }
                        
                        this.CurrentTime = newTime;
                    }

                }
            }
            totalTimeCheck.Stop();

          

            // Elapsed.Milliseconds is the milliseconds component (0 to 999), not the total
            // duration.
            if (totalTimeCheck.Elapsed.Milliseconds > maxCurrentTimeValue)
            {
                maxCurrentTimeValue = totalTimeCheck.Elapsed.Milliseconds;
            }


            if (totalTimeCheck.Elapsed.Milliseconds > 2)
            {
            }
        }

        /// <summary>
        /// The time when pause is active and the direction changes
        /// </summary>
        public decimal PauseTime
        {
            get
            {
                return this._PauseTime;
            }
            // A plain set with no notification. Pause, Disconnect, the two setters for direction
            // and speed, and the end handling write it to move the clock's anchor.
            set
            {
                this._PauseTime = value;
            }
        }
        /// <summary>
        /// Stops the automatic time progression
        /// </summary>
        public void Pause()
        {
            // The anchor is taken before the stopwatch is reset, so any pass that runs before
            // isPaused is set still computes the same time.
            this.PauseTime = this.CurrentTime;
            this.StopAutotime();
            this.isPaused = true;
        }
        /// <summary>
        /// Starts the automatic time progression
        /// </summary>
        public void Play()
        {
            // When not connected, Disconnect resets the anchor to 0 instead of starting. isPaused
            // is cleared either way.
            if (SharedOnlineAndViewer.SingleInstance.SharedFlags.Instance.IsConnected)
                StartAutoTime();
            else Disconnect();
            this.isPaused = false;
        }

        public PlayDirection Direction
        {
            get
            {
                return this._Direction;
            }
            set
            {
                if (this._Direction != value)
                {
                    // Changing direction re-anchors at the current time and resets the stopwatch,
                    // so the clock turns around from where it is rather than jumping. For example,
                    // speed 5 in reverse gives a multiplier of -0.005. The stopwatch restarts only
                    // while playing and connected.
                    lock (this.locker)
                    {
                        this._Direction = value;
                        this.PauseTime = this.CurrentTime;
                        this.StopAutotime();
                        this.speedMultiplier = (this.Direction == PlayDirection.Forward) ? this.PositiveSpeed / 1000 : (-this.PositiveSpeed / 1000);
                        if (!this.isPaused && SharedFlags.Instance.IsConnected)
                            this.timeEvaluator.Start();
                    }
                    OnPropertyChanged("Direction");
                }
            }
        }

        /// <summary>
        /// Stop followed by Reset sets the elapsed time back to zero. Callers must have moved the
        /// current time into PauseTime first, or the clock falls back to the old anchor.
        /// </summary>
        private void StopAutotime()
        {
            this.timeEvaluator.Stop();
            this.timeEvaluator.Reset();
        }

        /// <summary>
        /// Starts without resetting, so any remaining elapsed time is kept.
        /// </summary>
        private void StartAutoTime()
        {
            this.timeEvaluator.Start();
        }

        public decimal EndingTime
        {
            get
            {
                return this.__EndTime;
            }
            set
            {
                // Both step sizes are set to one hundredth of the ending time. For an end time of
                // 30 they become 0.3.
                if (this.__EndTime != value)
                {
                    this.__EndTime = value;
                    TimeSmallDelta = (double)(this.__EndTime / 100);
                    TimeLargeDelta = (double)(this.__EndTime / 100);
                    OnPropertyChanged("EndingTime");
                }
            }
        }

        public decimal StartingTime
        {
            get
            {
                return this.__StartingTime;
            }
            set
            {
                this.__StartingTime = value;
            }
        }

        public FileCycleTypes CyclingBehaviour
        {
            get
            {
                return this._CyclingBehaviour;
            }
            set
            {
                if (this._CyclingBehaviour != value)
                {
                    this._CyclingBehaviour = value;
                    OnPropertyChanged("CyclingBehaviour");
                }
            }
        }

        /// <summary>
        /// Restarts from 0 only while playing. When paused, the anchor and stopwatch are left as
        /// they are.
        /// </summary>
        public void Connect()
        {
            if (!this.isPaused)
            {
                this.Disconnect();
                this.StartAutoTime();
            }
        }

        public void Disconnect()
        {
            this.StopAutotime();
            // Together with the stopwatch reset, this makes the next playing pass start at 0.
            this.PauseTime = 0;
        }

        private void InitializeTimeRecomputation()
        {
            // Runs at the lowest priority and is not marked as a background thread. It ends only
            // when the closing flag is set.
            this.timeEvaluationThread = new Thread(this.ReEvaluateTime);
            this.timeEvaluationThread.Priority = ThreadPriority.Lowest;
            this.timeEvaluationThread.Start();
        }

        private void ReEvaluateTime(object obj)
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                this.GetCurrentTime();
                Thread.Sleep(5);
            }
        }

        /// <summary>
        /// Time shared with outside callers such as a slider. The setter acts only on a real
        /// change. An outside write becomes a pending seek. An internal write, made with the flag
        /// cleared, only sets the flag back to true. Every change marks the value for the UI loop's
        /// notification.
        /// </summary>
        public double NewCurrentTime
        {
            get
            {
                return this._NewCurrentTime;
            }
            set
            {
                lock (this.timeChangerExternalLock)
                {
                    if (this._NewCurrentTime != value)
                    {
                        this._NewCurrentTime = value;

                        if (this.isExternalCurrentTime)
                            this.isUpdatedNewCurrentTime = true;
                        else this.isExternalCurrentTime = true;

                        this.isNewTimeForSliderAvailable = true;
                    }
                }
            }
        }

        public double TimeSmallDelta
        {
            get
            {
                return this._TimeSmallDelta;
            }
            set
            {
                this._TimeSmallDelta = value;
                OnPropertyChanged("TimeSmallDelta");
            }
        }

        public double TimeLargeDelta
        {
            get
            {
                return this._TimeLargeDelta;
            }
            set
            {
                this._TimeLargeDelta = value;
                OnPropertyChanged("TimeLargeDelta");
            }
        }
        /// <summary>
        /// Nineteen factors in a 1-2-5 pattern. The increase command treats index Length-1 (18) as
        /// the last option, so the list of items must follow this array.
        /// </summary>
        [NonSerialized]
        private static readonly double[] speedOptions = { 0.001, 0.002, 0.005, 0.01, 0.02, 0.05, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0, 10.0, 20.0, 50.0, 100.0, 200.0, 500.0, 1000.0 };

        private TwoStateSingleSelectableCollection _PositiveSpeedOptions;
        private decimal _PositiveSpeed;

        public TwoStateSingleSelectableCollection PositiveSpeedOptions
        {
            get
            {
                return this._PositiveSpeedOptions;
            }
            set
            {
                this._PositiveSpeedOptions = value;
                OnPropertyChanged("PositiveSpeedOptions");
            }
        }

        public decimal PositiveSpeed
        {
            get
            {
                return this._PositiveSpeed;
            }
            set
            {
                // Zero, negative and unchanged values are ignored. An accepted value re-anchors
                // and recomputes the multiplier in the same way as the Direction setter. For
                // example, speed 0.5 forward gives 0.0005.
                if (this._PositiveSpeed != value && value > 0)
                {
                    lock (this.locker)
                    {
                        this._PositiveSpeed = value;
                        this.PauseTime = this.CurrentTime;
                        this.StopAutotime();
                        this.speedMultiplier = (this.Direction == PlayDirection.Forward) ? this.PositiveSpeed / 1000 : (-this.PositiveSpeed / 1000);
                        if (!this.isPaused && SharedFlags.Instance.IsConnected)
                            this.timeEvaluator.Start();
                    }
                    OnPropertyChanged("PositiveSpeed");
                }
            }
        }

        /// <summary>
        /// Each factor is added with the prefix "x", and then the 1.0 item is selected as the
        /// starting speed.
        /// </summary>
        private void InitializeSpeedParameters()
        {
            this.PositiveSpeedOptions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            this.PositiveSpeedOptions.SelectionUpdated += PositiveSpeedOptions_SelectionUpdated;
            
            for (int i = 0; i < speedOptions.Length; i++)
                this.PositiveSpeedOptions.AddItem(new DoublePreFormat { MyName="",MyPreFix="x",MyValue=speedOptions[i]});

            for (int i = 0; i < this.PositiveSpeedOptions.MyItems.Count; i++)
            {
                if ((this.PositiveSpeedOptions.MyItems[i] as DoublePreFormat).MyValue == 1.0)
                    this.PositiveSpeedOptions.MyItems[i].IsSelected = true;
            }
        }

        /// <summary>
        /// Turns the selected item into PositiveSpeed and refreshes whether the step commands can
        /// run. Those commands may still be null here, because the speed options are set up before
        /// them in the constructor.
        /// </summary>
        private void PositiveSpeedOptions_SelectionUpdated(object sender, EventArgs e)
        {
            this.PositiveSpeed = (decimal)(this.PositiveSpeedOptions.MySelectedItem as DoublePreFormat).MyValue;
            if (this.IncreaseCmd != null)
                this.IncreaseCmd.OnCanExecuteChanged();

            if (this.DecreaseCmd != null)
                this.DecreaseCmd.OnCanExecuteChanged();
        }

        private bool _IsCyclic;

        /// <summary>
        /// Maps to CyclingBehaviour: true means Cycle and false means StopAtEnd. The notification
        /// is raised even when the value is unchanged.
        /// </summary>
        public bool IsCyclic
        {
            get
            {
                return this._IsCyclic;
            }
            set
            {
                if (this._IsCyclic != value)
                {
                    this._IsCyclic = value;
                    if (this._IsCyclic)
                        this.CyclingBehaviour = FileCycleTypes.Cycle;
                    else this.CyclingBehaviour = FileCycleTypes.StopAtEnd;
                }

                 OnPropertyChanged("IsCyclic");
            }
        }

        [NonSerialized]
        private DelegateCommandManual<object> _ForwardCmd;
        public DelegateCommandManual<object> ForwardCmd
        {
            get
            {
                return this._ForwardCmd;
            }
            set
            {
                this._ForwardCmd = value;
            }
        }

        private void InitializeFwdCmd()
        {
            // Forward can run only while reversing, and Reverse only while going forward. Each
            // execute refreshes both commands so that exactly one of them is enabled.
            this.ForwardCmd = new DelegateCommandManual<object>(ForwardCmd_Exceute, ForwardCmd_CanExecute);
            this.ForwardCmd.OnCanExecuteChanged();
        }

        private void ForwardCmd_Exceute(object obj)
        {
            try
            {
                this.Direction = PlayDirection.Forward;
                this.ForwardCmd.OnCanExecuteChanged();
                this.ReverseCmd.OnCanExecuteChanged();
                
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private bool ForwardCmd_CanExecute(object obj)
        {
            return this.Direction == PlayDirection.Reverse;
        }
        [NonSerialized]
        private DelegateCommandManual<object> _ReverseCmd;
        public DelegateCommandManual<object> ReverseCmd
        {
            get
            {
                return this._ReverseCmd;
            }
            set
            {
                this._ReverseCmd = value;
            }
        }

        private void InitializeRevrsCmd()
        {
            this.ReverseCmd = new DelegateCommandManual<object>(ReverseCmd_Exceute, ReverseCmd_CanExecute);
            this.ReverseCmd.OnCanExecuteChanged();
        }

        private void ReverseCmd_Exceute(object obj)
        {
            try
            {
                this.Direction = PlayDirection.Reverse;
                this.ForwardCmd.OnCanExecuteChanged();
                this.ReverseCmd.OnCanExecuteChanged();
                
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private bool ReverseCmd_CanExecute(object obj)
        {
            return this.Direction == PlayDirection.Forward;
        }

        [NonSerialized]
        private DelegateCommandManual<object> _IncreaseCmd;
        public DelegateCommandManual<object> IncreaseCmd
        {
            get
            {
                return this._IncreaseCmd;
            }
            set
            {
                this._IncreaseCmd = value;
            }
        }

        private void InitializeIncreaseCmd()
        {
            this.IncreaseCmd = new DelegateCommandManual<object>(IncreaseCmd_Exceute, IncreaseCmd_CanExecute);
            this.IncreaseCmd.OnCanExecuteChanged();
        }
        private void IncreaseCmd_Exceute(object obj)
        {
            try
            {
                // Selects the next faster factor. Going past the last item throws, and the
                // exception is logged. The CanExecute check prevents this from the UI.
                this.PositiveSpeedOptions.MyItems[this.PositiveSpeedOptions.MySelectedIndex + 1].IsSelected = true;
                this.IncreaseCmd.OnCanExecuteChanged();
                this.DecreaseCmd.OnCanExecuteChanged();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Enabled while the selected index is below 18, the last index of speedOptions.
        /// </summary>
        private bool IncreaseCmd_CanExecute(object obj)
        {
            return (this.PositiveSpeedOptions.MySelectedIndex < speedOptions.Length-1);
        }

        [NonSerialized]
        private DelegateCommandManual<object> _DecreaseCmd;
        public DelegateCommandManual<object> DecreaseCmd
        {
            get
            {
                return this._DecreaseCmd;
            }
            set
            {
                this._DecreaseCmd = value;
            }
        }

        private void InitializeDecreaseCmd()
        {
            this.DecreaseCmd = new DelegateCommandManual<object>(DecreaseCmd_Exceute, DecreaseCmd_CanExecute);
            this.DecreaseCmd.OnCanExecuteChanged();
        }

        private void DecreaseCmd_Exceute(object obj)
        {
            try
            {
                // Selects the next slower factor. An index of -1 throws, and the exception is
                // logged.
                this.PositiveSpeedOptions.MyItems[this.PositiveSpeedOptions.MySelectedIndex - 1].IsSelected = true;
                this.IncreaseCmd.OnCanExecuteChanged();
                this.DecreaseCmd.OnCanExecuteChanged();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        private bool DecreaseCmd_CanExecute(object obj)
        {
            return (this.PositiveSpeedOptions.MySelectedIndex > 0);
        }
        [NonSerialized]
        private Thread UITimeThread;
        /// <summary>
        /// The counter is compared before it is incremented, so the values run 0, 1, 2, and
        /// CurrentTimeUI is refreshed every third pass, about every 60 ms.
        /// </summary>
        [NonSerialized]
        const int UIDisplayVSUIInteractiveTimeFactor = 2;
        [NonSerialized]
        private decimal _CurrentTimeUI;
        [NonSerialized]
        int UIDisplayVSUIInteractiveTimeFactorCounter = 0;
        [NonSerialized]
        private object uiTimeUpdateLock = new object();

        public decimal CurrentTimeUI
        {
            get
            {
                return this._CurrentTimeUI;
            }
            set
            {
                this._CurrentTimeUI = value;
                OnPropertyChanged("CurrentTimeUI");
            }
        }

        private void InitializeTimerForUIUpdate()
        {
            // A background thread at the lowest priority, so it does not keep the process alive.
            // It loops every 20 ms until the closing flag is set.
            this.UITimeThread = new Thread(this.UITimeUpdate);
            this.UITimeThread.Priority = ThreadPriority.Lowest;
            this.UITimeThread.IsBackground = true;
            this.UITimeThread.Start();
        }
        private void UITimeUpdate(object obj)
        {
            while (!AppFlagsAndLocks.IsAppClosing)
            {
                UITimeUpdateProc();
                Thread.Sleep(20);
            }
        }
        private void timerForTimeUpdate_Elapsed(object sender, ElapsedEventArgs e)
        {
            UITimeUpdateProc();
        }

        /// <summary>
        /// Under the seek lock, the NewCurrentTime notification is requested at most once per
        /// change. The CurrentTimeUI copy is throttled by the counter and skipped when CurrentTime
        /// has not changed since the last copy.
        /// </summary>
        private void UITimeUpdateProc()
        {
            lock (this.timeChangerExternalLock)
            {
                if (this.isNewTimeForSliderAvailable)
                {
                    this.isNewTimeForSliderAvailable = false;
                    UpdateForProperty("NewCurrentTime");
                }
            }
            if (this.UIDisplayVSUIInteractiveTimeFactorCounter++ == UIDisplayVSUIInteractiveTimeFactor)
            {
                lock (this.uiTimeUpdateLock)
                {
                    if (this.isTimeUpdated)
                    {
                        this.CurrentTimeUI = CurrentTime;
                        this.isTimeUpdated = false;
                    }
                }

                this.UIDisplayVSUIInteractiveTimeFactorCounter = 0;
            }
        }
        /// <summary>
        /// A null source restores the defaults: cyclic, forward, and the speed options reset with
        /// 1.0 reselected. Otherwise the cyclic flag, the direction and the speed options are
        /// copied. Setting Direction re-anchors the clock only if the direction actually changes.
        /// </summary>
        public void Deserialize(norleZo.Interfaces.ITimeTracker source)
        {
            if (source == null)
            {
                this.IsCyclic = true;
                this.Direction = PlayDirection.Forward;
                this.PositiveSpeedOptions.DeSerialize(null);


                if (this.PositiveSpeedOptions != null)
                {
                    for (int i = 0; i < this.PositiveSpeedOptions.MyItems.Count; i++)
                    {
                        if ((this.PositiveSpeedOptions.MyItems[i] as DoublePreFormat).MyValue == 1.0)
                            this.PositiveSpeedOptions.MyItems[i].IsSelected = true;
                    }
                }
                return;
            }

            this.IsCyclic = source.IsCyclic;
            this.Direction = source.Direction;
            this.PositiveSpeedOptions.DeSerialize(source.PositiveSpeedOptions);
          

        }
    }

}
