/*
 * Builds and holds the application's main view model. The constructor creates every sub-manager in
 * a fixed order and publishes this instance through AppResources first, so later initializers can
 * reach it; most managers share one AppResources object created partway through. Fields not marked
 * NonSerialized form the saved settings. Serialize writes the whole object with BinaryFormatter
 * under a named mutex, and DeSerialize reads it into a temporary instance and hands each saved
 * component to the live one. A background dispatcher timer clears buffered measurement values and
 * refreshes dual-channel measurements every 0.3 seconds, and the window title follows FilePath.
 */
using System;
using GeneralItems.Classes;
using GeneralItems.Interfaces;
using System.Collections.ObjectModel;
using norleZo.Channels;
using norleZo.Inputs;
using norleZo.Measurements;
using System.Windows;
using System.Collections.Specialized;
using norleZo.Player;
using Measurements.Managers;
using Measurements.Interfaces;
using GeneralItems.EventArguments;
using norleZo.Helpers;
using Zooming.Helpers;
using norleZo.Autoset;
using SharedOnlineAndViewer.Helpers;
using SharedOnlineAndViewer.ViewControllers;
using norleZo.Trigger;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using norleZo.ApplicationWide;
using System.Windows.Threading;
using norleZo.Operations;
using norleZo.ScopeSettings;
using norleZo.SpectrumComputer;
using Grouping;
using Themes.Managers;
using SharedOnlineAndViewer.SplashScreen;
using SharedOnlineAndViewer.DualChannelMeasurements;
using norleZo.ColorTheme;
using norleZo.Interfaces;
using norleZo.Connection;
using norleZo.FolderExplorer;
using norleZo.PathRepresenters;
using norleZo.PowerAnalysisModule;

namespace norleZo
{
    /// <summary>
    /// Serializable so BinaryFormatter can write this object. Only fields without NonSerialized end
    /// up in the saved file: the player, operations, scope types, plot settings, main plotter
    /// controls, trigger, three shared scopes, analysis, channel width, zoom history, dual-channel
    /// measurements and the file path.
    /// </summary>
    [Serializable()]
    public class MainViewModelMulti : BindableBase, IMainViewModelItemsGetter
    {
        #region Public Fields
        /// <summary>
        /// Stays true unless the constructor catches an exception, so callers can read it to learn
        /// whether every initializer ran.
        /// </summary>
        [NonSerialized]
        public bool isStartedCorrectly = true;
        #endregion Public Fields

        #region Private Fields
        /// <summary>
        /// Saved with the object; DeSerialize passes the saved player to the live one rather than
        /// replacing this field.
        /// </summary>
        PlayerVM _MyPlayer;
        [NonSerialized]
        OperationInputVariantsManager _MyInputVariantsManager;
        [NonSerialized]
        HorizontalAxisBasedInputVariantsManager _MyHorizontalAxisBasedInputVariantsManager;
        [NonSerialized]
        ObservableCollection<Input> _MyInputs;
        [NonSerialized]
        InputsManager _MyInputManager;
        [NonSerialized]
        ChannelManager _MyChannelManager;
        /// <summary>
        /// Saved with the object, unlike most managers around it, and restored through
        /// DeserializeMyOperationManager.
        /// </summary>
        OperationsManager _MyOperationManager;
        [NonSerialized]
        PauseModeViewModel _MyPauseViewModel;
        /// <summary>
        /// Saved selector list holding the Oscilloscope and Spectrum entries built in
        /// InitializeScopeTypes.
        /// </summary>
        TwoStateSelectorCollection _TypeOfScopes;
        [NonSerialized]
        AutoSetManager2 _MyAutoSetManager;
        /// <summary>
        /// Starts as an empty string rather than null because the property setter reads its Length
        /// before assigning.
        /// </summary>
        [NonSerialized]
        string _MyWidthCalculatorText = string.Empty;
        /// <summary>
        /// Created and started by InitializeMeasurementTimer; being NonSerialized, it is not part
        /// of the saved file.
        /// </summary>
        [NonSerialized]
        DispatcherTimer measurementRefreshTimer;
        [NonSerialized]
        ObservableCollection<IMeasurement> _MyMeasurements;
        [NonSerialized]
        DisplayMeasurementsManager _MyDisplayMeasurementsManager;
        [NonSerialized]
        FakeMeasurementManager _MyFakeMeasurementManager;
        [NonSerialized]
        Visibility _MyVisibility;
        /// <summary>
        /// Saved with the object and restored through DeserializePlotSettings.
        /// </summary>
        PlotSettingsViewModel _MyPlotSettings;
        MainPlotterSettingsViewModel _MainPlotterControls;
        [NonSerialized]
        bool _ActiveMeasurementCountIsZero = true;

