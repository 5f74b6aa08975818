/*
 * Keeps a live picture of the attached devices by polling a local service, and drives connecting,
 * disconnecting and manual firmware updates for them. A low-priority background thread, started in
 * the constructor, calls UpdateCollections about once a second. That call rebuilds the service
 * subscription when needed, fetches the device list, sorts it by allocation state, lock owner and
 * mode, and reconciles four observable collections on the UI dispatcher while holding LockChanges
 * and then deviceAmmendLock. Connect, disconnect and sampling-rate recomputation run as pool tasks
 * through ChangeAsync, which keeps MyQueuedChangesCounter raised while each one runs. Connecting
 * chains device locking, package configuration, master/slave initialization and UI wiring, and any
 * failed step falls back to Disconnect, which tears everything down and asks the service to
 * release this process's device locks.
 */
using System;
using System.Diagnostics;
using System.Timers;
using GeneralItems.Classes;
using Online.DevicesManager;
using Online.DeviceWide;
using Online.DeviceWide.INTi2_A1;
using Online.DeviceWide.INT_Bridge;
using Online.DeviceWide.PEController;
using System.Threading.Tasks;
using Online.DeviceWide.INT_DAQ;
using System.Windows.Media;
using System.Drawing;
using System.Threading;
using System.ServiceModel;
using Online.ServiceWrappers;
using SharedOnlineAndViewer.Helpers;
using Themes.Managers;
using Online.ApplicationWide;
using System.Windows;
using System.Collections.Generic;
using Online.Inputs;
using System.Collections.ObjectModel;
using System.Linq;
using DeviceCommunicationModule.HelperInterfaces;
using System.Windows.Threading;
using System.Reflection;
using GeneralItems.FlagsAndLocks;
using Microsoft.Win32;
using System.Diagnostics.PerformanceData;
using Online.Operations;
using System.IO;
using SharedOnlineAndViewer.SingleInstance;
using Online.Interfaces;

namespace Online.Helpers
{
    /// <summary>
    /// View model behind the hardware settings view. It owns the device-polling thread, the service
    /// proxy and the collections the view binds to. Every field that holds runtime state is marked
    /// NonSerialized, so a serialized copy carries none of the thread, proxy or device state.
    /// </summary>
    [Serializable]
    public class HardwareSettingsViewModel : BindableBase, IHardwareSettings
    {
        /// <summary>
        /// Raised on the dispatcher by ConnectRunOnAsync once a connection succeeds, so the hosting
        /// view can close itself. The field: target keeps the event's handler list out of
        /// serialization.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> CloseView;
        /// <summary>
        /// Raises CloseView with this instance as sender and null event arguments, and only when at
        /// least one handler is attached.
        /// </summary>
        protected void OnCloseView()
        {
            if (this.CloseView != null)
                this.CloseView(this, null);
        }
                
        #region Subscription

        /// <summary>
        /// Device paths recorded each time a package is added to MyDevices during reconciliation,
        /// with entries removed again when packages are dropped.
        /// </summary>
        [NonSerialized]
        List<string> myPaths = new List<string>();
        [NonSerialized]
        int namesFinderIndex = 0;

        /// <summary>
        /// Filled in the constructor from HidD_GetHidGuid and copied into USB.Hid.MyGuid so the
        /// rest of the HID helper code uses the same interface GUID.
        /// </summary>
        [NonSerialized]
        Guid myHidGuid = Guid.Empty;

        /// <summary>
        /// Volatile because the polling thread writes it and WaitForThreadCompletion reads it from
        /// another thread. The polling thread sets it false when it starts and true only after its
        /// shutdown work is finished.
        /// </summary>
        [NonSerialized]
        volatile bool isThreadEnded = true;
        /// <summary>
        /// Makes sure the service-interrupted message is shown once per outage. UpdateCollections
        /// clears it whenever it finds the service running again.
        /// </summary>
        [NonSerialized]
        bool isServiceAbsentMessageDisplayed = false;

        [NonSerialized]
        private AppResources myAppResources;
        /// <summary>
        /// Measures time since the last full device-list fetch. UpdateCollections uses it to force
        /// a fetch at least every 10 seconds, even when the service has sent no update notice.
        /// </summary>
        [NonSerialized]
        Stopwatch deviceListUpdateSW = new Stopwatch();
        /// <summary>
        /// Background thread running MaintainDevicesThreadProc for the lifetime of the application.
        /// </summary>
        [NonSerialized]
        Thread myDeviceListSustainerThread;
        [NonSerialized]
        private HidSharp.HidDeviceLoader deviceLoader;

        /// <summary>
        /// Backing field for the connectable device packages. Items are only added and removed
        /// inside dispatcher calls in UpdateDeviceModeDevices, so bindings see the changes on the
        /// UI thread.
        /// </summary>
        [NonSerialized]
        ObservableCollection<DevPackage> _MyDevices;
        public ObservableCollection<DevPackage> MyDevices
        {
            get { return _MyDevices; }
            set
            {
                _MyDevices = value;
                OnPropertyChanged("MyDevices");
            }
        }
        /// <summary>
        /// Devices the service reports as not available for allocation.
        /// </summary>
        [NonSerialized]
        ObservableCollection<DeviceDetails> _MyUnavailableDevices = new ObservableCollection<DeviceDetails>();
        public ObservableCollection<DeviceDetails> MyUnavailableDevices
        {
            get { return _MyUnavailableDevices; }
            set
            {
                _MyUnavailableDevices = value;
                OnPropertyChanged("MyUnavailableDevices");
            }
        }
        /// <summary>
        /// Devices locked by another process, judged by the lock owner's PID differing from this
        /// process's PID.
        /// </summary>
        [NonSerialized]
        ObservableCollection<DeviceDetails> _MyBusyDevices = new ObservableCollection<DeviceDetails>();
        public ObservableCollection<DeviceDetails> MyBusyDevices
        {
            get { return _MyBusyDevices; }
            set
            {
                _MyBusyDevices = value;
            }
        }
        /// <summary>
        /// Devices that are available to this process but running in boot loader mode. They are
        /// kept apart from MyDevices and can still be picked for a firmware update.
        /// </summary>
        [NonSerialized]
        ObservableCollection<DeviceDetails> _MyBootLoaderDevices = new ObservableCollection<DeviceDetails>();
        public ObservableCollection<DeviceDetails> MyBootLoaderDevices
        {
            get { return _MyBootLoaderDevices; }
            set
            {
                _MyBootLoaderDevices = value;
            }
        }
        
        [NonSerialized]
        bool _IsConnectable = false;
        /// <summary>
        /// Raises notifications only on a real change, and refreshes ConnectCmd's CanExecute at the
        /// same time so the connect command follows the flag. ComputeClosestSamplingRateSynched
        /// clears it, and SetPossibleDataRates sets it again once any device accepts the peak rate.
        /// </summary>
        public bool IsConnectable
        {
            get { return _IsConnectable; }
            set
            {
                if (_IsConnectable != value)
                {
                    _IsConnectable = value;
                    Commands.ConnectCmd.OnCanExecuteChanged();
                    OnPropertyChanged("IsConnectable");
                }
            }
        }

        /// <summary>
        /// Index of the master device. Negative values are ignored, but the change notification is
        /// still raised; setting -1 while the value is 2 leaves it at 2.
        /// </summary>
        [NonSerialized]
        int _MyMasterIndex = -1;
        public int MyMasterIndex
        {
            get { return _MyMasterIndex; }
            set
            {
                if (value >= 0)
                    _MyMasterIndex = value;
                OnPropertyChanged("MyMasterIndex");
            }
        }

        /// <summary>
        /// Duplex service objects. InitializeService creates these three together, and
        /// DeInitializeService sets all three back to null together. UpdateCollections takes a null
        /// proxy as the signal to rebuild them.
        /// </summary>
        [NonSerialized]
        InstanceContext evntCntx = null;
        [NonSerialized]
        LocalServiceClientSubscriber evnt = null;
        [NonSerialized]
        LocalServiceClient proxy = null;
        /// <summary>
        /// Static, so every instance shares it. It is always taken inside LockChanges, both when
        /// reconciling device collections and when recomputing sampling rates, so those two jobs
        /// never interleave.
        /// </summary>
        private readonly static object deviceAmmendLock = new object();
        /// <summary>
        /// Current process ID. It is sent to the service when subscribing, locking, unlocking and
        /// forcing firmware updates, and is compared with each device's lock owner to tell this
        /// process's devices from busy ones.
        /// </summary>
        [NonSerialized]
        int PID;

