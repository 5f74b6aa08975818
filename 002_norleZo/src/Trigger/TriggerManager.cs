/*
 * Holds the scope's trigger settings: the source channel (with a "None" entry first), the edge
 * type, the level, a level cursor and commands that step the level. Picking a source in
 * MyTriggerSources sets MySelectedChannel. That queues a background task which copies the channel
 * into the buffered fields under LockChanges and then LockSpatialDisplay, the same two locks given
 * to both selectable collections. GetTriggerPoint reads only those buffered fields to work out the
 * display window. Changing the level moves the cursor and shows it until a two-second timer hides
 * it again.
 */
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using norleZo.Channels;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using SharedOnlineAndViewer.Helpers;
using Ixvotix.PlotLab;
using norleZo.Inputs;
using System.Collections.Generic;
using norleZo.ApplicationWide;
using System.Reflection;

namespace norleZo.Trigger
{
  [Serializable]
  public class TriggerManager : BindableBase
  {
    [NonSerialized]
    protected AppResources myAppResources;

    /// <summary>
    /// The steps run in this order and any exception is only logged, so a failure leaves the later
    /// steps unrun and the manager only partly set up.
    /// </summary>
    public TriggerManager(AppResources myAppResources)
    {
      try
      {
        this.myAppResources = myAppResources;
        this.InititlizeCursors();
        this.InititalizeSources();
        this.InititalizeEdges();
        this.InititalizeLevel();
        this.InitializeCommands();
        this.InitializeCusrorDispatcherTimer();
      }
      catch (Exception ex)
      {
        GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    #region Channels
    /// <summary>
    /// Snapshot of the source, taken under both locks in ChangeSourceSynched; GetTriggerPoint and
    /// the level commands read this, not MySelectedChannel. It can be set and raise its change
    /// notice from a worker thread.
    /// </summary>
    public Channel MyBufferedSelectedChannel
    {
      get
      {
        return myBufferedSelectedChannel;
      }
      set
      {
        myBufferedSelectedChannel = value;
        OnPropertyChanged("MyBufferedSelectedChannel");
      }
    }

    public Channel MySelectedChannel
    {
      get
      {
        return this._MySelectedChannel;
      }
      set
      {
        // Only a real change queues a source update, so setting the same channel again starts no
        // background task.
        if (!(this._MySelectedChannel == value))
        {
          this._MySelectedChannel = value;
          UpdateSourceAsync();
          OnPropertyChanged("MySelectedChannel");
        }
      }
    }

    public TwoStateSingleSelectableCollection MyTriggerSources
    {
      get
      {
        return this._MyTriggerSources;
      }
      set
      {
        if (!(this._MyTriggerSources == value))
        {
          this._MyTriggerSources = value;
          OnPropertyChanged("MyTriggerSources");
        }
      }
    }

    /// <summary>
    /// Taken from the static main view model when the object is created, so that model must already
    /// exist by then.
    /// </summary>
    [NonSerialized]
    MainViewModelMulti mainViewModel = AppResources.MyMainViewModel;

    [NonSerialized]
    List<TwoStateAndChannel> myChannelWrappers = new List<TwoStateAndChannel>();
    [NonSerialized]
    private Channel myDummyChannel;
    [NonSerialized]
    private int mySelectedChannelIndex;
    [NonSerialized]
    private Channel myBufferedSelectedChannel;

    [NonSerialized]
    private Channel _MySelectedChannel;
    [NonSerialized]
    private TwoStateSingleSelectableCollection _MyTriggerSources;

    public bool IsSetable
    {
      get
      {
        return this._IsSetable;
      }
      set
      {
        if (!(this._IsSetable == value))
        {
          this._IsSetable = value;
          // The null guard covers calls that arrive before InitializeCommands has created the
          // commands; both commands depend on this flag to say whether they can run.
          if (IncreaseCommand != null)
          {
            this.IncreaseCommand.OnCanExecuteChanged();
            this.DecreaseCommand.OnCanExecuteChanged();
          }
          OnPropertyChanged("IsSetable");
        }
      }
    }

    [NonSerialized]
    bool _IsSetable = false;

    [NonSerialized]
    private DispatcherTimer CursorDisplayTimer;

    [field: NonSerialized]
    public event EventHandler<EventArgs> TriggerSourceChanged;

    protected void OnTriggerSourceChanged()
    {
      if (TriggerSourceChanged != null)
      {
        TriggerSourceChanged(this, EventArgs.Empty);
      }
    }

    public void InititalizeSources()
    {
      // The dummy "None" channel is always wrapper 0; the other methods skip index 0 when they
      // sync inputs and re-add it first when they rebuild.
      myDummyChannel = new Channel()
      {
        MyName = "None",
        IsSelectedSpatialBuffered = true
      };

      myChannelWrappers.Add(new TwoStateAndChannel() { MyChannel = myDummyChannel, IsSelected = true });
      myDummyChannel.MyColor = System.Windows.Media.Brushes.Black.Color;

      MyTriggerSources = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher, new object[] { BasicFlagsAndLocks.LockChanges, BasicFlagsAndLocks.LockSpatialDisplay });
      MyTriggerSources.SelectionUpdated += MyTriggerSources_SelectionUpdated;
      MyTriggerSources.AddItem(myChannelWrappers[0]);

    }

    private void UpdateSourceAsync()
    {
      // The counter rises before the work and falls in finally, so it counts pending source
      // changes even when one fails; a TaskCanceledException is dropped silently and any other
      // exception is logged.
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
        catch (Exception ex)
        {
          GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
        }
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
      lock (BasicFlagsAndLocks.LockChanges)
      {
        lock (BasicFlagsAndLocks.LockSpatialDisplay)
        {
          MyBufferedSelectedChannel = this.MySelectedChannel;

          // The "None" source turns trigger stepping off. A real channel sets the index, points
          // the cursor at its Y axis and loads that input's initial trigger level; for example
          // MyChannelIndex 3 gives index 2 and YAxisIndex 3. The cast assumes every non-dummy
          // source is an Input.
          if (myBufferedSelectedChannel == myDummyChannel)
          {
            this.IsSetable = false;
            this.mySelectedChannelIndex = -1;
          }
          else
          {
            this.IsSetable = true;
            mySelectedChannelIndex = myBufferedSelectedChannel.MyChannelIndex - 1;
            MyCursor.YAxisIndex = mySelectedChannelIndex + 1;
            MyTriggerLevel.MyValue = (myBufferedSelectedChannel as Input).GetInitialTriggerLevel();
          }
        }
      }
    }

    public void UpdateForNewInputs()
    {
      //Delete older
      for(int i=myChannelWrappers.Count - 1; i >0; i--)
      {
        if (!AppResources.MyMainViewModel.MyInputManager.MyInputs.Contains((Input)myChannelWrappers[i].MyChannel))
        {
          myChannelWrappers.RemoveAt(i);
        }
      }

      //Add new
      for (int j = 0; j < AppResources.MyMainViewModel.MyInputManager.MyInputs.Count; j++)
      {
        bool foundInList = false;
        for (int k = 1; k < myChannelWrappers.Count; k++)
        {
          if (myChannelWrappers[k].MyChannel == AppResources.MyMainViewModel.MyInputManager.MyInputs[j])
          {
            foundInList = true;
            break;
          }
        }

        // New inputs are added unselected; RefreshSources(true) below then chooses the first
        // listed one.
        if (!foundInList)
        {
          TwoStateAndChannel newChannelWrap = new TwoStateAndChannel() { MyChannel = AppResources.MyMainViewModel.MyInputManager.MyInputs[j], IsSelected = false };
          myChannelWrappers.Add(newChannelWrap);
        }
      }

      RefreshSources(true);
    }

    /// <summary>
    /// Rebuilds the visible list: "None" first, then only the channels with
    /// IsSelectedSpatialBuffered set. With setTrigger it selects the first real channel listed, or
    /// "None" if none is listed. Without it, a previous real source that is no longer listed falls
    /// back to "None". In every other case, including when "None" was already the source, only the
    /// previous source's item is marked.
    /// </summary>
    public void RefreshSources(bool setTrigger = false)
    {
      Channel mySource = this.MySelectedChannel;
      bool reSelect = true;
      int firstFreeIndex = 0;
      MyTriggerSources.Clear();
      MyTriggerSources.AddItem(myChannelWrappers[0]);
      for (int i = 1; i < myChannelWrappers.Count; i++)
      {
        if (myChannelWrappers[i].MyChannel.IsSelectedSpatialBuffered)
        {
          MyTriggerSources.AddItem(myChannelWrappers[i]);
          if (myChannelWrappers[i].MyChannel == mySource) reSelect = false;
          // firstFreeIndex is only ever set to a position of 1 or more, so after the first listed
          // real channel the zero test keeps it from changing.
          if (firstFreeIndex == 0 & setTrigger) firstFreeIndex = MyTriggerSources.ItemsCountMinus1;
        }
      }

      if (setTrigger)
      {
        MyTriggerSources.MyItems[firstFreeIndex].IsSelected = true;
      }
      else if (reSelect & !(myChannelWrappers[0].MyChannel == mySource))
      {
        MyTriggerSources.MyItems[0].IsSelected = true;
      }
      else
      {
        for (int i = 0; i < MyTriggerSources.MyItems.Count; i++)
        {
          if ((MyTriggerSources.MyItems[i] as TwoStateAndChannel).MyChannel == mySource)
          {
            MyTriggerSources.MyItems[i].IsSelected = true;
          }
          else
          {
            MyTriggerSources.MyItems[i].IsSelected = false;
          }
        }
      }


    }

    private void MyTriggerSources_SelectionUpdated(object sender, EventArgs e)
    {
      // Setting MySelectedChannel here sends the pick through the async buffered update.
      if (MyTriggerSources.MySelectedItem != null)
        MySelectedChannel = (MyTriggerSources.MySelectedItem as TwoStateAndChannel).MyChannel;
    }
    #endregion
    #region Cursor

    public void InititlizeCursors()
    {
      // Uses the first cursor of the shared spatial scope as the trigger-level marker.
      MyCursor = AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Cursors[0];
    }

    private void InitializeCusrorDispatcherTimer()
    {
      this.CursorDisplayTimer = new DispatcherTimer();
      // The Tick handler stops the timer, so each Start shows the cursor for about two seconds and
      // then hides it.
      this.CursorDisplayTimer.Interval = new TimeSpan(0, 0, 2);
      this.CursorDisplayTimer.Tick += CursorDisplayTimer_Tick;
    }

    [NonSerialized]
    public ScopeCursor MyCursor;

    private void DisplayTriggerPosition()
    {
      // The cursor is shown only for a real source on a scope where the trigger can be moved;
      // otherwise it is hidden at once.
      if (this.IsSetable && mainViewModel.MySharedSpatialScope.IsTriggerMoveable)
      {
        MyCursor.Visible = true;
        CursorDisplayTimer.Start();
      }
      else HideTriggerPosition();

    }

    private void HideTriggerPosition()
    {
      MyCursor.Visible = false;
      this.CursorDisplayTimer.Stop();
    }

    private void CursorDisplayTimer_Tick(object sender, EventArgs e)
    {
      this.HideTriggerPosition();
    }


    #endregion
    #region Edges
    /// <summary>
    /// Raises no change notice and is set only through the edge collection's selection. Both edges
    /// start unselected, so until one is picked it keeps the enum's default value.
    /// </summary>
    public TriggerEdgeType MySelectedTriggerEdgeType
    {
      get
      {
        return this._MySelectedTriggerEdgeType;
      }
      set
      {
        this._MySelectedTriggerEdgeType = value;
      }
    }

    [NonSerialized]
    private TriggerEdgeType _MySelectedTriggerEdgeType;

    public TwoStateSingleSelectableCollection MyTriggerEdgeTypes
    {
      get
      {
        return this._MyTriggerEdgeTypes;
      }
      set
      {
        if (!(this._MyTriggerEdgeTypes == value))
        {
          this._MyTriggerEdgeTypes = value;
          OnPropertyChanged("MyTriggerEdgeTypes");
        }
      }
    }
    /// <summary>
    /// Unlike most fields this one is not marked NonSerialized, so the edge choices are serialized;
    /// DeSerialize restores only these.
    /// </summary>
    private TwoStateSingleSelectableCollection _MyTriggerEdgeTypes;

    public void InititalizeEdges()
    {
      this.MyTriggerEdgeTypes = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher, new object[] { BasicFlagsAndLocks.LockChanges, BasicFlagsAndLocks.LockSpatialDisplay });
      this.MyTriggerEdgeTypes.SelectionUpdated += MyTriggerEdgeTypes_SelectionUpdated;
      this.MyTriggerEdgeTypes.AddItem(new TriggerEdge() { IsSelected = false, MyEdgeType = TriggerEdgeType.Rising });
      this.MyTriggerEdgeTypes.AddItem(new TriggerEdge() { IsSelected = false, MyEdgeType = TriggerEdgeType.Falling });
    }

