/*
 * Builds a probe package from the service's DeviceDetails: the settings become a device
 * identifier, the driver library's Selector opens a communicator for it, and the subclass then
 * creates one input per input the info reports. Configure adds the package to the connectable
 * devices only when it is needed in this run. DeSerialize reads the saved copy under a settings
 * name made from the prefix and the serial number, then applies its activation, inputs and offset
 * tracker to this instance. A missed-data event from the communicator raises the displays' refresh
 * flags and shows the skipped time in the status bar.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DeviceCommunicationModule.EventArguments;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.HelperInterfaces.Devices;
using DeviceCommunicationModule.Selector;
using GeneralItems.Classes;
using Online.ApplicationWide;
using Online.DeviceWide.PEController;
using Online.DevicesManager;
using Online.Inputs;
using Online.Singleton;
using SharedOnlineAndViewer.DeviceWide;

namespace Online.DeviceWide
{
    /// <summary>
    /// A probe whose inputs are all of one kind and that has no operations of its own (the INT-DAQ,
    /// the INT-Bridge and the PE controller): one input per input of the probe, read through the
    /// communicator the driver library opens at the probe's path.
    /// </summary>
    [Serializable]
    public abstract class ProbePackageAsync : DevPackage
    {
        /// <summary>
        /// The steps below run in this order because later ones read what earlier ones set: the
        /// info, then the data and indexers, then the communicator, then the inputs.
        /// </summary>
        protected ProbePackageAsync(AppResources myAppResources, DeviceDetails representation,
            SolutionWideEnums.Device.DeviceType type, string shortName, DevInfo info, string settingsPrefix)
        {
            this.myAppResources = myAppResources;

            ReleventDeviceInfo = representation;

            this.MyPath = representation.Settings.Path;

            // The display name is the description attribute of the device type's enum value.
            MyName = GeneralItems.Enums.EnumHandler.GetEnumDescription(type);

            MyShortName = shortName;

            MyDevResources = new DevResources();
            MyDevResources.MyDeviceName = MyName;
            MyDevResources.MyDevPackage = this;
            MyInfo = info;
            MyDevResources.MyInfo = MyInfo;

            // This is built from the info, so it must come after the info is set; the Selector
            // below receives it.
            MyDataAndIndexers = new PEController_DataAndIndexers(MyInfo);
            MyDevResources.MyDataAndIndexers = MyDataAndIndexers;

            MyInputs = new ObservableCollection<Input>();

            MyDevResources.MyInputs = MyInputs;
            MyType = type;

            MyDeviceIdentifier = new DeviceIdentifier()
            {
                BootLoaderVersion = representation.Settings.BootLoaderVersion,
                FirmwareVersion = representation.Settings.FirmwareVersion,
                HardwareVersion = representation.Settings.HardwareVersion,
                Path = representation.Settings.Path,
                SrNo = representation.Settings.SrNo,
                Type = type
            };

            // The communicator is made before the inputs, because each new input takes its serial
            // number from it.
            MyCommunicator = Selector.GetDeviceCommunicator(MyDeviceIdentifier, this, MyDataAndIndexers);

            MyDevResources.MyCommunicator = MyCommunicator;
            ID = representation.Settings.SrNo;

            (MyCommunicator as IINTi2_A1_Communicator).DataMissedEvent += new EventHandler<DataMissedInfoAtReadEventArgs>(communicator_DataMissedEvent);

            // NewInput runs inside the base constructor, before any subclass constructor body; the
            // subclasses shown leave their bodies empty.
            for (int i = 0; i < MyInfo.NoOfInputs; i++)
                MyInputs.Add(NewInput(myAppResources, i));

            // Every input and the package start activated; a saved state can change this later in
            // DeSerialize.
            for (int i = 0; i < MyInputs.Count; i++)
                MyInputs[i].IsActivated = true;
            IsActivated = true;

            // Runs only once the inputs exist and are activated.
            Initialize();

            InitializeSerializationSetter(settingsPrefix);
        }

        protected abstract Input NewInput(AppResources myAppResources, int inputNo);

        void communicator_DataMissedEvent(object sender, DataMissedInfoAtReadEventArgs e)
        {
            DataPacketsInfo.Instance.DataMissed = true;
            AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
            AppFlagsAndLocks.IsAnalysisInputActiveRefreshed = true;
            AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = true;
            // The skipped time is the missed count times DoubleBufferedDataPeriod times 1000, with
            // three decimals; for example, 50 times 0.0001 times 1000 shows "5.000" ms.
            AppResources.MyMainViewModel.MyStatusBar.MyMessage = String.Format("Data for {0} ms skipped due to CPU usage limitations", ((e.data.missedBytesCount) * DoubleBufferedDataPeriod * 1000).ToString("F3"));
        }

        public override bool Configure(out string error, decimal samplingRate = -1)
        {
            error = string.Empty;
            // A probe whose status check fails is left out of the run, but Configure still returns
            // true with an empty error.
            if (!CheckStatus())
            {
                IsRequiredInCurrentRun = false;
                return true;
            }

            IsRequiredInCurrentRun = base.Configure(out error, samplingRate);

            // Only a probe that the base Configure accepted for this run joins
            // AllConnectableDevices.
            if (IsRequiredInCurrentRun)
                AppResources.MyMainViewModel.AllConnectableDevices.Add(this);

            return IsRequiredInCurrentRun;
        }

        void InitializeSerializationSetter(string settingsPrefix)
        {
            string _sr = MyCommunicator.MySrNo;
            // The loop walks backwards so that removing a character does not shift any index still
            // to be visited; for example, "AB-12 3" becomes "AB123".
            for (int i = _sr.Length - 1; i > -1; i--)
            {
                if (!Char.IsLetterOrDigit(_sr[i]))
                    _sr = _sr.Remove(i, 1);
            }

            // The name is appended to whatever nameForSettingsLoad already holds; for example, the
            // prefix "INT_DAQ_" and serial "AB123" add "INT_DAQ_AB123".
            nameForSettingsLoad += settingsPrefix + _sr;
        }

        /// <summary>
        /// The saved copy is read with a new BinaryFormatter and this object's runtime type, and
        /// its state is copied onto this instance; the method itself returns null.
        /// </summary>
        public override object DeSerialize(Type t, IFormatter f)
        {
            IFormatter _formatter = new BinaryFormatter();
            try
            {
                ProbePackageAsync _obj = (ProbePackageAsync)base.DeSerialize(GetType(), _formatter);

                if (_obj != null)
                {
                    IsActivated = _obj.IsActivated;
                    // Saved inputs are matched to the current inputs by index.
                    for (int i = 0; i < MyInputs.Count; i++)
                        MyInputs[i].DeSerialize(_obj.MyInputs[i]);

                    // The package and its communicator are given the same offset tracker, so the
                    // two agree.
                    OffsetTracker = _obj.offsetTracker;
                    MyCommunicator.OffsetTrack = _obj.offsetTracker;
                }
                else
                {
                    // With no saved copy, the package is activated and each input applies its own
                    // defaults through a null source.
                    IsActivated = true;
                    for (int i = 0; i < MyInputs.Count; i++)
                        MyInputs[i].DeSerialize(null);
                }
            }
            catch (Exception exc)
            {
                // A failure is logged to the error file, and any state already copied before it is
                // kept.
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc);
            }

            return null;
        }
    }
}