        /// <summary>
        /// Counts polling passes that found no devices. When it reaches ShowWindowCount (4) the
        /// demo dialog is offered once, on the fifth empty pass. As soon as any device is seen it
        /// jumps to 14, so it can never equal 4 again and the dialog is not offered after that.
        /// </summary>
        long countOfRefreshes = 0;
        long ShowWindowCount = 4;
        /// <summary>
        /// Consecutive polls that found the service stopped. It is reset to 0 when the service is
        /// seen running.
        /// </summary>
        [NonSerialized]
        int serviceMissedCount = 0;

        /// <summary>
        /// Registers the HID GUID and starts the polling thread before the commands are refreshed
        /// and the firmware command is built, so the first poll may run while construction is still
        /// finishing.
        /// </summary>
        public HardwareSettingsViewModel(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            MyDevices = new ObservableCollection<DevPackage>();
            GeneralItems.Classes.USB.Hid.HidD_GetHidGuid(ref myHidGuid);
            GeneralItems.Classes.USB.Hid.MyGuid = myHidGuid;
            // A background thread does not keep the process alive on exit, and the lowest priority
            // keeps polling from competing with acquisition and UI work.
            myDeviceListSustainerThread = 
                new Thread(new ParameterizedThreadStart(MaintainDevicesThreadProc));
            myDeviceListSustainerThread.IsBackground = true;
            myDeviceListSustainerThread.Priority = ThreadPriority.Lowest;
            myDeviceListSustainerThread.Start();

            // Refreshes both commands so the buttons reflect the disconnected state from the
            // start.
            Commands.ConnectCmd.OnCanExecuteChanged();
            Commands.DisconnectCmd.OnCanExecuteChanged();

            InitializeFirmwareUpdateCmd();
        }

        /// <summary>
        /// Opens the subscription to the local service. With runComplete true it first builds a new
        /// subscriber, InstanceContext and proxy. With false it only subscribes again on the
        /// existing proxy, so that path needs proxy to be non-null. Each step is logged to trace
        /// where startup stops.
        /// </summary>
        private void InitializeService(bool runComplete = true)
        {
            ErrorFileStream.Write("runComplete = " + runComplete.ToString());
            if (runComplete) {
                ErrorFileStream.Write("Acquiring PID");
                PID = Process.GetCurrentProcess().Id;

                ErrorFileStream.Write("PID Acquired");

                evnt = new LocalServiceClientSubscriber();
                ErrorFileStream.Write("Client Subscriber Initialized");

                // The InstanceContext wraps the subscriber so that service callbacks are delivered
                // to evnt. UpdateCollections later reads evnt.IsUpdated under evnt.locker.
                evntCntx = new InstanceContext(evnt);
                ErrorFileStream.Write("Instance Context Initialized");

                proxy = new LocalServiceClient(evntCntx);
                ErrorFileStream.Write("proxy initialized");

            }

            ErrorFileStream.Write("Subscribing to Service");
            // A failed subscription is logged and swallowed, so proxy stays set and the next poll
            // uses it. A later call that throws then lets UpdateCollections drop the proxy.
            try
            {
                proxy.SubscribeEvent(PID);
                ErrorFileStream.Write("Service Subscription Successful");

            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
                ErrorFileStream.Write(ex.Message);
            }
        }

        /// <summary>
        /// Unsubscribes as best it can and ignores errors, since the channel may already be
        /// faulted. Setting all three references to null makes the next poll rebuild the
        /// subscription from scratch.
        /// </summary>
        private void DeInitializeService()
        {
            try
            {
                if (proxy != null)
                    proxy.UnSubscribeEvent(PID);
            }
            catch { }
            evnt = null;
            evntCntx = null;
            proxy = null;
        }


        /// <summary>
        /// Runs on the dispatcher. Asks DemoLocatorWrapper for a demo file, and if one comes back,
        /// finds the viewer's install path under HKLM and starts the viewer's executable with that
        /// file. A null file means nothing was chosen, and nothing else happens.
        /// </summary>
        void OpenDemoFileDialogRunOnUI()
        {

            DemoLocatorWrapper tempDemoLocaterWrapper =
                new DemoLocatorWrapper(@"SOFTWARE\Soldalin Technologies\intelliSENS Analysis");
            try
            {
                string tempFileToRun = tempDemoLocaterWrapper.GetFileToOpen();
                if (tempFileToRun != null)
                {
                    bool tempIsAnalyzerFound = false;
                    string targetInstallationDir = @"SOFTWARE\Soldalin Technologies\intelliSENS Viewer";
                    // Registry32 reads the 32-bit view of HKLM, so on 64-bit Windows the key is
                    // looked up where 32-bit installers write it.
                    using (var localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (var mainSoldalinTech = localMachineKey.OpenSubKey(targetInstallationDir))
                            if (mainSoldalinTech != null)
                            {
                                var vals = mainSoldalinTech.GetValue("Installation Path");
                                // The value is used only when it exists and is a string; any other
                                // type falls through to the not-found message.
                                if (vals != null && vals is string)
                                {
                                    string tempinstallationPath = (string)vals;
                                    string tempExecutablePath = tempinstallationPath + "\\intelliSENS Viewer.exe";
                                    if (File.Exists(tempExecutablePath))
                                    {
                                        Process tempProc = new Process();
                                        tempProc.StartInfo.FileName = tempExecutablePath;
                                        // Quoting the path keeps a file name with spaces as one
                                        // command-line argument.
                                        string param = string.Format("\"{0}\"", tempFileToRun);
                                        tempProc.StartInfo.Arguments = param;
                                        tempProc.Start();
                                        tempIsAnalyzerFound = true;
                                    }
                                }
                            }
                    }

                // Shown when the key, the value or the executable is missing, so every lookup
                // failure ends with the same message.
                if (!tempIsAnalyzerFound)
                    UIResponseBasic.DisplayModalMessageSameThread(
                        new GeneralItems.Classes.WPFMessageBoxViewModel(
                            "Demo loading failed",
                            "Unable to locate intelliSENS Viewer", MessageBoxButton.OK));
                        }
            }
            catch(Exception ex)
            {
                // Any exception from the locator, the registry or the process start is reported
                // directly in a message box.
                System.Windows.MessageBox.Show(ex.Message, "Error!", System.Windows.MessageBoxButton.OK);
            }
                
        }

        /// <summary>
        /// Polling loop that runs until AppFlagsAndLocks.IsAppClosing turns true. Each pass
        /// reconciles the collections and then sleeps one second. An exception is logged and skips
        /// that pass's sleep, so the next pass starts at once. On exit it unsubscribes, saves every
        /// package with Serialize, and only then sets isThreadEnded, which WaitForThreadCompletion
        /// waits for.
        /// </summary>
        private void MaintainDevicesThreadProc(object obj)
        {
            isThreadEnded = false;
            deviceListUpdateSW.Start();

            while (!AppFlagsAndLocks.IsAppClosing)
            {
                try
                {
                    isThreadEnded = false;
                    UpdateCollections();

                    // Any visible device pushes the counter past ShowWindowCount for good, so the
                    // demo offer is only for sessions that have had no device so far.
                    if (MyDevices.Count > 0)
                        countOfRefreshes = ShowWindowCount + 10;
                    else
                    {
                        // The post-increment compares the old value. Counting from 0, the passes
                        // see 0, 1, 2, 3 and then 4, so the fifth empty pass queues the dialog.
                        // BeginInvoke at Background priority keeps this thread from waiting on the
                        // dialog.
                        if (countOfRefreshes++ == ShowWindowCount)
                            AppResources.MyDispatcher.BeginInvoke(new EmptyDelegate(OpenDemoFileDialogRunOnUI), DispatcherPriority.Background);
                    }

                    Thread.Sleep(1000);
                }
                catch(Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
                }
            }
            // Unsubscribes before saving packages, so the service stops sending notices while
            // shutdown work runs.
            DeInitializeService();

            for (int i = 0; i < MyDevices.Count; i++)
            {
                MyDevices[i].Serialize();
            }

            isThreadEnded = true;
        }