    private void MyTriggerEdgeTypes_SelectionUpdated(object sender, EventArgs e)
    {
      if (this.MyTriggerEdgeTypes.MySelectedItem != null)
        this.MySelectedTriggerEdgeType = (this.MyTriggerEdgeTypes.MySelectedItem as TriggerEdge).MyEdgeType;
    }
    #endregion
    #region Level
    public DoublePrePostFormat MyTriggerLevel
    {
      get
      {
        return this._MyTriggerLevel;
      }
      set
      {
        if (!(this._MyTriggerLevel == value))
        {
          this._MyTriggerLevel = value;
          OnPropertyChanged("MyTriggerLevel");
        }
      }
    }
    [NonSerialized]
    private DoublePrePostFormat _MyTriggerLevel;

    /// <summary>
    /// Each level change moves the cursor to the new Y value and shows it briefly.
    /// </summary>
    private void MyTriggerPoint_NumericValueUpdated(object sender, EventArgs e)
    {
      MyCursor.Position.Y = this.MyTriggerLevel.MyValue;

      DisplayTriggerPosition();
    }

    public void InititalizeLevel()
    {
      this.MyTriggerLevel = new DoublePrePostFormat() { MyPreFix = "Level: ", MyPostFix = string.Empty, MyValue = 0.0 };
      this.MyTriggerLevel.ValueUpdated += MyTriggerPoint_NumericValueUpdated;
    }