        [NonSerialized]
        BlockingProgressBasedDisplayViewModel _MyBusyProgressMessage;
        /// <summary>
        /// The trigger manager, the three shared scopes below, the analysis manager and the channel
        /// width view model are all saved and restored by their Deserialize helpers.
        /// </summary>
        TriggerManager _MyTriggerManager;
        SharedSpectrumHarmonicScope _MySharedSpectrumHarmonicScope;
        SharedSpatialScope _MySharedSpatialScope;
        SharedSpectrumScope _MySharedSpectrumScope;
        [NonSerialized]
        StatusBarViewModel _MyStatusBar;
        AnalysisManager _MyAnalysisManager;
        WidthOfChannelVM _ChannelWidthVM;

        /// <summary>
        /// Shared AppResources object passed to the operations, autoset, trigger, shared scope,
        /// analysis, connection and data handler constructors. It stays null until
        /// InitializeResources runs, so those initializers must come after it.
        /// </summary>
        [NonSerialized]
        AppResources myAppResources;
        [NonSerialized]
        SpectrumComputerManagerVM _MySpectrumComputer;
        [NonSerialized]
        UIResponseVM _MyUIResponseVM;

        [NonSerialized]
        ColorThemeVM _MyColorThemeVM;
        /// <summary>
        /// Reader that DeSerialize starts at its very end.
        /// </summary>
        [NonSerialized]
        IDataHandler myDataHandler;
        [NonSerialized]
        ConnectionManager _MyConnectionManager;
        [NonSerialized]
        PathSelector _MyPathSelector;
        [NonSerialized]
        OxyPlotterBasedVM _MyDragScope;
        /// <summary>
        /// Saved zoom history, restored by DeserializeZoomingHistory into the live collection.
        /// </summary>
        ZoomOperationsCollection _ZoomingHistory;
        /// <summary>
        /// Title shown whenever FilePath is empty; also the starting value of _TitleOfApplication.
        /// </summary>
        const string defaultTitle = "intelliSENS Viewer";

        /// <summary>
        /// The field: target keeps the compiler-generated delegate field out of the binary stream,
        /// so subscribers are not serialized along with this object.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SingleMessageBoxEventArgs> DisplayModalMessage;
        /// <summary>
        /// Wraps the message box view model in SingleMessageBoxEventArgs and raises
        /// DisplayModalMessage with this as sender; nothing happens when no handler is attached.
        /// </summary>
        public void OnDisplayModalMessage(WPFMessageBoxViewModel s)
        {
            if (DisplayModalMessage != null)
                DisplayModalMessage(this, new SingleMessageBoxEventArgs() { Value = s });
        }

        [field: NonSerialized]
        public event EventHandler<EventArgs> DisplayProgressBarMessage;
        /// <summary>
        /// Raises DisplayProgressBarMessage with null event args, so handlers must not read
        /// anything from the args.
        /// </summary>
        public void OnDisplayProgressBarMessage()
        {
            if (DisplayProgressBarMessage != null)
                DisplayProgressBarMessage(this, null);
        }

        [NonSerialized]
        GroupingManager<Channel> _MyGroupingManager;

        /// <summary>
        /// Saved with the object, restored by DeserializeDualChannelMeasurementManager and
        /// refreshed on every measurement timer tick.
        /// </summary>
        DualChannelMeasurementsManagerMain _MyDualChannelMeasurementManager;

        [NonSerialized]
        PowerAnalysisManager<Input> _MyPowerAnalysisManager;

        /// <summary>
        /// Saved with the object; assigning it through FilePath also updates the window title.
        /// </summary>
        string _FilePath = string.Empty;

        [NonSerialized]
        string _TitleOfApplication = defaultTitle;
        #endregion Private Fields

