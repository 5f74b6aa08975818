 /*
  * Builds a two-input integrated-interface package on top of the shared device package base. The
  * constructor wires the device details, info, data buffers, communicator and inputs, then
  * activates them and adds one internal operation. Initialize runs next, and the settings-file
  * name is set last from the communicator's serial. A background loop reads pending reports
  * whenever it is signalled through the base read handles. Configure and DeSerialize extend the
  * base versions with the communicator input count, the connectable-device list and restoring the
  * saved inputs, internal operation and offset tracker.
  */
 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DeviceCommunicationModule.EventArguments;
using Online.ApplicationWide;
using Online.Inputs;
using SharedOnlineAndViewer.DeviceWide.INTi2_A1;
using SolutionWideEnums.Device;
using GeneralItems.Classes;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.Selector;
using GeneralItems.Classes.Operations;
using Online.Operations;
using GeneralItems.Enums;
using SharedOnlineAndViewer.DeviceWide;
using Online.Helpers;
using Online.DevicesManager;
using Online.Singleton;
using DeviceCommunicationModule.HelperInterfaces.Devices;
namespace Online.DeviceWide.INTi2_A1
{
    [Serializable]
    public class INTi2_A1_PackageAsync : DevPackage
    {
        [NonSerialized]
        IINTi2_A1_Communicator communicator;
        [NonSerialized]
        private Int16 result1;
         [NonSerialized]
        static private string shortName="i2";



         InternalOperationViewModel _ThirdPhase;
         public InternalOperationViewModel ThirdPhase {
             get { return _ThirdPhase; }
             set { if (_ThirdPhase != value) _ThirdPhase = value;
             OnPropertyChanged("ThirdPhase");
             }
         }

         /// <summary>
         /// Order matters here. MyInfo must exist before the data buffers and Initialize, which
         /// size from it. ID is set after MyCommunicator so the serial reaches the communicator.
         /// InitializeSerializationSetter runs last because it reads the communicator's serial.
         /// </summary>
         public INTi2_A1_PackageAsync(AppResources myAppResources, DeviceDetails representation)
         {


             this.myAppResources = myAppResources;
          
             ReleventDeviceInfo = representation;

             this.MyPath = representation.Settings.Path;

             SolutionWideEnums.Device.DeviceType type = SolutionWideEnums.Device.DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0;


             MyName = GeneralItems.Enums.EnumHandler.GetEnumDescription(type);   

             MyShortName = shortName;            

             MyDevResources = new DevResources();
             MyDevResources.MyDeviceName = MyName;
             MyDevResources.MyDevPackage = this;
             MyInfo = new INTi2_A1_Info();
             MyDevResources.MyInfo =MyInfo;

             MyDataAndIndexers = new INTi2_A1_DataAndIndexers(MyInfo);
             MyDevResources.MyDataAndIndexers = MyDataAndIndexers;

             MyInputs = new ObservableCollection<Input>();

             MyDevResources.MyInputs = MyInputs;
             MyType = SolutionWideEnums.Device.DeviceType.INTEGRATED_INTERFACE_II__VERSION_A1P0;

             MyDeviceIdentifier = new DeviceIdentifier()
             {
                 BootLoaderVersion = representation.Settings.BootLoaderVersion,
                 FirmwareVersion = representation.Settings.FirmwareVersion,
                 HardwareVersion = representation.Settings.HardwareVersion,
                 Path = representation.Settings.Path,
                 SrNo = representation.Settings.SrNo,
                 Type= type
             };

             // The selector picks the communicator for this identifier; the typed cast below
             // exposes the members specific to this device.
             MyCommunicator =  Selector.GetDeviceCommunicator(MyDeviceIdentifier, this, MyDataAndIndexers);

            
             communicator = MyCommunicator as IINTi2_A1_Communicator;

             MyDevResources.MyCommunicator = MyCommunicator;
             ID = representation.Settings.SrNo;
             

             MyInputs.Add(new INTi2_A1_Input(myAppResources, this, 0, MyCommunicator.MySrNo));
             MyInputs.Add(new INTi2_A1_Input(myAppResources, this, 1, MyCommunicator.MySrNo));                


             communicator.InitializeIInputs(this);

             // Unsubscribing before subscribing keeps the handler from being attached twice.
             communicator.DataMissedEvent -= new EventHandler<DataMissedInfoAtReadEventArgs>(communicator_DataMissedEvent);
             communicator.DataMissedEvent += new EventHandler<DataMissedInfoAtReadEventArgs>(communicator_DataMissedEvent);

             MyInputs[0].IsActivated = true;
             MyInputs[1].IsActivated = true;
             // Setting IsActivated here also asks the hardware settings to recompute data rates,
             // because the value changes from false.
             IsActivated = true;


             //Other operations
             List<Operator> _ThirdPhaseOperators = new List<Operator>();
             Operator _EqualToZero = new Operator()
             {
                 MyOperand1 = new Operand()
                 {
                     MyType = OperandType.MyValue,
                     MyValue=0
                 },
                 MyOperationType = OperationTypes.EqualTo,
                 ResultIndex = 0
             };

             Operator _ModulusOf = new Operator()
             {
                 MyOperand1 = new Operand()
                 {
                     MyType = OperandType.MyResult,                   
                     MyValue=0
                 },
                 MyOperand2 = new Operand()
                 {
                     MyType=OperandType.MyValue,
                     MyValue=1
                 },
                 MyOperationType = OperationTypes.Modulus,
                 ResultIndex = 0
             };

             _ThirdPhaseOperators.Add(_EqualToZero);
             _ThirdPhaseOperators.Add(_ModulusOf);

             ThirdPhase = new InternalOperationViewModel();
             // The internal operation's history expression refers to MyInputs, which is why both
             // inputs are created before this point.
             ThirdPhase.HistoryIdentifier = new HistoryOperationViewModel("<O3>(<I0>)-<I1>", _ThirdPhaseOperators, MyInputs);

             if(ThirdPhase!=null)
             InternalOperations.Add(ThirdPhase);

         

             Add3rdPhaseCmd = new DelegateCommandManual<object>(Add3rdPhaseCmd_Execute, Add3rdPhaseCmd_CanExecute);

             Initialize();

             InitializeSerializationSetter();
         }