    #endregion

    #region Commands
    private void InitializeCommands()
    {
      this.IncreaseCommand = new DelegateCommandManual<object>(IncreaseCommand_Execute, IncreaseCommand_CanExecute);
      this.DecreaseCommand = new DelegateCommandManual<object>(DecreaseCommand_Execute, DecreaseCommand_CanExecute);
      this.ZeroPositionCommand = new DelegateCommandManual<object>(ZeroPositionCommand_Execute, ZeroPositionCommand_CanExecute);
      // Makes the UI query IsSetable right away; it is false at this point, so Increase and
      // Decrease start disabled.
      this.IncreaseCommand.OnCanExecuteChanged();
      this.DecreaseCommand.OnCanExecuteChanged();
    }

    public DelegateCommandManual<object> IncreaseCommand
    {
      get
      {
        return this._IncreaseCommand;
      }
      set
      {
        this._IncreaseCommand = value;
      }
    }
    public DelegateCommandManual<object> DecreaseCommand
    {
      get
      {
        return this._DecreaseCommand;
      }
      set
      {
        this._DecreaseCommand = value;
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

    [NonSerialized]
    private DelegateCommandManual<object> _IncreaseCommand;
    [NonSerialized]
    private DelegateCommandManual<object> _DecreaseCommand;
    [NonSerialized]
    private DelegateCommandManual<object> _ZeroPositionCommand;

    private bool IncreaseCommand_CanExecute(object obj)
    {
      return this.IsSetable;
    }

    private bool DecreaseCommand_CanExecute(object obj)
    {
      return this.IsSetable;
    }

    private bool ZeroPositionCommand_CanExecute(object obj)
    {
      // Zeroing needs no source, so it is always enabled.
      return true;
    }

    private void IncreaseCommand_Execute(object obj)
    {
      // Steps by a tenth of the selected channel's scope division: a division of 0.5 gives steps
      // of 0.05. Only enabled while IsSetable, which implies a real buffered channel.
      MyTriggerLevel.MyValue += myBufferedSelectedChannel.MySpatialScope.MyDivision.MyValue / 10;
    }

    private void DecreaseCommand_Execute(object obj)
    {
      MyTriggerLevel.MyValue -= myBufferedSelectedChannel.MySpatialScope.MyDivision.MyValue / 10;
    }

    private void ZeroPositionCommand_Execute(object obj)
    {
      MyTriggerLevel.MyValue = 0;
    }
    #endregion

    [NonSerialized]
    double _MaxTriggerValue = double.MaxValue;

    [NonSerialized]
    double _MinTriggerValue = double.MinValue;

    public TriggerResults GetTriggerPoint(TriggerBufferedSettings settings)
    {
      TriggerResults results = new TriggerResults();

      try
      {
        // With no real source, while paused, or with Constant coupling, there is no edge search
        // and the window stays centred: CenterTime ± HalfTimeSpan.
        if (mySelectedChannelIndex < 0 || settings.IsPaused || myBufferedSelectedChannel.MyBufferedCouplingType == GeneralItems.Enums.CouplingType.Constant)
        {
          results.DisplayStartTime = (double)settings.CenterTime - settings.HalfTimeSpan;
          results.DisplayEndTime = (double)settings.CenterTime + settings.HalfTimeSpan;
          results.IsValid = true;
        }
        else
        {
          Input input = myBufferedSelectedChannel as Input;

          TriggerStructure triggerStructure = new TriggerStructure();

          triggerStructure.EdgeType = MySelectedTriggerEdgeType;
          triggerStructure.Level = MyTriggerLevel.MyValue;
          // The input fills in IsPossible, TriggerSample, TriggerPointOffset and Source when it
          // runs its search.
          triggerStructure.Extrapolation = 1;
          ResultError resError = input.GetTriggerPoint(triggerStructure, settings);

          if (resError.IsValid && triggerStructure.IsPossible)
          {
            // Trigger time in seconds is (sample + fractional offset) / sample rate: sample 1000,
            // offset 0.5 at 1000 Hz gives 1.0005. The window is then moved back by
            // TriggerRelativeTime and HalfTimeSpan, so with equal spans the trigger sits
            // TriggerRelativeTime after the window's centre.
            double triggerPointTime = ((double)triggerStructure.TriggerSample) / triggerStructure.Source.SampleRateDouble + triggerStructure.TriggerPointOffset / triggerStructure.Source.SampleRateDouble;
            results.DisplayStartTime = triggerPointTime - settings.TriggerRelativeTime - settings.HalfTimeSpan;
            results.DisplayEndTime = results.DisplayStartTime + settings.TimeSpan;
            results.IsValid = true;
          }
          else
          {
            // A valid search with no possible trigger falls back to the centred window; an invalid
            // one leaves both times at 0. Either way the error text is passed on.
            results.IsValid = resError.IsValid;
            if (results.IsValid)
            {
              results.DisplayStartTime = (double)settings.CenterTime - settings.HalfTimeSpan;
              results.DisplayEndTime = (double)settings.CenterTime + settings.HalfTimeSpan;
            }
            results.Error = resError.Error;
          }
        }
      }
      catch (Exception ex)
      {
        // On an exception the result is returned with IsValid false, unless that was already set
        // before the failure.
        GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
      }

      return results;
    }

    /// <summary>
    /// Deselects each item before the match, then selects the match and returns, so items after it
    /// are not touched here. If nothing matches, every item ends up deselected.
    /// </summary>
    public void SelectInput(Input input)
    {
      for (int i = 0; i < MyTriggerSources.MyItems.Count; i++)
      {
        Channel candidate = (MyTriggerSources.MyItems[i] as TwoStateAndChannel).MyChannel;
        if (candidate == input)
        {
          MyTriggerSources.MyItems[i].IsSelected = true;
          return;
        }
        MyTriggerSources.MyItems[i].IsSelected = false;
      }
    }

    /// <summary>
    /// Copies only the edge selection; a missing source or missing edge list passes null to the
    /// collection's DeSerialize.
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
      }
      else
        this.MyTriggerEdgeTypes.DeSerialize(null);
      }
      catch (Exception ex)
      {
        GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
      }
    }

