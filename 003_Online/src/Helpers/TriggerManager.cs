/*
 * Manages the trigger settings of a scope view: the input channel used as trigger source, the edge
 * direction and the trigger level. Choosing an item in the source collection sets
 * MySelectedChannel, which starts a background task. That task takes the shared changes lock,
 * pauses the spatial display and copies the choice into a buffered channel. It then enables or
 * disables level stepping and loads that input's initial level. Level changes move the shared
 * scope cursor and show it briefly, and GetTriggerPoint passes the level, edge and buffered
 * channel to the input to locate the trigger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Ixvotix.PlotLab;
using System.Xml.Serialization;
using GeneralItems.Classes;
using Online.Channels;
using System.Windows.Media;
using GeneralItems.FlagsAndLocks ;

namespace Online.Helpers
{
    /// <summary>
    /// Every field of this class except _MyTriggerEdgeTypes and _MultiplierIndex is marked
    /// NonSerialized, so those two are the only state of its own that is persisted, and DeSerialize
    /// restores exactly these.
    /// </summary>
    [Serializable()]
    public class TriggerManager : BindableBase
    {
        [NonSerialized()]
        protected Online.ApplicationWide.AppResources myAppResources;

        /// <summary>
        /// The cursor is fetched before anything else because ChangeSourceSynched and the level
        /// handler write to it. The commands are created last, which is why the IsSetable setter
        /// checks them for null. An exception is logged and leaves the object partly initialised
        /// rather than failing construction.
        /// </summary>
        public TriggerManager(Online.ApplicationWide.AppResources myAppResources)
        {
            try
            {
                this.myAppResources = myAppResources;
                InititlizeCursors();
                InititalizeSources();
                InititalizeEdges();
                InititalizeLevel();
                InitializeCommands();
                InitializeCusrorDispatcherTimer();
            }
            catch (Exception e) { ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e); }
        }

        /// <summary>
        /// Placeholder "None" source, always held by myChannelWrappers[0]; code compares against it
        /// by reference to mean "no trigger channel".
        /// </summary>
        [NonSerialized()]
        private Channel myDummyChannel;

        /// <summary>
        /// Zero-based source index, or -1 for "None". For example, MyChannelIndex 3 gives 2, and
        /// the cursor's YAxisIndex becomes 3.
        /// </summary>
        [NonSerialized()]
        private int mySelectedChannelIndex;

        /// <summary>
        /// Holds the selection as last applied by the worker under LockChanges. GetTriggerPoint and
        /// the step commands read this, not MySelectedChannel, which may already hold a newer
        /// choice that is not yet applied.
        /// </summary>
        [NonSerialized()]
        private Channel myBufferedSelectedChannel;

        public Channel MyBufferedSelectedChannel
        {
            get { return myBufferedSelectedChannel; }
            set
            {
                myBufferedSelectedChannel = value;
                OnPropertyChanged("MyBufferedSelectedChannel");
            }
        }

        [NonSerialized()]
        private Channel _MySelectedChannel;

        public Channel MySelectedChannel
        {
            get { return _MySelectedChannel; }
            set
            {
                // Only a real change queues the background apply, so reselecting the same channel
                // does no work.
                if (_MySelectedChannel != value)
                {
                    _MySelectedChannel = value;
                    UpdateSourceAsync();
                    OnPropertyChanged("MySelectedChannel");
                }
            }
        }

        [NonSerialized()]
        private TwoStateSingleSelectableCollection _MyTriggerSources;

        /// <summary>
        /// Index 0 is always the dummy wrapper. The loops in UpdateForNewInputs and RefreshSources
        /// start at 1, or stop before 0, so it is never removed or tested.
        /// </summary>
        [NonSerialized()]
        List<TwoStateAndChannel> myChannelWrappers = new List<TwoStateAndChannel>();

        public TwoStateSingleSelectableCollection MyTriggerSources
        {
            get { return _MyTriggerSources; }
            set
            {
                if (_MyTriggerSources != value)
                {
                    _MyTriggerSources = value;
                    OnPropertyChanged("MyTriggerSources");
                }
            }
        }

        [NonSerialized()]
        private bool _IsSetable;
        public bool IsSetable
        {
            get { return _IsSetable; }
            set
            {
                if (_IsSetable != value)
                {
                    _IsSetable = value;
                    // Only IncreaseCommand is checked. It covers the setter running from the
                    // background apply before InitializeCommands has created the commands.
                    if (IncreaseCommand != null)
                    {
                        IncreaseCommand.OnCanExecuteChanged();
                        DecreaseCommand.OnCanExecuteChanged();
                    }
                    OnPropertyChanged("IsSetable");
                }
            }
        }

        [field: NonSerialized()]
        public event EventHandler<EventArgs> TriggerSourceChanged;

        protected void OnTriggerSourceChanged()
        {
            if (TriggerSourceChanged != null)
            {
                TriggerSourceChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The dummy is marked IsSelectedSpatialBuffered and starts selected, so "None" is the
        /// initial source. The handler is attached before the first AddItem so that any selection
        /// update raised while adding reaches MySelectedChannel.
        /// </summary>
        public void InititalizeSources()
        {
            myDummyChannel = new Channel() { MyName = "None", IsSelectedSpatialBuffered = true };
            myChannelWrappers.Add(new TwoStateAndChannel() { MyChannel = myDummyChannel, IsSelected = true });

            myDummyChannel.MyColor = Colors.Black;

            MyTriggerSources = new TwoStateSingleSelectableCollection(Online.ApplicationWide.AppResources.MyDispatcher,
               BasicFlagsAndLocks.LockChanges, BasicFlagsAndLocks.LockSpatialDisplay);

            MyTriggerSources.SelectionUpdated += MyTriggerSources_SelectionUpdated;

            MyTriggerSources.AddItem(myChannelWrappers[0]);

        }
        
        /// <summary>
        /// The shared queued-changes counter goes up before the work and down in finally, so it
        /// stays balanced when ChangeSourceSynched throws. A TaskCanceledException is ignored, and
        /// any other exception is logged.
        /// </summary>
        private void UpdateSourceAsync()
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    ChangeSourceSynched();
                }
                catch (TaskCanceledException)
                {
                }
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

        private void ChangeSourceSynched()
        {
            // The whole switch runs under LockChanges with the spatial display disabled, so
            // buffered channel, index, cursor axis and level change together.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                Online.ApplicationWide.AppResources.DisableSpatialBoth();
                MyBufferedSelectedChannel = MySelectedChannel;

                if (myBufferedSelectedChannel == myDummyChannel)
                {
                    // With "None" chosen, stepping is disabled and the -1 index makes
                    // GetTriggerPoint return its fallback.
                    IsSetable = false;
                    mySelectedChannelIndex = -1;
                }
                else
                {
                    IsSetable = true;
                    mySelectedChannelIndex = (MyBufferedSelectedChannel.MyChannelIndex) - 1;
                    MyCursor.YAxisIndex = mySelectedChannelIndex + 1;
                    // Every non-dummy source is cast to Inputs.Input; UpdateForNewInputs fills the
                    // wrappers only from MyInputs.
                    MyTriggerLevel.MyValue = (myBufferedSelectedChannel as Inputs.Input).GetInitialTriggerLevel();

                }
                Online.ApplicationWide.AppResources.EnableSpatialBoth();
            }
        }

        /// <summary>
        /// Removal runs backwards so that RemoveAt never shifts an index not yet visited. Additions
        /// go to the end, unselected, in MyInputs order, found by linear search. Example: wrappers
        /// [None, A, B] and inputs [B, C] become [None, B] after removal and [None, B, C] after
        /// adding.
        /// </summary>
        public void UpdateForNewInputs()
        {
            //remove no longer existent inputs:
            for (int c = myChannelWrappers.Count - 1; c > 0; c--)
            {
                if (!(Online.ApplicationWide.AppResources.MyMainViewModel.MyInputs.Contains(myChannelWrappers[c].MyChannel as Inputs.Input)))
                {
                    myChannelWrappers.RemoveAt(c);
                }
            }

            //add new inputs
            for (int e = 0; e < Online.ApplicationWide.AppResources.MyMainViewModel.MyInputs.Count; e++)
            {
                bool foundInList = false;
                for (int w = 1; w < myChannelWrappers.Count; w++)
                {
                    if (myChannelWrappers[w].MyChannel == Online.ApplicationWide.AppResources.MyMainViewModel.MyInputs[e])
                    {
                        foundInList = true;
                        break;
                    }
                }
                if (!foundInList)
                {
                    TwoStateAndChannel newWrapper = new TwoStateAndChannel() { MyChannel = Online.ApplicationWide.AppResources.MyMainViewModel.MyInputs[e], IsSelected = false };
                    myChannelWrappers.Add(newWrapper);
                }
            }
            RefreshSources();
        }

        /// <summary>
        /// Rebuilds the visible list from the dummy plus every wrapper whose channel has
        /// IsSelectedSpatialBuffered set. The selection is captured before Clear, so matching uses
        /// the value from before the rebuild.
        /// </summary>
        public void RefreshSources()
        {
            Channel selected = MySelectedChannel;
            bool isSelectedMissing = true;
            MyTriggerSources.Clear();
            MyTriggerSources.AddItem(myChannelWrappers[0]);
            for (int e = 1; e < myChannelWrappers.Count; e++)
            {
                if (myChannelWrappers[e].MyChannel.IsSelectedSpatialBuffered)
                {
                    MyTriggerSources.AddItem(myChannelWrappers[e]);
                    if (myChannelWrappers[e].MyChannel == selected)
                        isSelectedMissing = false;
                }
            }
            // Falls back to "None" only when a real channel was selected and is no longer visible.
            // If "None" was selected, the condition fails and the loop below reselects item 0.
            if(isSelectedMissing & (myChannelWrappers[0].MyChannel != selected))
                MyTriggerSources.MySelectedItem = MyTriggerSources.MyItems[0];
            else
            {
                for (int e = 0; e < MyTriggerSources.MyItems.Count; e++)
                {
                    if((MyTriggerSources.MyItems[e] as  TwoStateAndChannel) .MyChannel == selected)
                    {
                        MyTriggerSources.MySelectedItem = MyTriggerSources.MyItems[e];
                        break;
                    }
                }
            }
        }

        private void MyTriggerSources_SelectionUpdated(object sender, EventArgs e)
        {
            // A cleared selection is ignored, so MySelectedChannel keeps its last channel.
            if (MyTriggerSources.MySelectedItem != null)
                MySelectedChannel = (MyTriggerSources.MySelectedItem as TwoStateAndChannel).MyChannel;
        }

        [NonSerialized()]
        public ScopeCursor MyCursor;

        public void InititlizeCursors()
        {
            MyCursor = Online.ApplicationWide.AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Cursors[0];
        }
        
        [NonSerialized()]
        System.Windows.Threading.DispatcherTimer CursorDisplayTimer;
        
        /// <summary>
        /// Each tick hides the cursor and stops the timer, so the cursor is shown for about two
        /// seconds after each level change.
        /// </summary>
        private void InitializeCusrorDispatcherTimer()
        {
            CursorDisplayTimer = new System.Windows.Threading.DispatcherTimer();
            CursorDisplayTimer.Interval = new TimeSpan(0, 0, 2);
            CursorDisplayTimer.Tick += new EventHandler(CursorDisplayTimer_Tick);
        }

        private void DisplayTriggerPosition()
        {
            // The cursor is shown only when a real source is active.
            if(IsSetable)
            {
                MyCursor.Visible = true;
                CursorDisplayTimer.Start();
            }
        }

        private void HideTriggerPosition()
        {
            MyCursor.Visible = false;
            CursorDisplayTimer.Stop();
        }

        private void CursorDisplayTimer_Tick(object sender, EventArgs e)
        {
            HideTriggerPosition();
        }

        [NonSerialized()]
        private SharedOnlineAndViewer.Helpers.TriggerEdgeType _MySelectedTriggerEdgeType;
        
        /// <summary>
        /// Has no change notification. It is set by the edge selection handler and read by
        /// GetTriggerPoint.
        /// </summary>
        public SharedOnlineAndViewer.Helpers.TriggerEdgeType MySelectedTriggerEdgeType
        {
            get { return _MySelectedTriggerEdgeType; }
            set
            {
                _MySelectedTriggerEdgeType = value;
            }
        }


        private TwoStateSingleSelectableCollection _MyTriggerEdgeTypes;
        public TwoStateSingleSelectableCollection MyTriggerEdgeTypes
        {
            get { return _MyTriggerEdgeTypes; }
            set
            {
                if (_MyTriggerEdgeTypes != value)
                {
                    _MyTriggerEdgeTypes = value;
                    OnPropertyChanged("MyTriggerEdgeTypes");
                }
            }
        }


        /// <summary>
        /// Both edges are added unselected, so MySelectedTriggerEdgeType keeps its default value
        /// until an item is selected or DeSerialize restores a selection.
        /// </summary>
        public void InititalizeEdges()
        {
            MyTriggerEdgeTypes = new TwoStateSingleSelectableCollection(Online.ApplicationWide.AppResources.MyDispatcher,
               BasicFlagsAndLocks.LockChanges, BasicFlagsAndLocks.LockSpatialDisplay);

            MyTriggerEdgeTypes.SelectionUpdated += MyTriggerEdgeTypes_SelectionUpdated;

            MyTriggerEdgeTypes.AddItem(new SharedOnlineAndViewer.Helpers.TriggerEdge() { IsSelected = false, MyEdgeType = SharedOnlineAndViewer.Helpers.TriggerEdgeType.Positive});
            MyTriggerEdgeTypes.AddItem(new SharedOnlineAndViewer.Helpers.TriggerEdge() { IsSelected =false  , MyEdgeType = SharedOnlineAndViewer.Helpers.TriggerEdgeType.Negative });
       }

        private void MyTriggerEdgeTypes_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyTriggerEdgeTypes.MySelectedItem != null)
                MySelectedTriggerEdgeType = (MyTriggerEdgeTypes.MySelectedItem as SharedOnlineAndViewer.Helpers.TriggerEdge).MyEdgeType;
        }

        [NonSerialized()]
        private DoublePrePostFormat _MyTriggerLevel;
        public DoublePrePostFormat MyTriggerLevel
        {
            get { return _MyTriggerLevel; }
            set
            {
                if (_MyTriggerLevel != value)
                {
                    _MyTriggerLevel = value;
                    OnPropertyChanged("MyTriggerLevel");
                }
            }
        }

        /// <summary>
        /// Runs on every level update from the commands, the source switch or the UI, and moves the
        /// cursor to the new level before showing it.
        /// </summary>
        private void MyTriggerPoint_NumericValueUpdated(object sender, EventArgs e)
        {
            MyCursor.Position.Y = MyTriggerLevel.MyValue;
            DisplayTriggerPosition();
        }

        /// <summary>
        /// Always 10 raised to MultiplierIndex. Its starting 1 matches index 0, and DeSerialize
        /// sets the index through its setter, which recomputes this value.
        /// </summary>
        [NonSerialized()]
        private double _Multiplier = 1;

        private double _MultiplierIndex = 0;

        [NonSerialized()]
        private double _MaxTriggerValue = double.MaxValue;

        [NonSerialized()]
        private double _MinTriggerValue = double.MinValue;
        
        public void InititalizeLevel()
        {
            // The level starts at 0 with a "Level: " prefix, and the handler keeps the cursor in
            // step with later values.
            MyTriggerLevel = new DoublePrePostFormat() { MyPreFix = "Level: ", MyPostFix = string.Empty, MyValue = 0 };
            MyTriggerLevel.ValueUpdated += MyTriggerPoint_NumericValueUpdated;
        }

        [NonSerialized()]
        private DelegateCommandManual<object> _IncreaseCommand;

        [NonSerialized()]
        private DelegateCommandManual<object> _DecreaseCommand;

        [NonSerialized()]
        private DelegateCommandManual<object> _ZeroPositionCommand;

        private void InitializeCommands()
        {
            IncreaseCommand = new DelegateCommandManual<object>(IncreaseCommand_Execute, IncreaseCommand_CanExecute);
            DecreaseCommand = new DelegateCommandManual<object>(DecreaseCommand_Execute, DecreaseCommand_CanExecute);
            ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);
            // Raised once so that bound controls read the starting IsSetable state.
            IncreaseCommand.OnCanExecuteChanged();
            DecreaseCommand.OnCanExecuteChanged();
        }

        public DelegateCommandManual<object> IncreaseCommand
        {
            get { return _IncreaseCommand; }
            set { _IncreaseCommand = value; }
        }

        public DelegateCommandManual<object> DecreaseCommand
        {
            get { return _DecreaseCommand; }
            set { _DecreaseCommand = value; }
        }

        public DelegateCommandManual<object> ZeroPositionCommand
        {
            get { return _ZeroPositionCommand; }
            set { _ZeroPositionCommand = value; }
        }

        private bool IncreaseCommand_CanExecute(object obj)
        {
            return IsSetable;
        }

        private bool DecreaseCommand_CanExecute(object obj)
        {
            return IsSetable;
        }

        private bool ZeroPositionCommand_CanExecute(object obj)
        {
            return true;
        }

        private void IncreaseCommand_Execute(object obj)
        {
             // Steps by one tenth of a vertical division of the active channel's scope; with a
             // division of 0.5, each click adds 0.05. The CanExecute check on IsSetable keeps this
             // off while "None" is active.
             MyTriggerLevel.MyValue += MyBufferedSelectedChannel.MySpatialScope.MyDivision.MyValue / 10;
        }

        private void DecreaseCommand_Execute(object obj)
        {
            MyTriggerLevel.MyValue -= MyBufferedSelectedChannel.MySpatialScope.MyDivision.MyValue / 10;
        }

        private void ZeroPositionCommand_Execute(object obj)
        {
            // Available with any source, including "None".
            MyTriggerLevel.MyValue = 0;
        }

        private void GetTriggerPointIfNotTriggered()
        {
        }

        /// <summary>
        /// Returns minScanTimeB when no source has been applied or "None" is active. Otherwise it
        /// returns the input's trigger location for the current level and edge within the given
        /// scan times. If that call throws, the exception is logged and minScanTimeB is returned.
        /// </summary>
        public decimal GetTriggerPoint(decimal maxScanTimeA, decimal minScanTimeB)
        {
            decimal retVal = minScanTimeB;
            try
            {
                if (myBufferedSelectedChannel == null)
                    return retVal;
                if (mySelectedChannelIndex == -1)
                    return retVal;
                retVal = (myBufferedSelectedChannel as Inputs.Input).GetTriggerLocation(_MyTriggerLevel.MyValue, MySelectedTriggerEdgeType, maxScanTimeA, minScanTimeB);
            }
            catch (Exception e) { ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e); }
            return retVal;
        }

        /// <summary>
        /// Sets IsSelected on the matching visible item and leaves the collection to report the new
        /// selection. An input that is not in the visible list is ignored.
        /// </summary>
        public void SelectInput(Inputs.Input input)
        {
            for (int e = 0; e < MyTriggerSources.MyItems.Count; e++)
            {
                Channel ch= (MyTriggerSources.MyItems[e] as TwoStateAndChannel).MyChannel;
                if(ch ==input)
                {
                    MyTriggerSources.MyItems[e].IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Copies persisted state from a deserialized instance into this live one: the edge
        /// selection and the multiplier index. Source and level are not restored. A null source or
        /// missing edge list still passes null to the edge collection.
        /// </summary>
        public void DeSerialize(TriggerManager source)
        {
            try
            {
                
                if (source != null)
                {

                    if (source.MyTriggerEdgeTypes != null)
                        MyTriggerEdgeTypes.DeSerialize(source.MyTriggerEdgeTypes);
                    else
                        MyTriggerEdgeTypes.DeSerialize(null);
                    MultiplierIndex = source.MultiplierIndex;
                }
                else MyTriggerEdgeTypes.DeSerialize(null);
            }
            catch (Exception e) { ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e); }
        }

        public double Multiplier
        {
            get { return _Multiplier; }
            set
            {
                _Multiplier = value;
            }
        }

        /// <summary>
        /// Exponent of ten: index 2 gives a multiplier of 100, and -1 gives 0.1. Only a changed
        /// value recomputes Multiplier.
        /// </summary>
        public double MultiplierIndex
        {
            get { return _MultiplierIndex; }
            set
            {
                if (_MultiplierIndex != value)
                {
                    _MultiplierIndex = value;
                    GetNewMultiplier(_MultiplierIndex);
                    OnPropertyChanged("MultiplierIndex");

                }
            }
        }

        private void GetNewMultiplier(double value)
        {
            Multiplier = Math.Pow(10, value);
        }

        public double MaxTriggerValue
        {
            get { return _MaxTriggerValue; }
            set
            {
                _MaxTriggerValue = value;
            }
        }


        public double MinTriggerValue
        {
            get { return _MinTriggerValue; }
            set
            {
                _MinTriggerValue = value;
            }
        }

        
    }

        /// <summary>
        /// Pairs a channel with a selectable state so that channels can be listed in a
        /// TwoStateSingleSelectableCollection; setting MyChannel raises a change notification.
        /// </summary>
        public class TwoStateAndChannel:TwoStateSelectUnselectEvent
        {
            Channel _MyChannel;

            public Channel MyChannel
            {
                get { return _MyChannel; }
                set { _MyChannel = value;
                OnPropertyChanged("MyChannel");
                }
            }

        }
}