        #region Public Constructors
        /// <summary>
        /// The initializers run in dependency order. Moving one above the step that creates what it
        /// reads hands it a null field.
        /// </summary>
        public MainViewModelMulti(Dispatcher myDispatcher)
        {
            try
            {
                // Must come first: InitializeGrouping reaches the channel manager through this
                // static reference rather than through this.
                norleZo.ApplicationWide.AppResources.MyMainViewModel = this;

                InitializeChannelManager();
                // Needs MyChannelManager from the previous step, because the grouping manager is
                // built over its ConnectedChannels.
                InitializeGrouping();
                InitializeColorTheme();
                // Runs after InitializeColorTheme because PlotSettingsViewModel takes
                // MyColorThemeVM in its constructor.
                InitializePlotSettings();

                InitializeInputs();
                InitializeMeasurements();

                InitializePause();
                InitializeVisibility();

                // Creates the shared AppResources. The operations, autoset, shared scope, trigger,
                // analysis, connection and data handler initializers that follow all pass
                // myAppResources on.
                InitializeResources();
                // Hands MyColorThemeVM to the ThemeManager singleton, so the color theme must
                // already exist at this point.
                InitializeThemeManager();
                InitializeChannelLineWidth();
                InitializeOperations();
                InitializeUIResponse();

                // Progress text goes to the MessageListener singleton while the remaining steps
                // run.
                MessageListener.Instance.ReceiveMessage("Initializing Scopes . . .  . . .  . . .");
                InitializeScopeTypes();
                MessageListener.Instance.ReceiveMessage("Initializing Autoset Manager . . .  . . .  . . .");
                InitializeAutoset();

                InitializeBusyMessage();
                InitializeSharedScopes();
                InitializeSpectrumComputer();
                MessageListener.Instance.ReceiveMessage("Initializing Player . . .  . . .  . . .");
                InitializeStatusBar();
                InitializeAnalysisManager();
                MessageListener.Instance.ReceiveMessage("Initializing Measurement Provider . . .  . . .  . . .");
                InitializeTrigger();
                InitializeMainPlotterControls();
                // Starts the refresh timer. Its tick handler uses MyMeasurements and
                // MyDualChannelMeasurementManager, and the dual-channel manager is only created
                // further down by InitializeDualChannelMeasurementManager.
                InitializeMeasurementTimer();
                InitializeVariants();
                InitializePlayer();
                InitializeConnectionManager();
                InitializeDataHandler();
                InitializeFolderExplorer();
                // Must follow InitializeSharedScopes and InitializeAnalysisManager, because it
                // subscribes those objects to zoomability changes.
                InitializeZoomingHistory();
                InitializeDualChannelMeasurementManager();
                InitializePowerAnalysisManager();

            }
            catch(Exception e)
            {
                // On any failure the remaining initializers are skipped and the error is logged.
                // isStartedCorrectly then becomes false and the message is shown, leaving the
                // object partly built.
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                isStartedCorrectly = false;
                MessageBox.Show(e.Message);
            }
        }
        #endregion Public Constructors