        /// <summary>
        /// One polling pass. If the service is running, it makes sure a subscription exists,
        /// fetches the list when notified or every 10 seconds, sorts the devices and reconciles all
        /// four collections. If the service is not running, it counts misses and shows a single
        /// warning after ten of them. Errors while talking to the service drop the proxy so the
        /// next pass starts fresh.
        /// </summary>
        private void UpdateCollections()
        {
            try
            {
                if (LocalServiceClient.IsServiceRunning())
                {
                    isServiceAbsentMessageDisplayed = false;
                    serviceMissedCount = 0;
                    try
                    {
                        // A null proxy means no subscription, either at startup or after
                        // DeInitializeService, so a full rebuild is done here.
                        if (proxy == null)
                        {
                            ErrorFileStream.Write("Reinitializing Service");
                            try
                            {
                                InitializeService();
                            }
                            catch (Exception ex)
                            {
                                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
                                // The rethrow reaches the enclosing catch, which calls
                                // DeInitializeService and ends this pass.
                                throw ex;
                            }
                        } 

                        // Skips the fetch unless the service flagged an update or 10 seconds have
                        // passed. With no notices arriving, polling every second still fetches
                        // about once every 10 seconds.
                        lock (evnt.locker)
                        {
                            if (!evnt.IsUpdated && deviceListUpdateSW.Elapsed.TotalMilliseconds < 10000)
                                return;

                            // The flag is cleared and the timer restarted while the lock is still
                            // held, so a notice that arrives after this point is kept for the next
                            // pass.
                            evnt.IsUpdated = false;
                            deviceListUpdateSW.Restart();
                        }


                        DeviceDetails[] Devices = proxy.GetDeviceList();
                        bool isServiceDeviceListEmpty = false;
                        // This is true when the service returned no devices
                        // (null or empty). In that case all four lists stay empty and every shown
                        // entry is removed.
                        isServiceDeviceListEmpty =
                                Devices == null || Devices.Length <= 0;
                        List<DeviceDetails> availableDevices = new List<DeviceDetails>();
                        List<DeviceDetails> nonAvailableDevices = new List<DeviceDetails>();
                        List<DeviceDetails> busyDevices = new List<DeviceDetails>();
                        List<DeviceDetails> bootLoaderDevices = new List<DeviceDetails>();

                        // Each device goes into exactly one list, checked in this order: not
                        // allocatable goes to unavailable; locked by another PID goes to busy;
                        // boot loader mode goes to boot loader; anything else is available. A
                        // device locked by this process, or by no process, therefore counts as
                        // available when it is in normal mode.
                        if (!isServiceDeviceListEmpty)
                            for (int i = 0; i < Devices.Length; i++)
                            {
                                if (Devices[i].IsNotAvailableForAllocation)
                                    nonAvailableDevices.Add(Devices[i]);
                                else
                                {
                                    if (Devices[i].PIDOfLockingProcess != null && Devices[i].PIDOfLockingProcess != PID)
                                        busyDevices.Add(Devices[i]);
                                    else {
                                        if (Devices[i].Settings.Mode == DeviceModeType.BootLoader)
                                            bootLoaderDevices.Add(Devices[i]);
                                        else   
                                            availableDevices.Add(Devices[i]);
                                    }
                                }
                            }

                        // Same lock order as ComputeClosestSamplingRateSynched: LockChanges first,
                        // then deviceAmmendLock. Keeping this order avoids deadlock and keeps rate
                        // computation from running halfway through a reconciliation.
                        lock (BasicFlagsAndLocks.LockChanges)
                        {
                            lock (deviceAmmendLock)
                            {
                                UpdateDeviceModeDevices(availableDevices);
                                UpdateDeviceDetailsCollection(bootLoaderDevices, MyBootLoaderDevices);
                                UpdateDeviceDetailsCollection(busyDevices, MyBusyDevices);
                                UpdateDeviceDetailsCollection(nonAvailableDevices, MyUnavailableDevices); 
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while talking to the service discards the subscription, and
                        // the next pass rebuilds it.
                        DeInitializeService();
                        return;
                    }
                }
                else
                    if (!isServiceAbsentMessageDisplayed)
                {
                    // The count is checked before it is incremented, so the warning appears on the
                    // eleventh consecutive miss, when the count equals 10. After that,
                    // isServiceAbsentMessageDisplayed stops this branch until the service is seen
                    // running again.
                    if (serviceMissedCount == serviceMissedMaxCount)
                    {
                        UIResponseBasic.DisplayModalMessage(
                            new GeneralItems.Classes.WPFMessageBoxViewModel(
                                "Windows Service Interrupted", 
                                ServiceNotRespondingError, MessageBoxButton.OK));
                        isServiceAbsentMessageDisplayed = true;
                        DeInitializeService();
                    }
                    serviceMissedCount++;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Number of missed polls allowed before the service warning is shown.
        /// </summary>
        [NonSerialized]
        const int serviceMissedMaxCount = 10;
        /// <summary>
        /// Shared by the polling warning, Disconnect and UpdateFirmware whenever the service cannot
        /// be reached.
        /// </summary>
        const string ServiceNotRespondingError = "intelliSENS Probe Monitoring Service is currently inactive.\r\nInitiate this service from windows service to communicate with intelliSENS probes\r\nIn case of any ambiguity contact support";

        /// <summary>
        /// Reconciles MyDevices with the available devices. Identity is the match of six settings:
        /// type, hardware version, boot loader version, path, serial number and mode. Stale
        /// packages are found on the calling thread, saved, then removed and disposed on the
        /// dispatcher. New devices then get a type-specific package, restored with DeSerialize
        /// before being added. The caller holds LockChanges, so each ChangeDataRate task queued
        /// here waits until this reconciliation is done.
        /// </summary>
        private void UpdateDeviceModeDevices(List<DeviceDetails> devices)
        {
            List<int> tempIndices = new List<int>();
            bool isNeedToDisconnect = false;
            for (int i = 0; i < MyDevices.Count; i++)
            {
                Settings_Base tempSettings = MyDevices[i].ReleventDeviceInfo.Settings;
                // A package counts as still present only if all six settings match one reported
                // device. A change in any of them, for example its mode, counts as a removal
                // followed by an addition.
                var tempCheck = devices.Find(x => x.Settings.Type == tempSettings.Type &&
                            x.Settings.HardwareVersion == tempSettings.HardwareVersion &&
                             x.Settings.BootLoaderVersion == tempSettings.BootLoaderVersion &&
                             x.Settings.Path == tempSettings.Path &&
                            x.Settings.SrNo == tempSettings.SrNo &&
                            x.Settings.Mode == tempSettings.Mode);
                if (tempCheck == null)
                {
                    tempIndices.Add(i);
                    // A stale package forces an asynchronous disconnect only while input is active
                    // and that package was activated for the running session.
                    if (AppFlagsAndLocks.IsInputActive)
                        if (MyDevices[i].IsActivated)
                            isNeedToDisconnect = true;

                    // Saves the package's settings before it is removed, so they can be restored
                    // if the device comes back.
                    MyDevices[i].Serialize();
                }
            }

            if (isNeedToDisconnect)
                ChangeAsync(HardwareSettingsAsyncCommands.Disconnect);

            // Invoke is synchronous, so the removals are finished before the search for new
            // devices below reads MyDevices.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Removes in descending index order so earlier removals do not shift later ones:
                // for stale indices [1, 3], index 3 goes first, then index 1.
                for (int i = tempIndices.Count - 1; i >= 0; i--)
                {
                    try
                    {
                        DevPackage temp = MyDevices[tempIndices[i]];
                        MyDevices.RemoveAt(tempIndices[i]);
                        myPaths.RemoveAt(i);
                        temp.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(this.GetType().Name,
                            MethodInfo.GetCurrentMethod().Name, ex);
                    }
                }
                // Recomputes sampling rates after removals. The task blocks on LockChanges until
                // the polling thread releases it.
                ChangeAsync(HardwareSettingsAsyncCommands.ChangeDataRate);
            }));
            // The index list is reused to hold positions in devices that have no matching package.
            tempIndices.Clear();

            for (int i = 0; i < devices.Count; i++)
            {
                if (MyDevices.FirstOrDefault(x =>
                    x.ReleventDeviceInfo.Settings.Type == devices[i].Settings.Type &&
                    x.ReleventDeviceInfo.Settings.HardwareVersion == devices[i].Settings.HardwareVersion &&
                    x.ReleventDeviceInfo.Settings.BootLoaderVersion == devices[i].Settings.BootLoaderVersion &&
                    x.ReleventDeviceInfo.Settings.Path == devices[i].Settings.Path &&
                    x.ReleventDeviceInfo.Settings.SrNo == devices[i].Settings.SrNo &&
                    x.ReleventDeviceInfo.Settings.Mode == devices[i].Settings.Mode) == null)
                    tempIndices.Add(i);
            }

            // Only the four known device types get a package. Other types are skipped, but a rate
            // recomputation is still queued for them.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                for (int i = 0; i < tempIndices.Count; i++)
                {
                    if (devices[tempIndices[i]].Settings.Type == DevicesManager.DeviceType.INTi2_A1)
                    {
                        INTi2_A1_PackageAsync packageAsync = 
                            new INTi2_A1_PackageAsync(myAppResources, devices[tempIndices[i]]);
                        packageAsync.DeSerialize(typeof(int), null);
                        MyDevices.Add(packageAsync);
                        myPaths.Add(devices[tempIndices[i]].Settings.Path);
                    }
                    else if (devices[tempIndices[i]].Settings.Type == DevicesManager.DeviceType.INTDAQ_A1)
                    {
                        INT_DAQ_PackageAsync packageAsync =
                            new INT_DAQ_PackageAsync(myAppResources, devices[tempIndices[i]]);
                        packageAsync.DeSerialize(typeof(int), null);
                        MyDevices.Add(packageAsync);
                        myPaths.Add(devices[tempIndices[i]].Settings.Path);
                    }
                    else if (devices[tempIndices[i]].Settings.Type == DevicesManager.DeviceType.INTBridge_A1)
                    {
                        INT_Bridge_PackageAsync packageAsync =
                            new INT_Bridge_PackageAsync(myAppResources, devices[tempIndices[i]]);
                        packageAsync.DeSerialize(typeof(int), null);
                        MyDevices.Add(packageAsync);
                        myPaths.Add(devices[tempIndices[i]].Settings.Path);
                    }
                    else if (devices[tempIndices[i]].Settings.Type == DevicesManager.DeviceType.PEController)
                    {
                        PEController_PackageAsync packageAsync =
                            new PEController_PackageAsync(myAppResources, devices[tempIndices[i]]);
                        packageAsync.DeSerialize(typeof(int), null);
                        MyDevices.Add(packageAsync);
                        myPaths.Add(devices[tempIndices[i]].Settings.Path);
                    }

                    // Queued once per new device, so adding three devices queues three
                    // recomputations.
                    ChangeAsync(HardwareSettingsAsyncCommands.ChangeDataRate);

                }
            }));
        }

