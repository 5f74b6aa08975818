using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.Selector;
using GeneralItems.Classes;
using Online.ApplicationWide;
using Online.DevicesManager;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide;
using SharedOnlineAndViewer.DeviceWide.INT_DAQ;

namespace Online.DeviceWide.INT_DAQ
{
    /// <summary>
    /// The INT-DAQ probe: one DAQ input per input of the probe, read through the communicator the
    /// driver library opens at the probe's path.
    /// </summary>
    [Serializable]
    public class INT_DAQ_PackageAsync : DevPackage
    {
        [NonSerialized]
        static private string shortName = "DAQ";

        public INT_DAQ_PackageAsync(AppResources myAppResources, DeviceDetails representation)
        {
            this.myAppResources = myAppResources;

            ReleventDeviceInfo = representation;

            this.MyPath = representation.Settings.Path;

            SolutionWideEnums.Device.DeviceType type = SolutionWideEnums.Device.DeviceType.INTEGRATED_DAQ__VERSION_A1P0;

            MyName = GeneralItems.Enums.EnumHandler.GetEnumDescription(type);

            MyShortName = shortName;

            MyDevResources = new DevResources();
            MyDevResources.MyDeviceName = MyName;
            MyDevResources.MyDevPackage = this;
            MyInfo = new INT_DAQ_Info();
            MyDevResources.MyInfo = MyInfo;

            MyDataAndIndexers = new INT_DAQ_DataAndIndexers(MyInfo);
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

            MyCommunicator = Selector.GetDeviceCommunicator(MyDeviceIdentifier, this, MyDataAndIndexers);

            MyDevResources.MyCommunicator = MyCommunicator;
            ID = representation.Settings.SrNo;

            for (int i = 0; i < MyInfo.NoOfInputs; i++)
                MyInputs.Add(new DAQ_Input(myAppResources, this, i, MyCommunicator.MySrNo));

            for (int i = 0; i < MyInputs.Count; i++)
                MyInputs[i].IsActivated = true;
            IsActivated = true;

            Initialize();

            InitializeSerializationSetter();
        }

        public override bool Configure(out string error, decimal samplingRate = -1)
        {
            error = string.Empty;
            if (!CheckStatus())
            {
                IsRequiredInCurrentRun = false;
                return true;
            }

            IsRequiredInCurrentRun = base.Configure(out error, samplingRate);

            if (IsRequiredInCurrentRun)
                AppResources.MyMainViewModel.AllConnectableDevices.Add(this);

            return IsRequiredInCurrentRun;
        }

        void InitializeSerializationSetter()
        {
            string _sr = MyCommunicator.MySrNo;
            for (int i = _sr.Length - 1; i > -1; i--)
            {
                if (!Char.IsLetterOrDigit(_sr[i]))
                    _sr = _sr.Remove(i, 1);
            }

            nameForSettingsLoad += "INT_DAQ_" + _sr;
        }

        public override object DeSerialize(Type t, IFormatter f)
        {
            IFormatter _formatter = new BinaryFormatter();
            try
            {
                INT_DAQ_PackageAsync _obj = (INT_DAQ_PackageAsync)base.DeSerialize(typeof(INT_DAQ_PackageAsync), _formatter);

                if (_obj != null)
                {
                    IsActivated = _obj.IsActivated;
                    for (int i = 0; i < MyInputs.Count; i++)
                        MyInputs[i].DeSerialize(_obj.MyInputs[i]);

                    OffsetTracker = _obj.offsetTracker;
                    MyCommunicator.OffsetTrack = _obj.offsetTracker;
                }
                else
                {
                    IsActivated = true;
                    for (int i = 0; i < MyInputs.Count; i++)
                        MyInputs[i].DeSerialize(null);
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc);
            }

            return null;
        }
    }

    public class INT_DAQ_DataAndIndexers : DevDataAndIndexrers
    {
        public INT_DAQ_DataAndIndexers(DevInfo info)
        {
            this.InputsData = new double[info.NoOfInputs][];
        }
    }
}