         /// <summary>
         /// Marks data as missed and sets the refresh flags for spatial, analysis and auto-set
         /// inputs. It then reports the gap as count × sample period × 1000 in ms, e.g. 250 at
         /// 125000 S/sec is 250 × 0.000008 × 1000 = 2.000 ms.
         /// </summary>
         void communicator_DataMissedEvent(object sender, DataMissedInfoAtReadEventArgs e)
         {
             DataPacketsInfo.Instance.DataMissed = true;
             AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
             
             AppFlagsAndLocks.IsSpatialInputActiveRefreshed = true;
             AppFlagsAndLocks.IsAnalysisInputActiveRefreshed = true;
             AppFlagsAndLocks.IsAutoSetInputActiveRefreshed = true;
             AppResources.MyMainViewModel.MyStatusBar.MyMessage = String.Format("Data for {0} ms skipped due to CPU usage limitations", ((e.data.missedBytesCount) * DoubleBufferedDataPeriod * 1000).ToString("F3"));
         }
                


        
        Task<int> ReadReportsAsync() 
        {
            return communicator.ReadPendingReportsAsync();          
        }



         /// <summary>
         /// Runs until the application closes. Each pass waits for WaitHandleReadStart, reads the
         /// pending reports, then sets WaitHandleReadEnd. A thread abort is reset so the loop
         /// survives it, other errors are logged, and IsAbortRequired is true only during the read.
         /// </summary>
         void GetDataThread(object obj)
         {
             while (!AppFlagsAndLocks.IsAppClosing)
             {

                 WaitHandleReadStart.WaitOne();               
                 IsAbortRequired = true;

                 try
                 {               
                     communicator.ReadPendingReports();
                 }
                 catch (ThreadAbortException)
                 {
                     Thread.ResetAbort();
                 }
                 catch (Exception exc)
                 {
                     ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc);
                 }
                 IsAbortRequired = false;
                 WaitHandleReadEnd.Set();
             }
         }