    public double MaxTriggerValue
    {
      get { return _MaxTriggerValue; }
      set { _MaxTriggerValue = value; }
    }
    public double MinTriggerValue
    {
      get { return _MinTriggerValue; }
      set { _MinTriggerValue = value; }
    }
  }

  /// <summary>
  /// Display window in seconds that GetTriggerPoint returns, with validity and an error text for
  /// the caller.
  /// </summary>
  public class TriggerResults
  {
    public double DisplayStartTime { get; set; }
    public double DisplayEndTime { get; set; }
    public bool IsValid { get; set; }
    public string Error { get; set; }
  }

  /// <summary>
  /// Exchange object for one edge search: GetTriggerPoint sets the edge, level and Extrapolation,
  /// and the input writes back whether a trigger was found, where it was and the sample source.
  /// </summary>
  public class TriggerStructure
  {
    public long StartSample { get; set; }
    public long EndSample { get; set; }
    public TriggerEdgeType EdgeType { get; set; }
    public double Level { get; set; }
    public double LevelHigh { get; set; }
    public double LevelLow { get; set; }
    public int Extrapolation { get; set; }
    public SourceInfo Source { get; set; }
    public bool IsPossible { get; set; }
    public long TriggerSample { get; set; }
    public double TriggerPointOffset { get; set; }
  }
}
