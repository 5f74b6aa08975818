/*
 * Builds and owns the application's main view model. The constructor creates each sub-manager in a
 * fixed order, and several steps read members made by earlier steps: the color theme, the channel
 * manager, the shared resources object, the shared scopes and the analysis manager. The fields not
 * marked NonSerialized make up the saved settings. Serialize writes the whole object with
 * BinaryFormatter to one file, guarded by a named mutex. DeSerialize reads that file back into a
 * separate instance and hands each stored component to the matching live component's restore
 * method, then starts the data handler and hardware thread. A dispatcher timer refreshes
 * measurement values every 0.3 seconds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using GeneralItems.Classes;
using Online.Operations;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GeneralItems.Interfaces;
using System.IO;
using System.Threading;
using SharedOnlineAndViewer.Helpers;
using GeneralItems.EventArguments;
using System.Windows.Documents;
using Online.Helpers;
using System.Windows;
using Online.ApplicationWide;
using Online.SpectrumComputer;
using Online.PowerAnalysisModule;
using Online.ColorTheme;
using Online.DeviceWide;
using Online.OffsetRemoval;
using Measurements.Managers;
using Online.Channels;
using Online.Inputs;
using Online.Interfaces;
using Online.Measurements;



namespace Online
{
    /// <summary>
    /// Marked serializable so BinaryFormatter can write the whole instance; fields without
    /// NonSerialized are the ones that reach the settings file and are later handed back to the
    /// live components in DeSerialize.
    /// </summary>
    [Serializable]
    public class MainViewModelMulti : BindableBase, IMainViewModelItemsGetter
    {
        /// <summary>
        /// Excluded from the settings file; a fresh remover is created by the constructor on every
        /// start.
        /// </summary>
        [NonSerialized]
        OffsetRemover _OffsetTracker;
        [NonSerialized]
        private ObservableCollection<DevPackage> _MyDevicePackages;
        [NonSerialized]
        private DevPackage _MyBaseDevicePackage;

        /// <summary>
        /// Logging and hardware settings are persisted and come back through
        /// DeserializeMyLoggingManager and DeserializeMyHardwareSettings.
        /// </summary>
        LoggingManager     _MyLoggingManager;
        IHardwareSettings  _MyHardwareSettings;


        #region Inputs

        [NonSerialized]
        OperationInputVariantsManager _MyInputVariantsManager;

        [NonSerialized]
        HorizontalAxisBasedInputVariantsManager _MyHorizontalAxisBasedInputVariantsManager;

        [NonSerialized]
        ObservableCollection<Input> _MyInputs;

        [NonSerialized]
        private InputsManager _MyInputManager;

        [NonSerialized]
        ChannelManager _MyChannelManager;




        #endregion

        /// <summary>
        /// Persisted, unlike the input and channel managers above; restored through
        /// DeserializeMyOperationManager.
        /// </summary>
        OperationsManager _MyOperationManager;

        [NonSerialized]
        PauseModeViewModel _MyPauseViewModel;
        
        /// <summary>
        /// Persisted selector list; the constructor fills it with two entries and
        /// DeserializeScopeTypes restores the saved state into it.
        /// </summary>
        TwoStateSelectorCollection _TypeOfScopes;

        [NonSerialized]
        AutoSetManager2 _MyAutoSetManager;

        
        /// <summary>
        /// Not persisted; created and started once by InitializeMeasurementTimer and never stopped
        /// by this class.
        /// </summary>
        [NonSerialized]
        DispatcherTimer measurementRefreshTimer;

        #region New
   

        [NonSerialized]
        ObservableCollection<global::Measurements.Interfaces.IMeasurement> _MyMeasurements;

        [NonSerialized]
        DisplayMeasurementsManager _MyDisplayMeasurementsManager;

        [NonSerialized]
        FakeMeasurementManager _MyFakeMeasurementManager;

        #endregion

        [NonSerialized]
        Visibility _MyVisibility;


        /// <summary>
        /// Plot settings and main plotter controls are persisted and restored into the live
        /// instances built by the constructor.
        /// </summary>
        PlotSettingsViewModel _MyPlotSettings;

        MainPlotterSettingsViewModel _MainPlotterControls;

        #region BusyProgressMessage

        [NonSerialized]
        BlockingProgressBasedDisplayViewModel _MyBusyProgressMessage;

        /// <summary>
        /// The field target puts NonSerialized on the compiler-generated delegate field, so
        /// subscribed handlers are not pulled into the object graph written by Serialize.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SingleMessageBoxEventArgs> DisplayModalMessage;
        /// <summary>
        /// Wraps the given message box view model in event args; nothing happens when no handler is
        /// attached.
        /// </summary>
        public void OnDisplayModalMessage(WPFMessageBoxViewModel s)
        {
            if (DisplayModalMessage != null) DisplayModalMessage(this, new SingleMessageBoxEventArgs { Value = s });
        }

        [field: NonSerialized]
        public event EventHandler<EventArgs> DisplayProgressBarMessage;
        public void OnDisplayProgressBarMessage()
        {
            // Raises the event with null args, so handlers must not read members of e.
            if (DisplayProgressBarMessage != null) DisplayProgressBarMessage(this, null);
        }


        #endregion

        #region TriggerManager

        TriggerManager _MyTriggerManager;
        #endregion

        #region Shared Scopes

        /// <summary>
        /// The three shared scopes are persisted; InitializeZoomingHistory also subscribes the
        /// spatial and spectrum scopes to zoomability changes.
        /// </summary>
        ScopeSettings.SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicScope;
        ScopeSettings.SharedSpatialScope _MySharedSpatialScope;
        ScopeSettings.SharedSpectrumScope _MySharedSpectrumScope;
  
        #endregion

        [NonSerialized]
        StatusBarViewModel _MyStatusBar;

        AnalysisManager _MyAnalysisManager;



        #region Width  

        /// <summary>
        /// Persisted line width settings, restored through DeserializeChannelWidthVM.
        /// </summary>
        WidthOfChannelVM _ChannelWidthVM;

        


        #endregion


        /// <summary>
        /// Passed to most managers' constructors; it is assigned in InitializeResources, so any
        /// initializer that passes it must run after that call.
        /// </summary>
        [NonSerialized]
        AppResources myAppResources;

        #region Spectrum Computer
        [NonSerialized]
        SpectrumComputerManagerVM _MySpectrumComputer;

        #endregion

        [NonSerialized]
        UIResponseVM _MyUIResponseVM;

        #region ColorTheme
        [NonSerialized]
        ColorThemeVM _MyColorThemeVM;

        #endregion

        #region DataHandler

        [NonSerialized]
        Online.Interfaces.IDataHandler _MyDataHandler;

        #endregion


        #region Zooming
        /// <summary>
        /// Persisted zoom history, restored through DeserializeZoomingHistory.
        /// </summary>
        Zooming.Helpers.ZoomOperationsCollection _ZoomingHistory;
        #endregion

        #region Grouping
        [NonSerialized]
        Grouping.GroupingManager<Online.Channels.Channel> _MyGroupingManager;
        #endregion


        #region Auto-Scale 

        /// <summary>
        /// Sampling rate limits are not persisted and start at zero on every run.
        /// </summary>
        [NonSerialized]
        private Decimal _CurrentMaxSamplingRate;

        [NonSerialized]
        private Decimal _BufferedMaxSamplingRate;
        
        [NonSerialized]
        private Decimal _CurrentMinSamplingRate;

        [NonSerialized]
        private Decimal _BufferedMinSamplingRate;
        

        #endregion

        #region Dual Channel Measurements
        /// <summary>
        /// Dual channel and power analysis managers are persisted and restored last in DeSerialize.
        /// </summary>
        SharedOnlineAndViewer.DualChannelMeasurements.DualChannelMeasurementsManagerMain _MyDualChannelMeasurementManager;



        #endregion

        #region PowerAnalysis
        PowerAnalysisManager<Input> _MyPowerAnalysisManager;
        #endregion

        #region Connectables

        /// <summary>
        /// Public lists that start empty on each instance and are left out of the settings file.
        /// </summary>
        [NonSerialized]
        public List<DevPackage> AllConnectableDevices = new List<DevPackage>();

        [NonSerialized]
        public List<Input> AllConnectableInputs = new List<Input>();

        [NonSerialized]
        public List<Operation> AllConnectableOperations = new List<Operation>();

        #endregion

        public MainViewModelMulti(Dispatcher myDispatcher)
        {
            try
            {
                // Published in the static before any initializer runs, so the static holds this
                // instance even if a later step throws.
                AppResources.MyMainViewModel = this;

                // Must come first: InitializeGrouping reads MyChannelManager.ConnectedChannels.
                InitializeChannelManager();
                InitializeGrouping(); 
                // Must precede InitializePlotSettings and InitializeThemeManager, which both read
                // MyColorThemeVM.
                InitializeColorTheme();

                InitializePlotSettings(); 
                InitializeInputs(); 
                InitializeMeasurements(); 
                InitializeDevicePackages(); 
                InitializePause(); 
                InitializeVisibility();
                // Creates myAppResources; every later initializer that passes it depends on this
                // call having run.
                InitializeResources(); 
                InititalizeOffsetRemover(); 
                InitializeThemeManager();
                InitializeChannelLineWidth(); 
                // Runs after InitializeResources because OperationsManager takes myAppResources.
                InitializeOperations();


                InitializeUIResponse();

                // Progress texts go to the splash screen listener between groups of steps.
                SharedOnlineAndViewer.SplashScreen.MessageListener.Instance.ReceiveMessage("Initializing Scopes . . .  . . .  . . .");
                InitializeScopeTypes();


                SharedOnlineAndViewer.SplashScreen.MessageListener.Instance.ReceiveMessage("Initializing Autoset Manager . . .  . . .  . . .");
                InitializeAutoset();


                InitializeBusyMessage(); 
                // Shared scopes are created here, before InitializeZoomingHistory subscribes them
                // to zoomability changes.
                InitializeSharedScopes(); 
                
                InitializeSpectrumComputer();

                SharedOnlineAndViewer.SplashScreen.MessageListener.Instance.ReceiveMessage("Initializing Logger . . .  . . .  . . .");
                InitializeStatusBar();
                // The analysis manager must exist before InitializeZoomingHistory, which
                // subscribes it as well.
                InitializeAnalysisManager(); 

                SharedOnlineAndViewer.SplashScreen.MessageListener.Instance.ReceiveMessage("Initializing Measurement Provider . . .  . . .  . . .");
                InitializeTrigger(); 
                InitializeLoggingManager();


                InitializeMainPlotterControls();


                // Starts the refresh timer; its tick handler reads MyMeasurements and
                // MyDualChannelMeasurementManager, which is created further down in this
                // constructor.
                InitializeMeasurementTimer(); 
                InitializeVariants();
                InitializeHardwareSettings();

                InitializeDataHandler();

                // Placed after the shared scopes and analysis manager have been built, since it
                // calls SubscribeToZoomabilityChange on each.
                InitializeZoomingHistory();

                InitializeDualChannelMeasurementManager();

                // Passes the current MyInputs reference into the power analysis manager.
                InitializePowerAnalysisManager();
            }
            catch (Exception ex)
            {
                // Any exception stops the remaining initializers; the message is logged, the flag
                // is cleared and the user sees a message box, but the object is still returned.
                GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
                isStartedCorrectly = false;
                MessageBox.Show(ex.Message);
            }
        }


        #region Serialize . . . De-serialize

        /// <summary>
        /// The field initializer runs before the constructor body, so the flag reads true unless
        /// the constructor's catch block clears it.
        /// </summary>
        [NonSerialized]
        public bool isStartedCorrectly = true;

        /// <summary>
        /// Saves the persisted fields of this instance; failures are logged and never reach the
        /// caller.
        /// </summary>
        public void Serialize()
        {
            IFormatter formatter = new BinaryFormatter();

            try
            {
                // A named mutex is shared across processes; DeSerialize uses the same name, so a
                // save and a load never touch the file at the same time.
                using (Mutex mut = new Mutex(false, "SolteBex_Online_Appv1_8"))
                {
                    // Waits at most 2 seconds for the mutex; if it is still held elsewhere, the
                    // save is skipped silently.
                    bool isFree = mut.WaitOne(2000);
                    if (!isFree) return;
                    // Same path that DeSerialize reads.
                    string fileName = AppStrings.FileLocations + "//SolteBex_Online_Appv1_8.ini";
                    // FileMode.Create truncates an existing file or creates a new one, and
                    // FileShare.None blocks other opens while writing.
                    using (Stream stream = new FileStream(fileName, System.IO.FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        // Writes this object and every reachable non-NonSerialized field.
                        formatter.Serialize(stream, this);
                    }
                }
            }

            catch (Exception ee)
            {
              // Errors are only written to the error file; the caller cannot tell that the save
              // failed.
              ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ee);
            }
        }

        /// <summary>
        /// Restores saved settings into the components the constructor already built, so it must
        /// run after construction. It then starts data reading and the hardware thread.
        /// </summary>
        public void DeSerialize()
        { 

            IFormatter formatter = new BinaryFormatter();
            try
            {
                // Stays null when the file is absent or cannot be read; every restore step below
                // then receives null.
                MainViewModelMulti source = null;
                using (Mutex mut = new Mutex(false, "SolteBex_Online_Appv1_8"))
                {
                    bool isFree = mut.WaitOne(2000);
                    // A timed-out wait returns from the whole method, so the StartReading and
                    // StartThread calls at the end are also skipped in that case.
                    if (!isFree) return;
                    string fileName = AppStrings.FileLocations + "//SolteBex_Online_Appv1_8.ini";

                    try
                    {
                        // On a first run with no file, source stays null and the components get
                        // null.
                        if (File.Exists(fileName))
                        {
                            using (Stream stream = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                // BinaryFormatter builds a separate instance without running its
                                // constructor, so only the persisted fields are filled; it serves
                                // only as a source of values and never replaces this instance.
                                source = (MainViewModelMulti)formatter.Deserialize(stream);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A corrupt or unreadable file is logged and treated like a missing one,
                        // with source left null.
                        ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                    }
                }

                // Runs after the mutex is released; each live component gets either its stored
                // counterpart or null, in this order.
                DeserializeScopeTypes(source); 
                DeserializePlotSettings(source);      
                DeserializeSharedScopes(source);
                DeserializeMyTriggerManager(source);
                DeserializeMyLoggingManager(source); 
                DeserializeMyAnalysisManager(source);
                DeserializeMyHardwareSettings(source); 
                DeserializeMainPlotterControls(source); 
                DeserializeMyOperationManager(source); 
                DeserializeChannelWidthVM(source);

                DeserializeZoomingHistory(source);

                DeserializeDualChannelMeasurementManager(source);
                DeserializePowerAnalysisManager(source);
            }
            catch (Exception ex)
            {
                // If one restore step throws, the later steps are skipped, but the two start calls
                // below still run.
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // Reading and the hardware thread start only after the settings have been applied.
            MyDataHandler.StartReading(); 
            MyHardwareSettings.StartThread(); 
        }
        #endregion

        #region OffsetTracker

        public OffsetRemover OffsetTracker
        {
            get { return _OffsetTracker; }
            set { _OffsetTracker = value; OnPropertyChanged("OffsetTracker"); }
        }
       
        /// <summary>
        /// Called by the constructor; the setter raises the change notification.
        /// </summary>
        private void InititalizeOffsetRemover()
        {
            OffsetTracker = new OffsetRemover(); 
        }

        #endregion

        #region DevicePackages

        public ObservableCollection<DevPackage> MyDevicePackages
        {
            get { return _MyDevicePackages; }
            set { _MyDevicePackages = value; OnPropertyChanged("MyDevicePackages"); }
        }


        /// <summary>
        /// The setter raises no change notification, so bindings do not see a replaced package.
        /// </summary>
        public DevPackage MyBaseDevicePackage
        {
            get { return _MyBaseDevicePackage; }
            set { _MyBaseDevicePackage = value; }
        }
        private void InitializeDevicePackages()
        {
            // Starts as an empty collection and is not persisted.
            MyDevicePackages = new ObservableCollection<DevPackage>();
        }

        #endregion

        #region LoggingManager

        public LoggingManager MyLoggingManager
        {
            get { return _MyLoggingManager; }
            set { _MyLoggingManager = value; OnPropertyChanged("MyLoggingManager"); }
        }
        private void InitializeLoggingManager()
        {
            // Depends on myAppResources, which InitializeResources sets earlier in the
            // constructor.
            MyLoggingManager = new LoggingManager(this.myAppResources); 
        }
        private void DeserializeMyLoggingManager(MainViewModelMulti source)
        {
            // A null source is passed straight through; the logging manager's DeSerialize decides
            // what null means.
            if (source == null) MyLoggingManager.DeSerialize(null);
            else MyLoggingManager.DeSerialize(source.MyLoggingManager);
        }
        #endregion

        #region Hardware
        public IHardwareSettings MyHardwareSettings
        {
            get { return _MyHardwareSettings; }
            set { _MyHardwareSettings = value; OnPropertyChanged("MyHardwareSettings"); }
        }
        private void InitializeHardwareSettings()
        {
            // Stored through the interface type; DeSerialize later calls StartThread on it.
            MyHardwareSettings = new HardwareSettingsViewModel(this.myAppResources);
        }
        private void DeserializeMyHardwareSettings(MainViewModelMulti source)
        {
            // A null source reaches the hardware settings as null.
            if (source == null) MyHardwareSettings.DeSerialize(null);
            else MyHardwareSettings.DeSerialize(source.MyHardwareSettings);
        }
        #endregion

        #region InputVariantsManager


        /// <summary>
        /// The setter raises no change notification; it is assigned once in InitializeVariants.
        /// </summary>
        public OperationInputVariantsManager MyInputVariantsManager
        {
            get 
            {
                return _MyInputVariantsManager; 
            }
            set
            {
                _MyInputVariantsManager = value;
            }
        }
        public HorizontalAxisBasedInputVariantsManager MyHorizontalAxisBasedInputVariantsManager
        {
            get
            {
                return _MyHorizontalAxisBasedInputVariantsManager;
            }
            set
            {
                _MyHorizontalAxisBasedInputVariantsManager = value;
            }
        }

        private void InitializeVariants()
        {
            MyInputVariantsManager = new OperationInputVariantsManager();
            MyHorizontalAxisBasedInputVariantsManager = new HorizontalAxisBasedInputVariantsManager();
        }
        /// <summary>
        /// Not persisted; PowerAnalysisManager receives this property's value at construction time.
        /// </summary>
        public ObservableCollection<Input> MyInputs
        {
            get { return _MyInputs; }
            set { _MyInputs = value; OnPropertyChanged("MyInputs"); }
        }

        /// <summary>
        /// The setter raises no change notification.
        /// </summary>
        public InputsManager MyInputManager
        {
            get { return _MyInputManager; }
            set { _MyInputManager = value; }
        }

        private void InitializeInputs()
        {
            MyInputManager = new InputsManager();
        }

        #endregion

        #region ChannelManager

        public ChannelManager MyChannelManager
        {
            get
            {
                return _MyChannelManager;
            }
            set
            {
                // Raises a notification only when a different instance is assigned; setting the
                // same reference does nothing.
                if (_MyChannelManager != value)
                {
                    _MyChannelManager = value;
                    OnPropertyChanged("MyChannelManager");
                }
            }
        }
        private void InitializeChannelManager()
        {
            MyChannelManager = new ChannelManager();
        }
        #endregion

        #region Operations

        public OperationsManager MyOperationManager
        {
            get
            {
                return _MyOperationManager;
            }
            set
            {
                // The reference check keeps a same-instance assignment from raising a
                // notification.
                if (_MyOperationManager != value)
                {
                    _MyOperationManager = value;
                    OnPropertyChanged("MyOperationManager");
                }
            }
        }
        private void InitializeOperations()
        {
            MyOperationManager = new OperationsManager(myAppResources);
        }
        private void DeserializeMyOperationManager(MainViewModelMulti source)
        {
            // The live operation manager gets either the stored manager or null.
            if (source == null) MyOperationManager.DeSerialize(null);
            else MyOperationManager.DeSerialize(source.MyOperationManager);
        }
        #endregion

        #region PauseMode
        public PauseModeViewModel MyPauseViewModel
        {
            get { return _MyPauseViewModel; }
            set { _MyPauseViewModel = value; OnPropertyChanged("MyPauseViewModel"); }
        }


        private void InitializePause()
        {
            // Created fresh on each start; pause state is not persisted.
            MyPauseViewModel = new PauseModeViewModel();   
        }
        #endregion

        #region Type Of Scopes

      
        public TwoStateSelectorCollection TypeOfScopes
        {
            get { return _TypeOfScopes; }
            set { _TypeOfScopes = value; OnPropertyChanged("TypeOfScopes"); }
        }
        private void InitializeScopeTypes()
        {
            // The list order is Oscilloscope then Spectrum, with Oscilloscope selected until
            // DeserializeScopeTypes restores the saved choice.
            TypeOfScopes = new TwoStateSelectorCollection();
            TypeOfScopes.AddItem(new TwoStateSelector() { MyName = "Oscilloscope", IsSelectedItem = true });
            TypeOfScopes.AddItem(new TwoStateSelector() { MyName = "Spectrum", });
        }
        private void DeserializeScopeTypes(MainViewModelMulti source)
        {
            // The saved selector list, or null, is applied to the live list.
            if (source == null) TypeOfScopes.DeSerialize(null);
            else TypeOfScopes.DeSerialize(source.TypeOfScopes);
        }
        #endregion

        #region AutoSet
        public AutoSetManager2 MyAutoSetManager
        {
            get { return _MyAutoSetManager; }
            set { _MyAutoSetManager = value; OnPropertyChanged("MyAutoSetManager"); }
        }
        private void InitializeAutoset()
        {
            // Takes myAppResources, so it runs after InitializeResources.
            MyAutoSetManager = new AutoSetManager2(myAppResources);  
        }
        #endregion

        #region Measurements
        /// <summary>
        /// Text for the width calculator, held in memory only and never persisted.
        /// </summary>
        public string MyWidthCalculatorText
        {
            get
            { return _MyWidthCalculatorText; }
            set
            {
                // Only a change in length is accepted: going from "12.5" to "13.0" keeps the old
                // text and raises nothing, while going from "12.5" to "125.0" stores the new text
                // and notifies.
                if (_MyWidthCalculatorText.Length != value.Length)
                {
                    _MyWidthCalculatorText = value;
                    OnPropertyChanged("MyWidthCalculatorText");
                }
            }
        }
    
        /// <summary>
        /// Starting as an empty string gives the setter a Length to compare against on the first
        /// assignment.
        /// </summary>
        [NonSerialized]
        private String _MyWidthCalculatorText = String.Empty;



        public ObservableCollection<global::Measurements.Interfaces.IMeasurement> MyMeasurements
        {
            get { return _MyMeasurements; }
            set { _MyMeasurements = value; OnPropertyChanged("MyMeasurements"); }
        }

        public DisplayMeasurementsManager MyDisplayMeasurementsManager
        {
            get { return _MyDisplayMeasurementsManager; }
            set { _MyDisplayMeasurementsManager = value; }
        }


        public FakeMeasurementManager MyFakeMeasurementManager
        {
            get { return _MyFakeMeasurementManager; }
            set { _MyFakeMeasurementManager = value; OnPropertyChanged("MyFakeMeasurementManager"); }
        }
       
        [NonSerialized]
        private Boolean _ActiveMeasurementCountIsZero = true;

        /// <summary>
        /// Updated by AllMeasurements_CollectionChanged whenever the measurement list changes.
        /// </summary>
        public bool ActiveMeasurementCountIsZero
        {
            get { return _ActiveMeasurementCountIsZero; }
            set { _ActiveMeasurementCountIsZero = value; OnPropertyChanged("ActiveMeasurementCountIsZero"); }
        }


       


        /// <summary>
        /// Runs on the dispatcher thread every 0.3 seconds.
        /// </summary>
        void measurementRefreshTimer_Tick(object sender, EventArgs e)
        {
            // Count is read again on each pass, so the loop follows the current size of the list.
            for (int i = 0; i < MyMeasurements.Count;i++ )
            {
                // Clears each measurement's buffered value before the dual channel manager
                // refreshes.
                MyMeasurements[i].MyValueBuffered = 0;
            }
            // Refreshes the dual channel measurements after the reset.
            MyDualChannelMeasurementManager.RefreshMeasurements();  
        }
    
        private void InitializeMeasurements()
        {
            MyDisplayMeasurementsManager = new DisplayMeasurementsManager();
            // Removing the handler before adding it keeps it attached only once, even if this
            // method runs again on the same collection.
            MyMeasurements.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AllMeasurements_CollectionChanged);
            MyMeasurements.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AllMeasurements_CollectionChanged);
        }
    
        void InitializeMeasurementTimer()
        {
            // Background priority makes ticks wait behind input and render work on the dispatcher.
            measurementRefreshTimer = new DispatcherTimer(DispatcherPriority.Background); 
            // 0.3 seconds gives roughly three refreshes per second.
            measurementRefreshTimer.Interval = TimeSpan.FromSeconds(0.3);
            measurementRefreshTimer.Tick += new EventHandler(measurementRefreshTimer_Tick);
            measurementRefreshTimer.Start(); 
        }
    
        private void AllMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Removing the last measurement makes Count zero, so the flag turns true; adding one
            // to an empty list sets it back to false.
            ActiveMeasurementCountIsZero = MyMeasurements.Count == 0;
            // Asks the display manager to resize its measurement layout after each list change.
            MyDisplayMeasurementsManager.ChangeMeasurementSize();           
        }

        #endregion

        #region Visibility
        public Visibility MyVisibility
        {
            get { return _MyVisibility; }
            // The setter raises no notification; the value is set once to Visible at start.
            set { _MyVisibility = value; }
        }
        private void InitializeVisibility()
        {
            MyVisibility = System.Windows.Visibility.Visible;
        }
        #endregion

        #region Plot Settings        
        public PlotSettingsViewModel MyPlotSettings
        {
            get { return _MyPlotSettings; }
            set { _MyPlotSettings = value; }
        }
        private void InitializePlotSettings()
        {
            // Reads MyColorThemeVM, so InitializeColorTheme must run first; the dispatcher comes
            // from the static AppResources.MyDispatcher.
            MyPlotSettings = new PlotSettingsViewModel(MyColorThemeVM, AppResources.MyDispatcher); 
        }
        private void DeserializePlotSettings(MainViewModelMulti source)
        {
            // The live plot settings get either the stored settings or null.
            if (source == null) MyPlotSettings.DeSerialize(null);
            else MyPlotSettings.DeSerialize(source.MyPlotSettings);
        }
        #endregion


        #region MainPlotterControls

        public MainPlotterSettingsViewModel MainPlotterControls
        {
            get
            {
                return _MainPlotterControls;
            }
            set
            {
                // A notification is raised only when the reference changes.
                if (_MainPlotterControls != value)
                {
                    _MainPlotterControls = value;
                    OnPropertyChanged("MainPlotterControls");
                }
            }
        }


        private void InitializeMainPlotterControls()
        {
            MainPlotterControls = new MainPlotterSettingsViewModel();
            // Registers this instance with the shared view controller; a later replacement through
            // the setter is not passed on to that controller.
            SharedOnlineAndViewer.ViewControllers.MainContentVC.Instance.SetMainPlotterControls(MainPlotterControls);
        }
        private void DeserializeMainPlotterControls(MainViewModelMulti source)
        {
            // The live plotter controls get either the stored controls or null.
            if (source == null) MainPlotterControls.Deserialize(null);
            else MainPlotterControls.Deserialize(source.MainPlotterControls);
        }
        #endregion


        #region BusyMessageScreen
        public BlockingProgressBasedDisplayViewModel MyBusyProgressMessage
        {
            get { return _MyBusyProgressMessage; }
            set { _MyBusyProgressMessage = value; OnPropertyChanged("MyBusyProgressMessage"); }
        }
        private void InitializeBusyMessage()
        {
            // Created fresh on each start and not persisted.
            MyBusyProgressMessage = new BlockingProgressBasedDisplayViewModel();
        }
        #endregion


        #region Trigger
        public TriggerManager MyTriggerManager
        {
            get { return _MyTriggerManager; }
            set { _MyTriggerManager = value; OnPropertyChanged("MyTriggerManager"); }
        }
        private void InitializeTrigger()
        {
            // Takes myAppResources, so it runs after InitializeResources.
            MyTriggerManager = new TriggerManager(myAppResources); 
        }
        private void DeserializeMyTriggerManager(MainViewModelMulti source)
        {
            // The live trigger manager gets either the stored manager or null.
            if (source == null) MyTriggerManager.DeSerialize(null);
            else MyTriggerManager.DeSerialize(source.MyTriggerManager);
        }
        #endregion
        
        #region SharedSpectrumHarmonicScope

        public ScopeSettings.SharedSpectrumHarmonicScope MySharedSpectrumHarmonicScope
        {
            get { return _MySharedSpectrumHarmonicScope; }
            set { _MySharedSpectrumHarmonicScope = value; OnPropertyChanged("MySharedSpectrumHarmonicScope"); }
        }

        public ScopeSettings.SharedSpatialScope MySharedSpatialScope
        {
            get { return _MySharedSpatialScope; }
            set { _MySharedSpatialScope = value; OnPropertyChanged("MySharedSpatialScope"); }
        }

        public ScopeSettings.SharedSpectrumScope MySharedSpectrumScope
        {
            get { return _MySharedSpectrumScope; }
            set { _MySharedSpectrumScope = value; OnPropertyChanged("MySharedSpectrumScope"); }
        }

        private void InitializeSharedScopes()
        {
            // All three scopes take the same myAppResources instance.
            MySharedSpectrumHarmonicScope = new ScopeSettings.SharedSpectrumHarmonicScope(myAppResources);
            
            MySharedSpatialScope = new ScopeSettings.SharedSpatialScope(myAppResources);
            
            
            MySharedSpectrumScope = new ScopeSettings.SharedSpectrumScope(myAppResources);
        }

        private void DeserializeSharedScopes(MainViewModelMulti source)
        {
            // With no saved file, every scope receives null; otherwise each scope gets its own
            // stored counterpart.
            if (source == null)
            {
                MySharedSpectrumHarmonicScope.DeSerialize(null);
                MySharedSpectrumScope.DeSerialize(null); 
                MySharedSpatialScope.DeSerialize(null);
            }
            else 
            {
                MySharedSpectrumHarmonicScope.DeSerialize(source.MySharedSpectrumHarmonicScope);
                MySharedSpectrumScope.DeSerialize(source.MySharedSpectrumScope);
                MySharedSpatialScope.DeSerialize(source.MySharedSpatialScope);
            }
        }

        #endregion

        #region StatusBar

        public StatusBarViewModel MyStatusBar
        {
            get { return _MyStatusBar; }
            set { _MyStatusBar = value; OnPropertyChanged("MyStatusBar"); }
        }
        private void InitializeStatusBar()
        {
            MyStatusBar = new StatusBarViewModel();
        }
        #endregion

        #region AnalysisManager

        public AnalysisManager MyAnalysisManager
        {
            get { return _MyAnalysisManager; }
            set { _MyAnalysisManager = value; OnPropertyChanged("MyAnalysisManager"); }
        }

        private void InitializeAnalysisManager()
        {
            // Takes myAppResources; the instance is also subscribed to zoomability changes in
            // InitializeZoomingHistory.
            MyAnalysisManager = new AnalysisManager(myAppResources);
        }
        private void DeserializeMyAnalysisManager(MainViewModelMulti source)
        {
            // The live analysis manager gets either the stored manager or null.
            if (source == null) MyAnalysisManager.DeSerialize(null); 
            else MyAnalysisManager.DeSerialize(source.MyAnalysisManager); 
        }
        #endregion

        #region Width


        public WidthOfChannelVM ChannelWidthVM
        {
            get { return _ChannelWidthVM; }
            set
            {
                _ChannelWidthVM = value;
                OnPropertyChanged("ChannelWidthVM");
            }
        }
        private void InitializeChannelLineWidth()
        {
            // Created by the constructor, then filled by DeserializeChannelWidthVM.
            ChannelWidthVM = new WidthOfChannelVM();
        }

        private void DeserializeChannelWidthVM(MainViewModelMulti source)
        {
            // The live width settings get either the stored settings or null.
            if (source == null) ChannelWidthVM.DeSerialize(null);
            else ChannelWidthVM.DeSerialize(source.ChannelWidthVM);
        }
        #endregion

        private void InitializeThemeManager()
        {
            // Hands the color theme view model to the theme manager singleton, so MyColorThemeVM
            // must already exist.
            Themes.Managers.ThemeManager.Instance.myAppResources = MyColorThemeVM; 
        }

        private void InitializeResources()
        {
            // Every manager that receives myAppResources shares this single instance.
            myAppResources = new AppResources();
        }


        #region SpectrumComputer

        public SpectrumComputerManagerVM MySpectrumComputer
        {
            get { return _MySpectrumComputer; }
            set
            {
                _MySpectrumComputer = value;
            }
        }

        public void InitializeSpectrumComputer()
        { 
            // The setter raises no notification, so the instance is set once here.
            MySpectrumComputer = new SpectrumComputerManagerVM(); 
        }


        #endregion

        #region UIReposonse

        public UIResponseVM MyUIResponseVM
        {
            get { return _MyUIResponseVM; }
            set
            {
                _MyUIResponseVM = value;
            }
        }
        private void InitializeUIResponse()
        {
            // Created once at start and not persisted.
            MyUIResponseVM = new UIResponseVM();
        }

        #endregion

        #region ColorTheme
        public ColorThemeVM MyColorThemeVM
        {
            get { return _MyColorThemeVM; }
            set
            {
                _MyColorThemeVM = value;
            }
        }

        public void InitializeColorTheme()
        {
            // Must run before InitializePlotSettings and InitializeThemeManager, which read this
            // instance.
            MyColorThemeVM = new ColorThemeVM();
        }
        #endregion

        #region DataHandler


        public Online.Interfaces.IDataHandler MyDataHandler
        {
            get
            {
                return this._MyDataHandler;
            }

            set
            {
                this._MyDataHandler = value;
                OnPropertyChanged("MyDataHandler");
            }
        }
        private void InitializeDataHandler()
        {
            // Only creates the handler; reading starts at the end of DeSerialize.
            MyDataHandler = new DataHandlerAsyncRead(myAppResources);
        }
        #endregion

        #region Zooming

        public Zooming.Helpers.ZoomOperationsCollection ZoomingHistory
        {
            get { return _ZoomingHistory; }
            set
            {
                _ZoomingHistory = value;
                OnPropertyChanged("ZoomingHistory");
            }
        }
        private void InitializeZoomingHistory()
        {
            // The history gets this view model; the three subscriptions below need the shared
            // scopes and analysis manager the constructor built earlier.
            ZoomingHistory = new Zooming.Helpers.ZoomOperationsCollection(this);
            MySharedSpatialScope.SubscribeToZoomabilityChange();
            MySharedSpectrumScope.SubscribeToZoomabilityChange();
            MyAnalysisManager.SubscribeToZoomabilityChange();
        }

        private void DeserializeZoomingHistory(MainViewModelMulti source)
        {
            // The live zoom history gets either the stored history or null.
            if (source == null) ZoomingHistory.Deserialize(null);
            else ZoomingHistory.Deserialize(source.ZoomingHistory);
        }
        #endregion

        #region Grouping
        public Grouping.GroupingManager<Online.Channels.Channel> MyGroupingManager
        {
            get { return _MyGroupingManager; }
            set { _MyGroupingManager = value; OnPropertyChanged("MyGroupingManager"); }
        }

        private void InitializeGrouping()
        {
            // Groups the channel manager's ConnectedChannels collection; assigning a new
            // MyChannelManager later leaves the grouping on the old collection.
            MyGroupingManager = new Grouping.GroupingManager<Online.Channels.Channel>(MyChannelManager.ConnectedChannels); 
        }

        #endregion


        #region Auto Scale

        /// <summary>
        /// These four rate properties are plain storage, with no change notification and zero by
        /// default.
        /// </summary>
        public Decimal CurrentMaxSamplingRate
        {
            get { return _CurrentMaxSamplingRate; }
            set
            {
                _CurrentMaxSamplingRate = value; 
            }
        }

       public  Decimal BufferedMaxSamplingRate
        {
            get { return _BufferedMaxSamplingRate; }
            set
            {
                _BufferedMaxSamplingRate = value; 
            }
        }


        public Decimal CurrentMinSamplingRate
        {
            get { return _CurrentMinSamplingRate; }
            set
            {
                _CurrentMinSamplingRate = value; 
            }
        }

        public Decimal BufferedMinSamplingRate
        {
            get { return _BufferedMinSamplingRate; }
            set
            {
                _BufferedMinSamplingRate = value; 
            }
        }
        #endregion

      
        #region DualChannelMeasurementsManager

        public SharedOnlineAndViewer.DualChannelMeasurements.DualChannelMeasurementsManagerMain MyDualChannelMeasurementManager
        {
            get { return _MyDualChannelMeasurementManager; }
            set { _MyDualChannelMeasurementManager = value; OnPropertyChanged("MyDualChannelMeasurementManager"); }
        }

        public void InitializeDualChannelMeasurementManager()
        {
            // The fake measurement manager is built from this exact dual channel instance, so
            // replacing MyDualChannelMeasurementManager later leaves the fake manager on the old
            // one.
            MyDualChannelMeasurementManager = new SharedOnlineAndViewer.DualChannelMeasurements.DualChannelMeasurementsManagerMain();   
            MyFakeMeasurementManager = new FakeMeasurementManager(MyDualChannelMeasurementManager);  
        }

        private void DeserializeDualChannelMeasurementManager(MainViewModelMulti source)
        {
            // The live dual channel manager gets either the stored manager or null.
            if (source == null) MyDualChannelMeasurementManager.Deserialize(null);
            else MyDualChannelMeasurementManager.Deserialize(source.MyDualChannelMeasurementManager);
        }
        #endregion

        #region Contracts

        /// <summary>
        /// These getters return the shared spatial scope, the shared spectrum scope and the
        /// analysis manager as plain objects for the IMainViewModelItemsGetter contract.
        /// </summary>
        public object MySharedSpatialScopeGetter
        {
            get { return MySharedSpatialScope; }
        }

        public object MySharedSpectralScopeGetter
        {
            get { return MySharedSpectrumScope; }
        }

        public object MyAnalaysisManagerGetter
        {
            get { return MyAnalysisManager; }
        }
        #endregion

        #region PowerAnalysisManager

        public PowerAnalysisManager<Input> MyPowerAnalysisManager
        {
            get { return _MyPowerAnalysisManager; }
            // The setter raises no change notification.
            set { _MyPowerAnalysisManager = value; }
        }

        private void InitializePowerAnalysisManager()
        {
            // Receives this view model and the MyInputs reference held at construction; a later
            // replacement of MyInputs is not passed on to it.
            MyPowerAnalysisManager = new PowerAnalysisManager<Input>(this, MyInputs); 
        }

        private void DeserializePowerAnalysisManager(MainViewModelMulti source)
        {
            // Runs last in DeSerialize, with either the stored manager or null.
            if (source == null) MyPowerAnalysisManager.Deserialize(null);
            else MyPowerAnalysisManager.Deserialize(source.MyPowerAnalysisManager);
        }
        #endregion
    }
}