        /// <summary>
        /// Reconciles a plain DeviceDetails collection with the same six-field identity. Removals
        /// run on the dispatcher in descending index order, then additions. A null or empty list
        /// removes every item and returns early. For example, a collection holding A and B with a
        /// reply of B and C loses A, gains C, and keeps the same B instance.
        /// </summary>
        private void UpdateDeviceDetailsCollection(List<DeviceDetails> devices, ObservableCollection<DeviceDetails> itemCollection)
        {
            List<int> tempIndices = new List<int>();
            // With no reported devices every current item is stale, so every index is queued for
            // removal.
            if (devices == null || devices.Count <= 0)
                for (int i = 0; i < itemCollection.Count; i++)
                    tempIndices.Add(i);
            else
                for (int i = 0; i < itemCollection.Count; i++)
                {
                    var tempCheck = devices.Find(x => x.Settings.Type == itemCollection[i].Settings.Type &&
                            x.Settings.HardwareVersion == itemCollection[i].Settings.HardwareVersion &&
                             x.Settings.BootLoaderVersion == itemCollection[i].Settings.BootLoaderVersion &&
                             x.Settings.Path == itemCollection[i].Settings.Path &&
                            x.Settings.SrNo == itemCollection[i].Settings.SrNo &&
                        x.Settings.Mode == itemCollection[i].Settings.Mode);
                    if (tempCheck == null)
                    {
                        tempIndices.Add(i);
                    }
                }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Descending order keeps the queued indices valid while items are removed.
                    for (int i = tempIndices.Count - 1; i >= 0; i--)
                        itemCollection.RemoveAt(tempIndices[i]);
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                }
            }));

            // Nothing is left to add once the collection has been emptied.
            if (devices == null || devices.Count <= 0)
                return;

            tempIndices.Clear();
            for (int i = 0; i < devices.Count; i++)
            {
                if (itemCollection.FirstOrDefault(x =>
                x.Settings.Type == devices[i].Settings.Type &&
                    x.Settings.HardwareVersion == devices[i].Settings.HardwareVersion &&
                    x.Settings.BootLoaderVersion == devices[i].Settings.BootLoaderVersion &&
                    x.Settings.Path == devices[i].Settings.Path &&
                    x.Settings.SrNo == devices[i].Settings.SrNo &&
                    x.Settings.Mode == devices[i].Settings.Mode) == null)
                    tempIndices.Add(i);
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    for (int i = 0; i < tempIndices.Count; i++)
                        itemCollection.Add(devices[tempIndices[i]]);
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                }
            }));
        }

        #endregion

        #region ASm Command

        /// <summary>
        /// Runs a connect, disconnect or rate-recompute request on a pool task and returns at once.
        /// MyQueuedChangesCounter is raised before the work and lowered in finally, so it counts
        /// requests still in flight even when they fail. A TaskCanceledException is dropped
        /// quietly; any other exception is logged. A command outside the three cases does nothing.
        /// </summary>
        public void ChangeAsync(HardwareSettingsAsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    switch (command)
                    {
                        case HardwareSettingsAsyncCommands.Connect:
                            ConnectRunOnAsync();
                            break;
                        case HardwareSettingsAsyncCommands.Disconnect:
                            DisconnectRunOnAsync();
                            break;
                        case HardwareSettingsAsyncCommands.ChangeDataRate:
                            ComputeClosestSamplingRateSynched();
                            break;
                    }
                }
                catch (TaskCanceledException) { }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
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

        #endregion

        #region DataRate

        /// <summary>
        /// Returns the highest rate that activated devices both want and can deliver, and 0 when no
        /// device is activated. Inactive devices are ignored.
        /// </summary>
        private decimal GetHeighestDesiredandPossibleSamplingRate()
        {
            decimal MaxDataRate = decimal.Zero;
            decimal tempDesiredandPossibleSamplingRate = decimal.Zero;
            for (int i = 0; i < MyDevices.Count; i++)
            {
                if (!MyDevices[i].IsActivated)
                    continue;

                tempDesiredandPossibleSamplingRate = MyDevices[i].GetDesiredandPossibleSamplingRate();
                if (tempDesiredandPossibleSamplingRate > MaxDataRate)
                    MaxDataRate = tempDesiredandPossibleSamplingRate;
            }
            return MaxDataRate;
        }

        /// <summary>
        /// Offers the peak rate to every package. Each package that accepts it adds its own
        /// possible rate to the minimum and marks the view model connectable. For a peak of 10000,
        /// with devices settling at 10000 and 5000, the result is 5000. If none accept, the peak
        /// itself is returned and IsConnectable stays as the caller left it.
        /// </summary>
        private decimal SetPossibleDataRates(decimal peakDataRate)
        {
            decimal MinDataRate = peakDataRate;
            for (int i = 0; i < MyDevices.Count; i++)
            {
                if (MyDevices[i].SetPossibleSamplingRate(peakDataRate))
                {
                    if (MinDataRate > MyDevices[i].MyPossibleSamplingRate)
                        MinDataRate = MyDevices[i].MyPossibleSamplingRate;
                    IsConnectable = true;
                }
            }
            return MinDataRate;
        }

        /// <summary>
        /// Clears IsConnectable first, so it ends up true only when some device accepts the rate in
        /// this pass. Stores the minimum and peak on the main view model, where ConfigurePackages
        /// later requires the two to be equal.
        /// </summary>
        void ComputeClosestSamplingRateSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                IsConnectable = false;
                lock (deviceAmmendLock)
                {
                    decimal PeakPossibleSamplingRate =
                     GetHeighestDesiredandPossibleSamplingRate();

                    AppResources.MyMainViewModel.CurrentMinSamplingRate = SetPossibleDataRates(PeakPossibleSamplingRate);
                    AppResources.MyMainViewModel.CurrentMaxSamplingRate = PeakPossibleSamplingRate;
                }
            }
        }

        #endregion

        /// <summary>
        /// Blocks the caller until the polling thread has finished its shutdown work: unsubscribing
        /// and saving every package.
        /// </summary>
        public void WaitForThreadCompletion()
        {
            while (!isThreadEnded) ;
        }
            
        public void DeSerialize(IHardwareSettings source)
        {
            try
            {
                if (source != null)
                {

                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
            }
        }

        #region InvokeResponses

        /// <summary>
        /// Connect path, run under LockChanges with a modal busy window. After TryConnect succeeds,
        /// it closes this view on the dispatcher and opens the main window if none exists. It then
        /// polls every 20 ms until that window reports rendering complete, and only then marks the
        /// session connected. The busy window is closed whether the connection succeeded or failed.
        /// </summary>
        void ConnectRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Connecting.................";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    TryConnect();
                    if (connectIt)
                    {
                        AppResources.MyDispatcher.Invoke(new Action(() =>
                        {
                            OnCloseView();
                            if (AppResources.MyMainWindow == null)
                            {
                                AppResources.MyMainWindow = new BasicWindow();
                                AppResources.MyMainWindow.Show();
                            }
                        }));
                        // The wait happens on this worker thread, leaving the dispatcher free to
                        // render the window being waited for.
                        do
                        {
                            Thread.Sleep(20);
                        }
                        while (!AppResources.MyMainWindow.isRendringComplete);
                        SharedFlags.Instance.IsConnected = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                }
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Result of the last TryConnect. It is set false at the start of TryConnect and true only
        /// at the end of the successful UI step.
        /// </summary>
        [NonSerialized]
        bool connectIt = false;

        /// <summary>
        /// Runs three gates in order: lock the devices, configure the packages, initialize master
        /// and slaves. Any gate returning false leads to Disconnect. After all three pass, the UI
        /// wiring runs synchronously on the dispatcher, so connectIt is final when this returns. A
        /// faulted or aborted service channel is rebuilt before Disconnect, so the unlock call gets
        /// a live proxy.
        /// </summary>
        private void TryConnect()
        {
            connectIt = false;

            try
            {
                if (GetDevicesForUse())
                    if (ConfigurePackages())
                        if (TryInitializationSequence())
                        {

                            // Frees theme color indices before AssignInputsAndPossibleOperations
                            // hands them out again, starting from 0.
                            ThemeManager.Instance.FreeAllIndices();
                            AppResources.MyDispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    // Inputs and operations are assigned first, because validation
                                    // and channel building read AllConnectableInputs and
                                    // AllConnectableOperations, which that call fills.
                                    AssignInputsAndPossibleOperations();
                                    ValidateNonUIData();
                                    ValidateUIData();
                                    GetChannelCollectionsFromListsRunOnUI();
                                    AppResources.MyMainViewModel.MyPauseViewModel.ByPassPauseChecks = true;
                                    AppResources.MyMainViewModel.MyPauseViewModel.IsPaused = false;
                                    AppResources.EnableAll();
                                    Commands.ConnectCmd.OnCanExecuteChanged();
                                    Commands.DisconnectCmd.OnCanExecuteChanged();
                                    AppFlagsAndLocks.AreChangesUnBlocked = true;
                                    SharedFlags.Instance.IsConnected = true;
                                    connectIt = true;
                                }
                                catch (Exception ex)
                                {
                                    ErrorFileStream.Write(this.GetType().Name,
                                        MethodInfo.GetCurrentMethod().Name, ex);
                                }
                            }));
                        }
                        else
                            Disconnect();
                    else
                        Disconnect();
                else
                    Disconnect();
            }
            catch (CommunicationObjectFaultedException)
            {
                // Replaces the failed channel with a new subscription. Errors while doing so are
                // ignored, so Disconnect is still reached.
                try
                {
                    this.DeInitializeService();
                    this.InitializeService();
                }
                catch (Exception) { }
                Disconnect();
            }
            catch (CommunicationObjectAbortedException)
            {
                try
                {
                    this.DeInitializeService();
                    this.InitializeService();
                }
                catch (Exception) { }
                Disconnect();
            }
            catch (Exception)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Captions and messages shown when the device-locking gate fails.
        /// </summary>
        const string ConnectionAbortedCaption = "Connection Aborted";
        const string ConnectionAbortedDevicesAbsentMessage = "Invalid number of devices requested connection.\r\nMake sure atleast one device is marked for connection";


        /// <summary>
        /// Collects the device each package offers for connection; packages that return null are
        /// skipped. With none, it shows a message and returns false. Otherwise it asks the service
        /// to lock them all for this PID, shows the service's error if the lock failed, and returns
        /// the service's verdict.
        /// </summary>
        private bool GetDevicesForUse()
        {
            List<DeviceDetails> availableDevices = new List<DeviceDetails>();
            for (int i = 0; i < MyDevices.Count; i++)
            {
                DeviceDetails info = MyDevices[i].GetDeviceForConnection();
                if (info != null)
                    availableDevices.Add(info);
            }

            if (availableDevices.Count == 0)
            {
                UIResponseBasic.DisplayModalMessageSameThread(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        ConnectionAbortedCaption,
                        ConnectionAbortedDevicesAbsentMessage, MessageBoxButton.OK));
                return false;
            }
            else
            {
                ErrorInfo tempErrorInfo = proxy.LockDevices(availableDevices.ToArray(), PID);
                if (!tempErrorInfo.IsNotFaulted)
                    UIResponseBasic.DisplayModalMessageSameThread(
                        new GeneralItems.Classes.WPFMessageBoxViewModel(
                            ConnectionAbortedCaption,
                            tempErrorInfo.Error, MessageBoxButton.OK));
                return tempErrorInfo.IsNotFaulted;
            }
        }

        /// <summary>
        /// Caption for every failure in ConfigurePackages.
        /// </summary>
        const string DeviceConnectionFailedCaption = "Device Connection Failed";

        /// <summary>
        /// Checks that the activated devices can be synchronized and share one sampling rate. It
        /// asks each activated device to confirm that rate, publishes the confirmed rate through
        /// AppInfo on the UI thread, and then configures every package with it. The first failing
        /// step shows a message and returns false.
        /// </summary>
        private bool ConfigurePackages()
        {
            List<IDeviceIdentifier> identifiers = new List<IDeviceIdentifier>();
            for (int i = 0; i < MyDevices.Count; i++)
            {
                if (MyDevices[i].IsActivated)
                    identifiers.Add(MyDevices[i].MyDeviceIdentifier);
            }

            ResultError synchResult = DeviceCommunicationModule.Synch.SynchPossibilityEvaluator.IsSynchable(identifiers);
            if (!synchResult.IsValid)
            {
                UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        DeviceConnectionFailedCaption,
                        synchResult.Error, MessageBoxButton.OK));
                return false;
            }

            MainViewModelMulti viewModel = AppResources.MyMainViewModel;
            viewModel.BufferedMinSamplingRate = viewModel.CurrentMinSamplingRate;
            viewModel.BufferedMaxSamplingRate = viewModel.CurrentMaxSamplingRate;
            // The rates computed earlier must match exactly; a minimum of 5000 against a maximum
            // of 10000 stops the connection.
            if (viewModel.BufferedMinSamplingRate != viewModel.BufferedMaxSamplingRate)
            {
                UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        DeviceConnectionFailedCaption,
                        "Multiple sampling rates not supported for this version of software", MessageBoxButton.OK));
                return false;
            }

            for (int i = 0; i < MyDevices.Count; i++)
            {
                if (MyDevices[i].IsActivated)
                {
                    // Each activated device receives the rate returned by the previous one, so the
                    // value after the loop comes from the last activated device, and min and max
                    // stay equal throughout.
                    viewModel.BufferedMaxSamplingRate = MyDevices[i].MyCommunicator.GetDataRateFromDevice(viewModel.BufferedMaxSamplingRate);
                    viewModel.BufferedMinSamplingRate = viewModel.BufferedMaxSamplingRate;
                }
            }

            // A negative rate from a device means it could not report one.
            if (viewModel.BufferedMaxSamplingRate < decimal.Zero)
            {
                UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        DeviceConnectionFailedCaption,
                        "Unable to acquire sampling rate from the device", MessageBoxButton.OK));
                return false;
            }

            AppResources.MyDispatcher.Invoke(new Action(() =>
            {
                try
                {
                    AppInfo.SetDataRate(viewModel.BufferedMinSamplingRate, viewModel.BufferedMaxSamplingRate);
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                }
            }));

            // Every package is configured, activated or not, and the first failure stops the loop.
            for (int i = 0; i < MyDevices.Count; i++)
            {
                string configurationError;
                if (!MyDevices[i].Configure(out configurationError, viewModel.BufferedMaxSamplingRate))
                {
                    UIResponseBasic.DisplayModalMessage(
                        new GeneralItems.Classes.WPFMessageBoxViewModel(
                            configurationError, "Device Configuration Failed" + Environment.NewLine + Environment.NewLine + "Device ID = " + MyDevices[i].MyCommunicator.MySrNo, MessageBoxButton.OK));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses as master the connectable device with the highest sync-wave frequency at its
        /// possible rate; ties keep the lower index. Frequencies [2, 5, 5] give master index 1. The
        /// master is initialized first, then each other device as a slave using both the master's
        /// frequency and its own. Finally the master's StartInput starts acquisition, and its
        /// result becomes this method's result.
        /// </summary>
        private bool TryInitializationSequence()
        {
            string error = string.Empty;

            int indexMaster = 0;
            decimal synchWaveKHzMaster = decimal.Zero, tempSynchWave;

            // Distinct package types among the connectable devices, used below to decide each
            // slave's shouldDivide flag.
            List<Type> tempListTypes = new List<Type>();
            MainViewModelMulti viewModel = AppResources.MyMainViewModel;

            if (viewModel.AllConnectableDevices.Count > 0)
            {
                DevPackage firstDevice = viewModel.AllConnectableDevices[0];
                synchWaveKHzMaster = (firstDevice.MyCommunicator).GetSynchWaveKHz(firstDevice.MyPossibleSamplingRate);
                if (!tempListTypes.Contains(firstDevice.GetType()))
                    tempListTypes.Add(firstDevice.GetType());
            }

            // Starts at 1 because device 0 already set the starting master frequency and index.
            for (int i = 1; i < AppResources.MyMainViewModel.AllConnectableDevices.Count; i++)
            {
                var tempInfo = viewModel.AllConnectableDevices[i];
                if (!tempListTypes.Contains(tempInfo.GetType()))
                    tempListTypes.Add(tempInfo.GetType());
                tempSynchWave = tempInfo.MyCommunicator.GetSynchWaveKHz(tempInfo.MyPossibleSamplingRate);
                if (tempSynchWave > synchWaveKHzMaster)
                {
                    synchWaveKHzMaster = tempSynchWave;
                    indexMaster = i;
                }
            }


            if (indexMaster >= 0)
            {
                bool IsToSlave = false;
                if (TryInitializeSequenceForSpecificDevice(
                    out error, indexMaster, true, synchWaveKHzMaster, synchWaveKHzMaster, false))
                {
                    for (int i = 0; i < AppResources.MyMainViewModel.AllConnectableDevices.Count; i++)
                    {
                        if (i != indexMaster)
                        {
                            var tempSlave = viewModel.AllConnectableDevices[i];
                            // shouldDivide is false only when every connectable package has the
                            // same type and this slave is an INTi2_A1 package; in every other case
                            // it is true.
                            IsToSlave = TryInitializeSequenceForSpecificDevice(
                               out error, i, false, synchWaveKHzMaster, tempSlave.MyCommunicator.GetSynchWaveKHz(tempSlave.MyPossibleSamplingRate)
                               , !(tempListTypes.Count == 1 && tempSlave is INTi2_A1_PackageAsync));
                            if (!IsToSlave)
                            {
                                UIResponseBasic.DisplayModalMessage(
                   new GeneralItems.Classes.WPFMessageBoxViewModel(
                       error, "Initialization Sequence Failed To Complete" + Environment.NewLine + Environment.NewLine + "Device ID = " + tempSlave.MyCommunicator.MySrNo, MessageBoxButton.OK));
                                return false;
                            }
                        }
                    }
                    // Only the master is told to start input.
                    return AppResources.MyMainViewModel.AllConnectableDevices[indexMaster].MyCommunicator.StartInput();
                }
                else
                {
                    UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        error, "Initialization Sequence Failed To Complete" + Environment.NewLine + Environment.NewLine + "Device ID = " + AppResources.MyMainViewModel.AllConnectableDevices[indexMaster].MyCommunicator.MySrNo, MessageBoxButton.OK));
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends one device to the master or slave initialization call of its communicator. error
        /// is reset to empty first. The two frequencies and shouldDivide are used only on the slave
        /// path.
        /// </summary>
        private bool TryInitializeSequenceForSpecificDevice(
            out string error, int deviceIndex, bool isMaster, decimal synchWaveKHzMaster, decimal synchWaveKHzSlave, bool shouldDivide)
        {
            ICommunicator communicator = AppResources.MyMainViewModel.AllConnectableDevices[deviceIndex].MyCommunicator;
            error = string.Empty;
            bool IsToMaster = false;
            if (isMaster)
            {
                return communicator.TryInitializationSequenceAsMaster(ref error);
            }
            else
            {
                return communicator.TryInitializationSequenceAsSlave(
                    synchWaveKHzMaster, synchWaveKHzSlave, ref error, shouldDivide);
            }
        }
        
        /// <summary>
        /// Runs on the dispatcher. Collects every activated input from the connectable devices,
        /// gives each a color and a horizontal-axis variant, and gathers their identifiers.
        /// Operations that can be computed from those identifiers are then added and colored. One
        /// running index i is shared by both, so with three active inputs the inputs get colors 0,
        /// 1 and 2 and the first usable operation gets 3.
        /// </summary>
        private void AssignInputsAndPossibleOperations()
        {
            int i = 0;
            List<InputIdentifier> tempInputIdentifiers = new List<InputIdentifier>();
            System.Windows.Media.SolidColorBrush tempSolidColorBrush = null;
            System.Drawing.Color colorforWF = default(System.Drawing.Color);

            for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableDevices.Count; j++)
            {
                DevPackage tempDevInfo = AppResources.MyMainViewModel.AllConnectableDevices[j];
                
                    // Called before the loop adds each activated input to MyActiveInputs and
                    // increments MyActiveInputCount.
                    tempDevInfo.DeAssignActiveInputs();
                    for (int k = 0; k < tempDevInfo.MyInputs.Count; k++)
                    {
                        if (tempDevInfo.MyInputs[k].IsActivated)
                        {
                            Input tempInput = tempDevInfo.MyInputs[k];
                            tempDevInfo.MyActiveInputs.Add(tempInput);
                            tempDevInfo.MyActiveInputCount++;
                            AppResources.MyMainViewModel.AllConnectableInputs.Add(tempInput);
                            tempInput.ColorIndex = i;
                            ThemeManager.Instance.GetColor(
                                out tempSolidColorBrush,
                                out colorforWF, i++);
                            tempInput.AssignedBrush = tempSolidColorBrush;
                            tempInput.MyColorForWF = colorforWF;
                            tempInputIdentifiers.Add(tempDevInfo.MyInputs[k].MyIdentifier);
                            tempInput.MyHABIV
                                = AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.GetVariant(tempInput);
                        }
                    }
            }

            // Runs after every input has its variant, so the spectrum computer and the reference
            // settings see the full set.
            AppResources.MyMainViewModel.MySpectrumComputer.AtConnect(
                AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager);
            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.SetReference();
            AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.SetReferenceBasedParams();

            System.Windows.Media.SolidColorBrush operationBrush = null;
            System.Drawing.Color operationColorForWF = default(System.Drawing.Color);

            for (int j = 0; j < AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; j++)
            {
                Operation tempOperation =
                    AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[j];
                // An operation is added only if its history identifier can be computed from the
                // active input identifiers.
                if (tempOperation.HistoryIdentifier.ComputeUsability(tempInputIdentifiers))
                {
                    tempOperation.RefreshInputMapper();
                    tempOperation.ColorIndex = -1;
                    AppResources.MyMainViewModel.AllConnectableOperations.Add(tempOperation);
                    tempOperation.ColorIndex = i;
                    ThemeManager.Instance.GetColor(
                        out operationBrush,
                        out operationColorForWF, i++);
                    tempOperation.AssignedBrush = operationBrush;
                    tempOperation.MyColorForWF = operationColorForWF;
                }
            }

            // Marks which history items are available for the inputs connected in this session.
            AppResources.MyMainViewModel.MyOperationManager.HistoryItems.ComputeAvailability(tempInputIdentifiers);
        }

        /// <summary>
        /// Validation work for the connected inputs, then the connected operations; called on the
        /// dispatcher just before ValidateUIData.
        /// </summary>
        private void ValidateNonUIData()
        {
            for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableInputs.Count; j++)
                AppResources.MyMainViewModel.AllConnectableInputs[j].BulkValidateRunInBack();

            for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableOperations.Count; j++)
                AppResources.MyMainViewModel.AllConnectableOperations[j].BulkValidateRunInBack();
        }

        /// <summary>
        /// The UI part of validation, in the same order as ValidateNonUIData: inputs before
        /// operations.
        /// </summary>
        private void ValidateUIData()
        {
            for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableInputs.Count; j++)
                AppResources.MyMainViewModel.AllConnectableInputs[j].BulkValidateRunOnUI();

            for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableOperations.Count; j++)
                AppResources.MyMainViewModel.AllConnectableOperations[j].BulkValidateRunOnUI();
        }

        /// <summary>
        /// Copies the connected devices, inputs and operations into the main view model's working
        /// collections and registers their channels. Each device's position is read back through
        /// index i, so MyDevicePackages has to start empty; Disconnect clears it. A single device
        /// gets the default connection index, while several get 1-based indices, so three devices
        /// get 1, 2 and 3.
        /// </summary>
        private void GetChannelCollectionsFromListsRunOnUI()
        {
            for (int i = 0; i < AppResources.MyMainViewModel.AllConnectableDevices.Count; i++)
            {
                AppResources.MyMainViewModel.MyDevicePackages.Add(AppResources.MyMainViewModel.AllConnectableDevices[i]);
                AppResources.MyMainViewModel.MyDevicePackages[i].MyCommunicator.IsRemovingOffset = false;
                if (AppResources.MyMainViewModel.AllConnectableDevices.Count == 1)
                    AppResources.MyMainViewModel.MyDevicePackages[i].AssignConnectionIndex();
                else
                    AppResources.MyMainViewModel.MyDevicePackages[i].AssignConnectionIndex(i + 1);
            }

            for (int i = 0; i < AppResources.MyMainViewModel.AllConnectableInputs.Count; i++)
            {
                Input tempInput = AppResources.MyMainViewModel.AllConnectableInputs[i];
                AppResources.MyMainViewModel.MyInputs.Add(tempInput);
                AppResources.MyMainViewModel.MyChannelManager.AddChannel(tempInput);
            }

            // Uncomputable operations are removed before operation channels are added, so only
            // computable operations get channels.
            AppResources.MyMainViewModel.MyDualChannelMeasurementManager.Connect(AppResources.MyMainViewModel.MyInputs);
            AppResources.MyMainViewModel.MyOperationManager.RemoveUnComputables();
            for (int i = 0; i < AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
                AppResources.MyMainViewModel.MyChannelManager.AddChannel(AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i]);

            // Triggers, logging sources and measurement sizes are refreshed last, once the inputs
            // and channels are in place.
            AppResources.MyMainViewModel.MyTriggerManager.UpdateForNewInputs();
            AppResources.MyMainViewModel.MyLoggingManager.MySettings.UpdateInputSources();
            AppResources.MyMainViewModel.MyDisplayMeasurementsManager.ChangeMeasurementSize();
        }

        /// <summary>
        /// Disconnect path. It clears the connected flag and sets both report events before waiting
        /// for LockChanges. Then, under that lock, it shows a busy window, switches the buffered
        /// mode to Closing, and runs Disconnect.
        /// </summary>
        void DisconnectRunOnAsync()
        {
            SharedFlags.Instance.IsConnected = false;
            AppFlagsAndLocks.ReportAutoSetInternalEvent.Set();
            AppFlagsAndLocks.ReportAnalyzeInternalEvent.Set();
            lock(BasicFlagsAndLocks.LockChanges)
            {
                AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Disconnecting.................";
                AppResources.MyMainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                AppInfo.BufferedMode = OperationalModeType.Closing;
                Disconnect();
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Tears down a session in two phases. The first disables the UI, stops devices, clears
        /// lists, releases inputs and operations, clears colors and does the UI-side cleanup on the
        /// dispatcher; any exception there is logged and ends that phase. The second asks the
        /// service to unlock this PID's devices. A missing proxy, a stopped service or a faulted
        /// channel gives the service-not-responding message, while any other error shows its own
        /// text.
        /// </summary>
        void Disconnect()
        {
            try
            {
                SharedFlags.Instance.IsConnected = false;

                // The UI is disabled first so nothing uses the session while it is being torn
                // down.
                AppResources.DisableAll();

                DisconnectDevices();

                ClearAllLists();

                BulkReleaseRunInBack();

                ThemeManager.Instance.ClearAssignedAll();

                // Invoke waits for the UI-side release and clearing, so the trigger and logging
                // refresh below sees empty input collections.
                AppResources.MyDispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        BulkRekeaseRunOnUI();

                        ClearAllCollections();

                        Commands.ConnectCmd.OnCanExecuteChanged();
                        Commands.DisconnectCmd.OnCanExecuteChanged();
                    }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                    }
                }), DispatcherPriority.Normal);

                AppResources.MyMainViewModel.MyLoggingManager.MySettings.UpdateInputSources();

                AppResources.MyMainViewModel.MyTriggerManager.UpdateForNewInputs();
                AppResources.MyMainViewModel.MyHorizontalAxisBasedInputVariantsManager.ClearVariants();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name,
                    MethodInfo.GetCurrentMethod().Name, ex);
            }

            // Set when the service cannot be reached, so that one service message is shown after
            // the try.
            bool IscommunicationIssueArose = false;
            try
            {
                if (proxy != null && LocalServiceClient.IsServiceRunning())
                    proxy.UnLockAllDevices(PID);
                else
                    IscommunicationIssueArose = true;
            }
            catch (CommunicationObjectFaultedException)
            {
                IscommunicationIssueArose = true;
            }
            catch (CommunicationObjectAbortedException)
            {
                IscommunicationIssueArose = true;
            }
            catch (Exception exc)
            {
                UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        "Connection Error",
                        exc.Message,
                        MessageBoxButton.OK));
            }

            if (IscommunicationIssueArose)
                UIResponseBasic.DisplayModalMessage(
                    new GeneralItems.Classes.WPFMessageBoxViewModel(
                        "Connection Error",
                        ServiceNotRespondingError,
                        MessageBoxButton.OK));
        }




        /// <summary>
        /// Stops and disconnects every package in MyDevices. A StopDevice failure is logged so that
        /// Disconnect is still tried, but an exception from Disconnect leaves the loop and goes to
        /// the caller's handler.
        /// </summary>
        private void DisconnectDevices()
        {
            for (int i = 0; i < MyDevices.Count; i++)
            {
                try
                {
                    MyDevices[i].MyCommunicator.StopDevice();
                }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name,
                        MethodInfo.GetCurrentMethod().Name, ex);
                }

                MyDevices[i].MyCommunicator.Disconnect();
            }
        }

        /// <summary>
        /// Releases the connected inputs and then the present operations; BulkRekeaseRunOnUI does
        /// the matching UI release on the dispatcher.
        /// </summary>
        private void BulkReleaseRunInBack()
        {
            for (int j = 0; j < AppResources.MyMainViewModel.MyInputs.Count; j++)
                AppResources.MyMainViewModel.MyInputs[j].BulkReleaseRunInBack();

            for (int j = 0; j < AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; j++)
                AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[j].BulkReleaseRunInBack();
        }

        private void BulkRekeaseRunOnUI()
        {
            for (int j = 0; j < AppResources.MyMainViewModel.MyInputs.Count; j++)
                AppResources.MyMainViewModel.MyInputs[j].BulkReleaseRunOnUI();

            for (int j = 0; j < AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; j++)
                AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[j].BulkReleaseRunOnUI();
        }

        /// <summary>
        /// Empties the lists that TryConnect filled for this session, before the dispatcher step
        /// clears the UI collections.
        /// </summary>
        private void ClearAllLists()
        {
            AppResources.MyMainViewModel.AllConnectableDevices.Clear();
            AppResources.MyMainViewModel.AllConnectableInputs.Clear();
            AppResources.MyMainViewModel.AllConnectableOperations.Clear();
        }

        /// <summary>
        /// Runs on the dispatcher. It empties the data of both shared scopes, unassigns active
        /// inputs, removes measurements from every input and operation, then clears the main view
        /// model's device, input and measurement collections and tells the spectrum, dual-channel
        /// and channel managers that the session has ended.
        /// </summary>
        void ClearAllCollections()
        {
            for (int i = 0; i < AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels.Count; i++)
            {
                AppResources.MyMainViewModel.MySharedSpatialScope.MyScope.Channels[i].Data.Clear();
            }

            for (int i = 0; i < AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.Channels.Count; i++)
            {
                AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.Channels[i].Data.Clear();
            }

            for (int i = 0; i < MyDevices.Count; i++)
            {
                DevPackage tempDevPackage = MyDevices[i];
                tempDevPackage.DeAssignActiveInputs();
                for (int j = 0; j < tempDevPackage.MyInputs.Count; j++)
                {
                    tempDevPackage.MyInputs[j].RemoveMeasurementsRunInBack();
                }
            }

            for (int i = 0; i < AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations.Count; i++)
            {
                AppResources.MyMainViewModel.MyOperationManager.AppliedOperationItems.PresentOperations[i].RemoveMeasurementsRunInBack();
            }

            AppResources.MyMainViewModel.MyDevicePackages.Clear();
            AppResources.MyMainViewModel.MyInputs.Clear();
            AppResources.MyMainViewModel.MySpectrumComputer.AtDisconnect();
            AppResources.MyMainViewModel.MyDualChannelMeasurementManager.Disconnect();
            AppResources.MyMainViewModel.MyChannelManager.Disconnect();
            AppResources.MyMainViewModel.MyMeasurements.Clear();
        }

        #endregion

        public void StartThread()
        {

        }

        #region Firmware Update

        /// <summary>
        /// Command behind manual firmware updates, created in the constructor through
        /// InitializeFirmwareUpdateCmd.
        /// </summary>
        [NonSerialized]
        private DelegateCommandManual<object> _ManualFirmwareUpdateCmd;
        public DelegateCommandManual<object> ManualFirmwareUpdateCmd
        {
            get
            {
                return _ManualFirmwareUpdateCmd;
            }
            set
            {
                _ManualFirmwareUpdateCmd = value;
            }
        }


        /// <summary>
        /// Selected item for a firmware update. It can hold a connectable DevPackage or a
        /// DeviceDetails from one of the other lists. Change is tested by reference, so selecting
        /// the same object again raises no notification.
        /// </summary>
        [NonSerialized]
        private object _MySelectedFUDevice;
        public object MySelectedFUDevice
        {
            get { return _MySelectedFUDevice; }
            set
            {
                if (_MySelectedFUDevice != value)
                {
                    _MySelectedFUDevice = value;
                    OnPropertyChanged("MySelectedFUDevice");
                }
            }
        }



        void InitializeFirmwareUpdateCmd()
        {
            ManualFirmwareUpdateCmd = new DelegateCommandManual<object>(ManualFirmwareUpdateCmd_Execute);
        }

        /// <summary>
        /// Turns the selection into DeviceDetails on the calling thread before the task starts, so
        /// a later selection change does not affect a running update. A null selection, or one of
        /// any other type, reaches UpdateFirmware as null and shows the no-device message. Work is
        /// counted in MyQueuedChangesCounter just as in ChangeAsync.
        /// </summary>
        private void ManualFirmwareUpdateCmd_Execute(object obj)
        {
            DeviceDetails device = null;
            if (MySelectedFUDevice == null)
                device = null;
            else if (MySelectedFUDevice is DevPackage)
                device = (MySelectedFUDevice as DevPackage).ReleventDeviceInfo;
            else if (MySelectedFUDevice is DeviceDetails)
                device = (MySelectedFUDevice as DeviceDetails);

            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    UpdateFirmware(device);
                }
                catch (TaskCanceledException) { }
                catch (Exception ex)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);
                    // Any failure not handled inside UpdateFirmware is logged and shown under the
                    // update-failed caption.
                    UIResponseBasic.DisplayModalMessage(
                        new GeneralItems.Classes.WPFMessageBoxViewModel(
                            UpdateErrorCaption,
                            ex.Message, MessageBoxButton.OK));
                    return;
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

        const string UpdateErrorCaption = "Firmware update failed";
        /// <summary>
        /// Refuses when no device is selected or when the service is stopped or not subscribed.
        /// Otherwise it asks the service to force a firmware update for the device under this PID.
        /// An error reported by the service is shown, and a faulted or aborted channel shows the
        /// service-not-responding message. Other exceptions go to the task's handler in
        /// ManualFirmwareUpdateCmd_Execute.
        /// </summary>
        private void UpdateFirmware(DeviceDetails device)
        {
            if (device == null)
            {
                UIResponseBasic.DisplayModalMessage(
                    new WPFMessageBoxViewModel(
                        UpdateErrorCaption,
                        NoDeviceSelectedText, MessageBoxButton.OK));
                return;
            }

            if (!LocalServiceClient.IsServiceRunning() || proxy == null)
            {
                UIResponseBasic.DisplayModalMessage(
                    new WPFMessageBoxViewModel(
                        UpdateErrorCaption,
                        ServiceNotRespondingError,
                        MessageBoxButton.OK));
                return;
            }

            try
            {
                ErrorInfo tempInfo = proxy.ForceFirmwareUpdateForDevice(device, PID);
                if(!tempInfo.IsNotFaulted)
                {
                    UIResponseBasic.DisplayModalMessage(
                        new WPFMessageBoxViewModel(
                            UpdateErrorCaption,
                            tempInfo.Error, MessageBoxButton.OK));
                    return;
                }                
            }
            catch (CommunicationObjectFaultedException)
            {
                UIResponseBasic.DisplayModalMessage(
                    new WPFMessageBoxViewModel(
                        UpdateErrorCaption,
                        ServiceNotRespondingError,
                        MessageBoxButton.OK));
            }
            catch (CommunicationObjectAbortedException)
            {
                UIResponseBasic.DisplayModalMessage(
                    new WPFMessageBoxViewModel(
                        UpdateErrorCaption,
                        ServiceNotRespondingError,
                        MessageBoxButton.OK));
            }
        }

        const string NoDeviceSelectedText = "No Device Selected!";

        #endregion


        /// <summary>
        /// Parameterless delegate used to post OpenDemoFileDialogRunOnUI to the dispatcher with
        /// BeginInvoke.
        /// </summary>
        private delegate void EmptyDelegate();
    }
}