        #region Public Methods
        /// <summary>
        /// Saves the persisted state of this object to the settings file under
        /// AppStrings.FileLocations.
        /// </summary>
        public void Serialize()
        {
            IFormatter formatter;



            try
            {
                // Disconnection is tried first, and its failure is only logged, so the save still
                // goes ahead.
                MyConnectionManager.DisconnectRunOnAsync();
            }
            catch(Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
            formatter = new BinaryFormatter();

            try
            {
                // Named mutex shared with DeSerialize and with any other process using the same
                // name, so reads and writes of the settings file do not overlap. If it cannot be
                // taken within 2000 ms, the save is skipped without any message.
                using (var fileMutex = new Mutex(false, "SolteBex_Viewer_Appv1_8"))
                {
                    if (!fileMutex.WaitOne(2000))
                        return;

                    string filePath = AppStrings.FileLocations + "//SolteBex_Viewer_Appv1_8.ini";

                    // FileMode.Create truncates any existing file, and FileShare.None blocks other
                    // opens while the write is in progress.
                    using (Stream stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        // Serializes the whole graph reachable from non-NonSerialized fields.
                        // BinaryFormatter throws if any type in that graph is not serializable,
                        // and the outer catch then only logs it.
                        formatter.Serialize(stream, this);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        /// <summary>
        /// Loads saved settings, applies them to the live components in a fixed order and then
        /// starts the data handler.
        /// </summary>
        public void DeSerialize()
        {

            IFormatter formatter = new BinaryFormatter();
            try
            {
                // Stays null when the file is missing or cannot be read, and each Deserialize
                // helper below then receives null.
                MainViewModelMulti temp = null;

                using (var fileMutex = new Mutex(false, "SolteBex_Viewer_Appv1_8"))
                {
                    // Uses the same mutex name as Serialize. On a 2000 ms timeout the method
                    // returns here, which also skips myDataHandler.StartReading at the end.
                    if (!fileMutex.WaitOne(2000))
                        return;

                    string filePath = AppStrings.FileLocations + "//SolteBex_Viewer_Appv1_8.ini";
                    try
                    {
                        if (File.Exists(filePath))
                        {
                            // Read or cast failures are caught by the inner handler, so a bad file
                            // leads to the null path instead of skipping the apply steps.
                            using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                temp = (MainViewModelMulti)formatter.Deserialize(stream);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }
                }
                // Each helper passes the saved component, or null, to the existing live instance
                // instead of replacing the field. References other code already holds to those
                // instances therefore stay valid.
                DeserializeScopeTypes(temp);
                DeserializePlotSettings(temp);
                DeserializeSharedScopes(temp);
                DeserializeMyTriggerManager(temp);
                DeserializeMyAnalysisManager(temp);
                DeserializeMainPlotterControls(temp);
                DeserializeMyOperationManager(temp);
                DeserializeChannelWidthVM(temp);
                DeserializeMyPlayer(temp);
                DeserializeZoomingHistory(temp);
                DeserializeDualChannelMeasurementManager(temp);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }

            // Runs after a successful load and after a caught failure alike, but not after the
            // mutex timeout return above.
            myDataHandler.StartReading();
        }

        #endregion Public Methods

        #region Private Methods
        
        #region Initialize, Serialize, Deserialize functions
        #region Player
        /// <summary>
        /// Raises the MyPlayer change on every set, even when the same instance is assigned again.
        /// </summary>
        public PlayerVM MyPlayer
        {
            get { return _MyPlayer; }
            set
            {
                _MyPlayer = value;

                OnPropertyChanged("MyPlayer");
            }
        }

        private void InitializePlayer()
        {
            MyPlayer = new PlayerVM();
        }

        private void DeserializeMyPlayer(MainViewModelMulti source)
        {
            // Passes null when no saved file was read, so PlayerVM.Deserialize is called in both
            // cases and must handle a missing source.
            if (source == null)
                MyPlayer.Deserialize(null);
            else
                MyPlayer.Deserialize(source.MyPlayer);
        }
        #endregion Player

        #region Inputs
        /// <summary>
        /// Plain setter with no change notification, so replacing this manager after binding is not
        /// announced to the view.
        /// </summary>
        public OperationInputVariantsManager MyInputVariantsManager
        {
            get { return _MyInputVariantsManager; }
            set
            {
                _MyInputVariantsManager = value;
            }
        }
        public HorizontalAxisBasedInputVariantsManager MyHorizontalAxisBasedInputVariantsManager
        {
            get { return _MyHorizontalAxisBasedInputVariantsManager; }
            set
            {
                _MyHorizontalAxisBasedInputVariantsManager = value;
            }
        }
        /// <summary>
        /// Called late in the constructor, after the trigger, plotter controls and timer; neither
        /// variant manager takes arguments.
        /// </summary>
        void InitializeVariants()
        {
            MyInputVariantsManager = new OperationInputVariantsManager();
            MyHorizontalAxisBasedInputVariantsManager = new HorizontalAxisBasedInputVariantsManager();
        }
        public ObservableCollection<Input> MyInputs
        {
            get { return _MyInputs; }
            set
            {
                _MyInputs = value;
                OnPropertyChanged("MyInputs");
            }
        }
        public InputsManager MyInputManager
        {
            get { return _MyInputManager; }
            set { _MyInputManager = value; }
        }

        void InitializeInputs()
        {
            MyInputManager = new InputsManager();
        }
        #endregion Inputs

        #region Channels
        public ChannelManager MyChannelManager
        {
            get { return _MyChannelManager; }
            set
            {
                // Uses a reference comparison, so assigning the same manager again raises no
                // notification.
                if (_MyChannelManager != value)
                {
                    _MyChannelManager = value;
                    OnPropertyChanged("MyChannelManager");
                }
            }
        }



        void InitializeChannelManager()
        {
            MyChannelManager = new ChannelManager();
        }
        #endregion Channels

        #region Operations
        public OperationsManager MyOperationManager
        {
            get { return _MyOperationManager; }
            set
            {
                if (_MyOperationManager != value)
                {
                    _MyOperationManager = value;
                    OnPropertyChanged("MyOperationManager");
                }
            }
        }
        void InitializeOperations()
        {
            // Needs myAppResources, so InitializeResources must have run first.
            MyOperationManager = new OperationsManager(myAppResources);
        }
        void DeserializeMyOperationManager(MainViewModelMulti source)
        {
            if (source == null)
                MyOperationManager.DeSerialize(null);
            else
                MyOperationManager.DeSerialize(source.MyOperationManager);
        }

        #endregion Operations

        #region PauseSettings
        public PauseModeViewModel MyPauseViewModel
        {
            get
            {
                return _MyPauseViewModel;
            }
            set { _MyPauseViewModel = value; OnPropertyChanged("MyPauseViewModel"); }
        }
        void InitializePause()
        {
            MyPauseViewModel = new PauseModeViewModel();
        }
        #endregion PauseSettings

        #region ScopeTypes
        public TwoStateSelectorCollection TypeOfScopes
        {
            get { return _TypeOfScopes; }
            set { _TypeOfScopes = value; OnPropertyChanged("TypeOfScopes"); }
        }
        /// <summary>
        /// Builds the two scope choices with Oscilloscope selected by default.
        /// DeserializeScopeTypes can later overwrite this from the saved file.
        /// </summary>
        void InitializeScopeTypes()
        {
            TypeOfScopes = new TwoStateSelectorCollection();
            TypeOfScopes.AddItem(new TwoStateSelector() { MyName = "Oscilloscope", IsSelectedItem = true });
            TypeOfScopes.AddItem(new TwoStateSelector() { MyName = "Spectrum" });
        }
        void DeserializeScopeTypes(MainViewModelMulti source)
        {
            if (source == null)
                TypeOfScopes.DeSerialize(null);
            else
                TypeOfScopes.DeSerialize(source.TypeOfScopes);
        }
        #endregion ScopeTypes

        #region Autoset
        public AutoSetManager2 MyAutoSetManager
        {
            get
            {
                return _MyAutoSetManager;
            }
            set
            {
                _MyAutoSetManager = value;
                OnPropertyChanged("MyAutoSetManager");
            }
        }

        void InitializeAutoset()
        {
            MyAutoSetManager = new AutoSetManager2(myAppResources);
        }
        #endregion Autoset

        #region Measurements
        public string MyWidthCalculatorText
        {
            get { return _MyWidthCalculatorText; }
            set
            {
                // Only a change of length is stored and announced. Going from "12.5" to "13.0"
                // keeps the old text, while "12.5" to "125.0" stores and announces the new one.
                if (_MyWidthCalculatorText.Length != value.Length)
                {
                    _MyWidthCalculatorText = value;
                    OnPropertyChanged("MyWidthCalculatorText");
                }
            }
        }

        public ObservableCollection<IMeasurement> MyMeasurements
        {
            get
            {
                return _MyMeasurements;
            }
            set
            {
                _MyMeasurements = value;
                OnPropertyChanged("MyMeasurements");
            }
        }

        public DisplayMeasurementsManager MyDisplayMeasurementsManager
        {
            get { return _MyDisplayMeasurementsManager; }
            set
            {
                _MyDisplayMeasurementsManager = value;
            }
        }


        public FakeMeasurementManager MyFakeMeasurementManager
        {
            get { return _MyFakeMeasurementManager; }
            set { _MyFakeMeasurementManager = value; OnPropertyChanged("MyFakeMeasurementManager"); }
        }


        public bool ActiveMeasurementCountIsZero
        {
            get { return _ActiveMeasurementCountIsZero; }
            set { _ActiveMeasurementCountIsZero = value; OnPropertyChanged("ActiveMeasurementCountIsZero"); }
        }
        /// <summary>
        /// Runs every 0.3 s on the dispatcher. It sets each measurement's buffered value to 0, then
        /// asks the dual-channel manager to refresh its measurements.
        /// </summary>
        void measurementRefreshTimer_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
            {
                MyMeasurements[i].MyValueBuffered = 0;
            }
            MyDualChannelMeasurementManager.RefreshMeasurements();
        }



        /// <summary>
        /// Removes the handler before adding it, so running this again does not attach
        /// AllMeasurements_CollectionChanged twice.
        /// </summary>
        void InitializeMeasurements()
        {
            MyDisplayMeasurementsManager = new DisplayMeasurementsManager();

            MyMeasurements.CollectionChanged -= AllMeasurements_CollectionChanged;
            MyMeasurements.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(AllMeasurements_CollectionChanged);
        }
        void InitializeMeasurementTimer()
        {
            // Background priority lets the dispatcher finish higher-priority work, such as input
            // and rendering, before each tick.
            measurementRefreshTimer = new DispatcherTimer(DispatcherPriority.Background);
            measurementRefreshTimer.Interval = TimeSpan.FromSeconds(0.3);
            measurementRefreshTimer.Tick += new EventHandler(measurementRefreshTimer_Tick);

            measurementRefreshTimer.Start();
        }
        /// <summary>
        /// On any add, remove, replace or reset, this recomputes the zero-count flag and lets the
        /// display manager resize its measurement layout.
        /// </summary>
        void AllMeasurements_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ActiveMeasurementCountIsZero = MyMeasurements.Count == 0;
            MyDisplayMeasurementsManager.ChangeMeasurementSize();
        }
        #endregion Measurements


        #region Visibility
        public Visibility MyVisibility
        {
            get { return _MyVisibility; }

            set { _MyVisibility = value; }
        }

        void InitializeVisibility()
        {
            // Plain field set without notification; Visible is the only value this class assigns.
            MyVisibility = Visibility.Visible;
        }
        #endregion Visibility

        #region PlotSettings
        public PlotSettingsViewModel MyPlotSettings
        {
            get { return _MyPlotSettings; }
            // No change notification here, unlike most properties in this class.
            set { _MyPlotSettings = value; }
        }

        void InitializePlotSettings()
        {
            // Takes the color theme from InitializeColorTheme and the static AppResources
            // dispatcher.
            MyPlotSettings = new PlotSettingsViewModel(MyColorThemeVM, AppResources.MyDispatcher);
        }

        void DeserializePlotSettings(MainViewModelMulti source)
        {
            if (source == null)
                MyPlotSettings.DeSerialize(null);
            else
                MyPlotSettings.DeSerialize(source.MyPlotSettings);
        }
        #endregion PlotSettings

        #region MainPlotterControls
        public MainPlotterSettingsViewModel MainPlotterControls
        {
            get { return _MainPlotterControls; }
            // Notifies only when a different instance is assigned.
            set { if (_MainPlotterControls != value) { _MainPlotterControls = value; OnPropertyChanged("MainPlotterControls"); } }
        }
        void InitializeMainPlotterControls()
        {
            MainPlotterControls = new MainPlotterSettingsViewModel();
            // Registers the same instance with the MainContentVC singleton; a later replacement
            // through the setter is not passed on there.
            MainContentVC.Instance.SetMainPlotterControls(MainPlotterControls);
        }

        void DeserializeMainPlotterControls(MainViewModelMulti source)
        {
            if (source == null)
                MainPlotterControls.Deserialize(null);
            else
                MainPlotterControls.Deserialize(source.MainPlotterControls);
        }
        #endregion MainPlotterControls

        #region BusyMessage
        public BlockingProgressBasedDisplayViewModel MyBusyProgressMessage
        {
            get { return _MyBusyProgressMessage; }
            set { _MyBusyProgressMessage = value; OnPropertyChanged("MyBusyProgressMessage"); }
        }
        void InitializeBusyMessage()
        {
            MyBusyProgressMessage = new BlockingProgressBasedDisplayViewModel();
        }
        #endregion BusyMessage

        #region Trigger
        public TriggerManager MyTriggerManager
        {
            get { return _MyTriggerManager; }
            set { _MyTriggerManager = value; OnPropertyChanged("MyTriggerManager"); }
        }


        void InitializeTrigger()
        {
            // Built on the shared AppResources and restored later by DeserializeMyTriggerManager.
            MyTriggerManager = new TriggerManager(myAppResources);
        }

        void DeserializeMyTriggerManager(MainViewModelMulti source)
        {
            if (source == null)
                MyTriggerManager.DeSerialize(null);
            else
                MyTriggerManager.DeSerialize(source.MyTriggerManager);
        }
        #endregion Trigger

        #region SharedScopes
        public SharedSpectrumHarmonicScope MySharedSpectrumHarmonicScope
        {
            get { return _MySharedSpectrumHarmonicScope; }
            set { _MySharedSpectrumHarmonicScope = value; OnPropertyChanged("MySharedSpectrumHarmonicScope"); }
        }
        public SharedSpatialScope MySharedSpatialScope
        {
            get { return _MySharedSpatialScope; }
            set { _MySharedSpatialScope = value; OnPropertyChanged("MySharedSpatialScope"); }
        }

        public SharedSpectrumScope MySharedSpectrumScope
        {
            get { return _MySharedSpectrumScope; }
            set { _MySharedSpectrumScope = value; OnPropertyChanged("MySharedSpectrumScope"); }
        }

        void InitializeSharedScopes()
        {
            // All three shared scopes are built on the shared AppResources. They must exist before
            // InitializeZoomingHistory subscribes the spatial and spectrum scopes.
            MySharedSpectrumHarmonicScope = new SharedSpectrumHarmonicScope(myAppResources);
            MySharedSpatialScope = new SharedSpatialScope(myAppResources);
            MySharedSpectrumScope = new SharedSpectrumScope(myAppResources);
        }
        void DeserializeSharedScopes(MainViewModelMulti source)
        {
            // With no saved state, each of the three scopes receives null; otherwise each gets its
            // own saved counterpart.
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
        #endregion SharedScopes

        #region StatusBar
        public StatusBarViewModel MyStatusBar
        {
            get { return _MyStatusBar; }
            set { _MyStatusBar = value; OnPropertyChanged("MyStatusBar"); }
        }
        void InitializeStatusBar()
        {
            MyStatusBar = new StatusBarViewModel();
        }
        #endregion StatusBar

        #region AnalysisManager
        public AnalysisManager MyAnalysisManager
        {
            get { return _MyAnalysisManager; }
            set { _MyAnalysisManager = value; OnPropertyChanged("MyAnalysisManager"); }
        }
        void InitializeAnalysisManager()
        {
            MyAnalysisManager = new AnalysisManager(myAppResources);
        }
        void DeserializeMyAnalysisManager(MainViewModelMulti source)
        {
            if (source == null)
                MyAnalysisManager.DeSerialize(null);
            else
                MyAnalysisManager.DeSerialize(source.MyAnalysisManager);
        }
        #endregion AnalysisManager

        #region WidthOfChannel
        public WidthOfChannelVM ChannelWidthVM
        {
            get { return _ChannelWidthVM; }
            set { _ChannelWidthVM = value; OnPropertyChanged("ChannelWidthVM"); }
        }
        void InitializeChannelLineWidth()
        {
            ChannelWidthVM = new WidthOfChannelVM();
        }
        void DeserializeChannelWidthVM(MainViewModelMulti source)
        {
            if (source == null)
                ChannelWidthVM.DeSerialize(null);
            else
                ChannelWidthVM.DeSerialize(source.ChannelWidthVM);
        }
        #endregion WidthOfChannel

        #region Themes
        void InitializeThemeManager()
        {
            // The ThemeManager field named myAppResources receives the color theme view model, not
            // the AppResources object.
            ThemeManager.Instance.myAppResources = MyColorThemeVM;
        }
        #endregion Themes

        #region AppResources
        void InitializeResources()
        {
            // Later initializers read this field, so this step must stay above them in the
            // constructor.
            myAppResources = new AppResources();
        }
        #endregion AppResources

        #region SpectrumComputer
        public SpectrumComputerManagerVM MySpectrumComputer
        {
            get { return _MySpectrumComputer; }
            set { _MySpectrumComputer = value; }
        }
        public void InitializeSpectrumComputer()
        {
            MySpectrumComputer = new SpectrumComputerManagerVM();
        }
        #endregion SpectrumComputer

        #region UIResponseVM
        public UIResponseVM MyUIResponseVM
        {
            get { return _MyUIResponseVM; }
            set { _MyUIResponseVM = value; }
        }
        void InitializeUIResponse()
        {
            MyUIResponseVM = new UIResponseVM();
        }
        #endregion UIResponseVM

        #region ColorTheme
        public ColorThemeVM MyColorThemeVM
        {
            get { return _MyColorThemeVM; }
            set { _MyColorThemeVM = value; }
        }
        public void InitializeColorTheme()
        {
            MyColorThemeVM = new ColorThemeVM();
        }
        #endregion ColorTheme

        #region DataHandler
        void InitializeDataHandler()
        {
            // Data handler with asynchronous reading built on the shared resources; DeSerialize
            // calls StartReading on it at the end.
            myDataHandler = new DataHandlerAsyncRead(myAppResources);
        }
        #endregion DataHandler

        #region ConnectionManager
        public ConnectionManager MyConnectionManager
        {
            get { return _MyConnectionManager; }
            set { _MyConnectionManager = value; }
        }

        void InitializeConnectionManager()
        {
            MyConnectionManager = new ConnectionManager(myAppResources);
        }
        #endregion ConnectionManager

        #region FolderExplorer
        public PathSelector MyPathSelector
        {
            get { return _MyPathSelector; }
            set { _MyPathSelector = value; OnPropertyChanged("MyPathSelector"); }
        }

        void InitializeFolderExplorer()
        {
            MyPathSelector = new PathSelector();
        }
        #endregion FolderExplorer

        #region ZoomingHistory

        public OxyPlotterBasedVM MyDragScope
        {
            get { return _MyDragScope; }
            set { _MyDragScope = value; OnPropertyChanged("MyDragScope"); }
        }

        public ZoomOperationsCollection ZoomingHistory
        {
            get { return _ZoomingHistory; }
            set { _ZoomingHistory = value; OnPropertyChanged("ZoomingHistory"); }
        }

        void InitializeZoomingHistory()
        {
            // The collection receives this view model. The subscriptions after it need the spatial
            // scope, the spectrum scope and the analysis manager from earlier steps.
            ZoomingHistory = new ZoomOperationsCollection(this);
            MySharedSpatialScope.SubscribeToZoomabilityChange();
            MySharedSpectrumScope.SubscribeToZoomabilityChange();
            MyAnalysisManager.SubscribeToZoomabilityChange();
        }

        void DeserializeZoomingHistory(MainViewModelMulti source)
        {
            if (source == null)
                ZoomingHistory.Deserialize(null);
            else
                ZoomingHistory.Deserialize(source.ZoomingHistory);
        }
        #endregion ZoomingHistory

        #region Title
        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                // Only a different value updates the title. "run1.bin" gives "run1", three spaces,
                // a dash and the suffix, while an empty string restores defaultTitle.
                if (_FilePath != value)
                {
                    _FilePath = value;

                    if (_FilePath == string.Empty)
                        TitleOfApplication = defaultTitle;
                    else
                        TitleOfApplication = System.IO.Path.GetFileNameWithoutExtension(_FilePath) + "   -  intelliSENS Viewer";

                    OnPropertyChanged("FilePath");
                }
            }
        }

        public string TitleOfApplication
        {
            get
            {
                return _TitleOfApplication;
            }
            set
            {
                // Always raises the change, even when the text is unchanged.
                _TitleOfApplication = value;
                OnPropertyChanged("TitleOfApplication");
            }
        }
        #endregion Title

        #region Grouping
        public GroupingManager<Channel> MyGroupingManager
        {
            get { return _MyGroupingManager; }
            set { _MyGroupingManager = value; OnPropertyChanged("MyGroupingManager"); }
        }
        void InitializeGrouping()
        {
            // Reads the channel manager through the static AppResources.MyMainViewModel, which the
            // constructor set to this instance, so it uses this object's own ConnectedChannels.
            MyGroupingManager = new GroupingManager<Channel>(AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels);
        }

        public DualChannelMeasurementsManagerMain MyDualChannelMeasurementManager
        {
            get { return _MyDualChannelMeasurementManager; }
            set { _MyDualChannelMeasurementManager = value; OnPropertyChanged("MyDualChannelMeasurementManager"); }
        }
        public void InitializeDualChannelMeasurementManager()
        {
            // The fake measurement manager is built over the new dual-channel manager, so the two
            // must be created together and in this order.
            MyDualChannelMeasurementManager = new DualChannelMeasurementsManagerMain();
            MyFakeMeasurementManager = new FakeMeasurementManager(MyDualChannelMeasurementManager);
        }
        void DeserializeDualChannelMeasurementManager(MainViewModelMulti source)
        {
            if (source == null)
                MyDualChannelMeasurementManager.Deserialize(null);
            else
                MyDualChannelMeasurementManager.Deserialize(source.MyDualChannelMeasurementManager);
        }
        #endregion Grouping

        /// <summary>
        /// These expose the spatial scope, spectrum scope and analysis manager typed as plain
        /// object.
        /// </summary>
        public object MySharedSpatialScopeGetter { get { return MySharedSpatialScope; } }
        public object MySharedSpectralScopeGetter { get { return MySharedSpectrumScope; } }
        public object MyAnalaysisManagerGetter { get { return MyAnalysisManager; } }


        #region PowerAnalysisManager
        public PowerAnalysisManager<Input> MyPowerAnalysisManager
        {
            get { return _MyPowerAnalysisManager; }
            set { _MyPowerAnalysisManager = value; }
        }
        void InitializePowerAnalysisManager()
        {
            // Receives this view model and whatever collection MyInputs holds when this runs.
            MyPowerAnalysisManager = new PowerAnalysisManager<Input>(this, MyInputs);
        }
        #endregion PowerAnalysisManager
        #endregion Initialize, Serialize, Deserialize functions
        #endregion Private Methods
    }
}