         /// <summary>
         /// With no active input the device is left out of the run and the result is still success.
         /// Otherwise the communicator gets the active-input count before the base Configure runs,
         /// and a successful device is added to the connectable-device list.
         /// </summary>
         public override bool Configure(out string error,decimal samplingRate=-1)
         {
             error = string.Empty;
             if (!CheckStatus())
             {
                 IsRequiredInCurrentRun = false;
                 return true;
             }

             communicator.NoOfInputs = CheckAvailableChannels();

            
             IsRequiredInCurrentRun=base.Configure(out error,samplingRate);

             if(IsRequiredInCurrentRun)
             AppResources.MyMainViewModel.AllConnectableDevices.Add(this);

             return IsRequiredInCurrentRun;
         }


         /// <summary>
         /// Removes every character that is not a letter or digit, walking backwards so each
         /// removal leaves unvisited indices unchanged. For example, "AB-12/3" becomes "AB123",
         /// which gives the suffix "INTi2_A1_AB123".
         /// </summary>
         void InitializeSerializationSetter()
         {
             string _sr = communicator.MySrNo;
             for (int i = _sr.Length - 1; i > -1; i--)
             {
                 if (!Char.IsLetterOrDigit(_sr[i]))
                     _sr = _sr.Remove(i, 1);

             }

             nameForSettingsLoad += "INTi2_A1_" + _sr;
         }

         /// <summary>
         /// The passed type and formatter are ignored; the base loads an INTi2_A1_PackageAsync with
         /// a new BinaryFormatter. Loaded settings are copied onto this instance: activation, each
         /// input by index, the third phase and the offset tracker, which also goes to the
         /// communicator. With nothing loaded, the device is activated and the inputs and third
         /// phase are reset with null. The return value is null in every case.
         /// </summary>
         public override object DeSerialize(Type t, IFormatter f)
         {
             IFormatter _formatter = new BinaryFormatter();
             try
             {

                 INTi2_A1_PackageAsync _obj = (INTi2_A1_PackageAsync)base.DeSerialize(typeof(INTi2_A1_PackageAsync), _formatter);

                 if (_obj != null)
                 {
                     IsActivated = _obj.IsActivated;
                     for (int i = 0; i < MyInputs.Count; i++)
                         MyInputs[i].DeSerialize(_obj.MyInputs[i]);

                     ThirdPhase.Deserialize(_obj.ThirdPhase);
                     OffsetTracker = _obj.offsetTracker;
                     MyCommunicator.OffsetTrack = _obj.offsetTracker;
                 }
                 else
                 {
                     IsActivated = true;
                     for (int i = 0; i < MyInputs.Count; i++)
                         MyInputs[i].DeSerialize(null);


                     ThirdPhase.Deserialize(null);
                 }
             }
             catch (Exception exc)
             {
                 ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc);
             }

             return null;
         }




         #region Add3rdPhaseCmd



         [NonSerialized]
         DelegateCommandManual<object> _Add3rdPhaseCmd;
         public DelegateCommandManual<object> Add3rdPhaseCmd { 
             get { return _Add3rdPhaseCmd; }
             set { _Add3rdPhaseCmd = value; }
         }

         
         /// <summary>
         /// Always enabled.
         /// </summary>
         bool Add3rdPhaseCmd_CanExecute(object obj)
         {

             return true;
         }

         void Add3rdPhaseCmd_Execute(object obj)
         {

         }

         #endregion
    }

    public class INTi2_A1_DataAndIndexers:DevDataAndIndexrers
    {
        /// <summary>
        /// Makes one slot per device input; the inner arrays are not allocated here.
        /// </summary>
        public INTi2_A1_DataAndIndexers(DevInfo info)
        {
            this.InputsData = new double[info.NoOfInputs][];
        }
    }

  

  
}
