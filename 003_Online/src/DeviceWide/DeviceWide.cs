 /*
  * Holds the shared state and logic of one acquisition device package: its inputs, sampling-rate
  * settings, communicator link and saved settings. Derived packages build MyInfo, MyCommunicator
  * and MyInputs, then call Initialize, which fills DataRates and selects a default required rate.
  * Changes to activation or required rate ask the hardware settings to recompute data rates, which
  * in turn use SetPossibleSamplingRate and Configure. Serialize and DeSerialize share one named
  * mutex and file, keyed by nameForSettingsLoad, so only fields without [NonSerialized] (inputs,
  * activation, offset tracker, data rates, type) persist.
  */
 using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Permissions;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GeneralItems.Classes;
using DeviceCommunicationModule.HelperInterfaces;
using Online.ApplicationWide;
using Online.Inputs;
using Online.Operations;
using SharedOnlineAndViewer.DeviceWide;
using SolutionWideEnums.Device;
using Online.Helpers;
using Online.DevicesManager;
using DeviceCommunicationModule.HelperClasses;
using Online.Singleton;
using System.IO;

namespace Online.DeviceWide
{
    /// <summary>
    /// Abstract base for device packages; only fields without [NonSerialized] are written to the
    /// settings file.
    /// </summary>
    [Serializable]
    public abstract class DevPackage:BindableBase,IDisposable,IInputProvider
    {

        [NonSerialized]
        protected AppResources myAppResources;
        [NonSerialized]
        public static long maxDataRate;

        [NonSerialized]
        protected Thread readDeviceThread;
        /// <summary>
        /// First and smallest entry of DataRates; each further entry doubles it.
        /// </summary>
        [NonSerialized]
        const decimal baseDataRate = 125000.0m;
        [NonSerialized]
        protected bool isDisposed = false;
        [NonSerialized]
        protected long newReportIndex = 0;
        [NonSerialized]
        protected long lastReportIndex = 0;

        [NonSerialized]
        public DevResources MyDevResources;
        [NonSerialized]
        public DevDataAndIndexrers MyDataAndIndexers;
        [NonSerialized]
        public DevInfo MyInfo;

        [NonSerialized]
        public Thread ReadingThread;
        /// <summary>
        /// Read handshake: the read loop waits on this to start one pass of reading pending
        /// reports.
        /// </summary>
        [NonSerialized]
        public AutoResetEvent WaitHandleReadStart = new AutoResetEvent(false);
        /// <summary>
        /// Set by the read loop after each pass, so a waiter knows the read has finished.
        /// </summary>
        [NonSerialized]
        public AutoResetEvent WaitHandleReadEnd = new AutoResetEvent(false);
        /// <summary>
        /// True only while a read pass is running; volatile so other threads see the change without
        /// locking.
        /// </summary>
        [NonSerialized]
        public volatile bool IsAbortRequired = false;
       
        
        //Paths
        [NonSerialized]
        private string _MyPath;
        [NonSerialized]
        private String _ID;

        /// <summary>
        /// Calibration scratch: averages is filled by the communicator in SetForValue, and
        /// exitCalibration is set once FinalizeMultiplier ends.
        /// </summary>
        [NonSerialized]
        double refValue = 0;
        [NonSerialized]
        double[] averages = new double[0];
        [NonSerialized]
        AutoResetEvent exitCalibration = new AutoResetEvent(false);

        #region Members


        [NonSerialized]
        int _MyDeviceTypeIndex;


        ObservableCollection<Input> _MyInputs; 
        
        bool _IsActivated;

        /// <summary>
        /// Persisted with the package and copied back into the communicator when a derived
        /// DeSerialize loads settings.
        /// </summary>
        public OffsetKeeper offsetTracker; 
        #endregion


        #region ctor's

        protected DevPackage()
        {
           
        }

        #endregion


        #region Other Properties

        [NonSerialized]
        ObservableCollection<InternalOperationViewModel> _InternalOperations=new ObservableCollection<InternalOperationViewModel>();

        #endregion

        #region Properties

        public string MyPath
        {
            get { return _MyPath; }
            set { _MyPath = value; }
        }
        public string ID
        {
            get { return _ID; }
            // Pushes the serial to the communicator only when both exist and the value is longer
            // than two characters. ModelAndName takes the part before the first '/', so "ABC/123"
            // gives "ABC"; with no '/' it keeps its old value.
            set
            {
                _ID = value;
                if (_ID != null && MyCommunicator!=null && _ID.Length>2)
                {
                    MyCommunicator.MySrNo = ID; 
                }
                if (_ID != null)
                {
                    int _i = _ID.IndexOf('/');                 
                    if (!(_i == -1))
                        ModelAndName = _ID.Substring(0, _i);
                }
                
            }
        }
        
        public int MyDeviceTypeIndex
        {
            get
            {
                return _MyDeviceTypeIndex;
            }
            set
            {
                _MyDeviceTypeIndex = value;
            }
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

       

        public bool IsActivated
        {
            get { return _IsActivated; }
            // Only a real change triggers the asynchronous data-rate recomputation and the
            // notification, so setting the same value twice costs nothing.
            set
            {
                if (_IsActivated != value)
                {
                    _IsActivated = value;
                    AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.ChangeDataRate);
                    OnPropertyChanged("IsActivated");
                }
            }
        }

        public OffsetKeeper OffsetTracker
        {
            get { return offsetTracker; }
            set { offsetTracker = value; }
        }



        [NonSerialized]
        string _MyName;
        public string MyName {
            get { return _MyName; }
            set { _MyName = value; }
        }


        [NonSerialized]
        bool _IsRequiredInCurrentRun;
        public bool IsRequiredInCurrentRun {
            get { return _IsRequiredInCurrentRun; }
            set { _IsRequiredInCurrentRun = value;}
        }


        [NonSerialized]
        ICommunicator _MyCommunicator;
        public ICommunicator MyCommunicator
        {
            get { return _MyCommunicator; }
            // Applies the same serial rule as the ID setter, so the serial reaches the
            // communicator whichever of the two is assigned last.
            set { _MyCommunicator = value;
            if (_ID != null && MyCommunicator != null && _ID.Length > 2)
            {
                MyCommunicator.MySrNo = _ID;
            }
            }
        }


        [NonSerialized]
        string _ModelAndName;
        public string ModelAndName {
            get { return _ModelAndName; }
            set { _ModelAndName = value;
            OnPropertyChanged("ModelAndName");
            }
        }

        [NonSerialized]
        string _ModelAndNameWithConnectionIndex;
        public string ModelAndNameWithConnectionIndex {
            get { return _ModelAndNameWithConnectionIndex; }
            set { _ModelAndNameWithConnectionIndex = value;
            OnPropertyChanged("ModelAndNameWithConnectionIndex");
            }
        }

        [NonSerialized]
        string _MyShortName;
        public string MyShortName {
            get { return _MyShortName; }
            set { _MyShortName = value; }
        }

        [NonSerialized]
        string _MySrNo;
        public string MySrNo {
            get { return _MySrNo; }
            set { _MySrNo = value;
            OnPropertyChanged("MySrNo");
            }
        }


        public ObservableCollection<InternalOperationViewModel> InternalOperations {
            get { return _InternalOperations; }
            set { _InternalOperations = value;
            OnPropertyChanged("InternalOperations");
            }
        }


        /// <summary>
        /// GetAvg fills averages by reference and reports whether a multiplier can be computed;
        /// that flag and the values go to FinalizeMultiplier.
        /// </summary>
        public void SetForValue(List<double> value)
        {
            FinalizeMultiplier(value,MyCommunicator.GetAvg(ref averages));
        }
        /// <summary>
        /// The multiplier is finalized only when possible, but exitCalibration is set in both
        /// cases, so a wait for the calibration to end is always released.
        /// </summary>
        public void FinalizeMultiplier(List<double> values, bool isPossible)
        {
            if(isPossible)
            MyCommunicator.FinalizeMultiplier(averages,values);
          
            exitCalibration.Set();
        }

        
        [NonSerialized]
        int _MyActiveInputCount=0;
        public int MyActiveInputCount
        {
            get { return _MyActiveInputCount; }
            set { _MyActiveInputCount = value;
            OnPropertyChanged("MyActiveInputCount");
            }
        }
        [NonSerialized]
        ObservableCollection<Input> _MyActiveInputs = new ObservableCollection<Input>();

        public ObservableCollection<Input> MyActiveInputs
        {
            get { return _MyActiveInputs; }
            set { _MyActiveInputs = value;
            OnPropertyChanged("MyActiveInputs");
            }
        }


       
        /// <summary>
        /// Empties the active-input list and resets its count together, so the two stay consistent.
        /// </summary>
        public void DeAssignActiveInputs()
        {
            MyActiveInputs.Clear();
            MyActiveInputCount = 0;
        }
        #endregion

        /// <summary>
        /// Requires MyInfo to be set first, because the data-rate list is built from
        /// MyInfo.MaxSamplingRate.
        /// </summary>
        protected void Initialize()
        {
            InitializeDataRates();
        }

        /// <summary>
        /// A negative samplingRate (the default) means use MyPossibleSamplingRate. The chosen rate
        /// is stored as decimal and double along with its period, e.g. 250000 gives a period of
        /// 0.000004 s. The current multiplier is copied to its buffered counterpart. Bridge
        /// packages also pass their first input's selected range index. The communicator receives
        /// the period of MyPossibleSamplingRate.
        /// </summary>
        public virtual bool Configure(out string error,decimal samplingRate=-1)
        {                 
          
            DecimalBufferedDataRate = samplingRate < 0 ? MyPossibleSamplingRate : samplingRate;
            DoubleBufferedDataRate = (double)DecimalBufferedDataRate;

            DecimalBufferedDataPeriod = 1 / DecimalBufferedDataRate;
            DoubleBufferedDataPeriod = (double)DecimalBufferedDataPeriod;
            MyBufferedDataRateMultiplier = MyDataRateMultiplier;
           
            object obj = new object();
            if (this is INT_Bridge.INT_Bridge_PackageAsync)
                obj = (MyInputs[0] as INTBridge_Input).MyRanges.MySelectedIndex;

            return MyCommunicator.Configure(1 / MyPossibleSamplingRate,out error,obj);
        }       
        
        /// <summary>
        /// Returns the device details only when the package and at least one input are activated;
        /// otherwise null.
        /// </summary>
        public virtual DeviceDetails GetDeviceForConnection()
        {
            return CheckStatus() ? ReleventDeviceInfo : null;
        }
        

        public virtual void AddToCollections()
        {
            if (!IsRequiredInCurrentRun)
                return;
        }


        /// <summary>
        /// Labels a connection, e.g. ModelAndName "X" and index 2 give "X (2)"; the overload
        /// without an index uses the bare name.
        /// </summary>
        public void AssignConnectionIndex(int index)
        {
            ModelAndNameWithConnectionIndex = ModelAndName + " (" + index + ")";
        }
        public void AssignConnectionIndex()
        {
            ModelAndNameWithConnectionIndex = ModelAndName;
        }
         [NonSerialized]
        IDeviceIdentifier _MyDeviceIdentifier;
        public IDeviceIdentifier MyDeviceIdentifier {
            get { return _MyDeviceIdentifier; }
            set { _MyDeviceIdentifier = value;
            }
        }


        /// <summary>
        /// Writes this object to "&lt;nameForSettingsLoad&gt;.ini" under AppStrings.FileLocations,
        /// replacing any old file. The named mutex keeps this write and DeSerialize from
        /// overlapping; if it is not obtained within 200 ms the save is skipped silently. Errors
        /// are logged, not rethrown.
        /// </summary>
        public void Serialize()
        {
            IFormatter _formatter = new BinaryFormatter();

            try
            {
                string _name = nameForSettingsLoad;
                using (Mutex mtx = new Mutex(false,_name))
                {
                    if (!mtx.WaitOne(200))
                        return;

                    String _fileName = _name + ".ini";

                    String _file = AppStrings.FileLocations + "//" + _fileName;

                    using (Stream _stream = new FileStream(_file, FileMode.Create,
                         FileAccess.ReadWrite, FileShare.None))
                    {

                        _formatter.Serialize(_stream, this);
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Prefix for both the mutex name and the settings file name; derived packages append a
        /// device-specific suffix before any save or load.
        /// </summary>
        [NonSerialized]
        protected string nameForSettingsLoad = "SolteBex_";

        /// <summary>
        /// Returns null without touching DataRates when the mutex is not obtained within 200 ms.
        /// Otherwise a missing file or a read error also gives null, and DataRates is then restored
        /// from the loaded package or reset with null. Callers get the loaded object to copy
        /// further settings from.
        /// </summary>
        public virtual object DeSerialize(Type type, IFormatter formatter)
        {
          
            object _obj = null;
            string _name = nameForSettingsLoad;

            using (Mutex mtx = new Mutex(false, _name))
            {
                if (!mtx.WaitOne(200))
                    return null;

                String _fileName = _name + ".ini";

                String _file = AppStrings.FileLocations + "//" + _fileName;

                try
                {
                    if (File.Exists(_file))
                    {
                        using (Stream _stream = new FileStream(_file, FileMode.Open,
                            FileAccess.Read, FileShare.None))
                        {
                            _obj = Convert.ChangeType(formatter.Deserialize(_stream), type);
                        }
                    }
                }
                catch (Exception exc)
                {
                    ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                    _obj = null;
                }
            }

            if (_obj != null && _obj is DevPackage)
                DataRates.DeSerialize((_obj as DevPackage).DataRates);
            else
                DataRates.DeSerialize(null);

            return _obj;
        }

        /// <summary>
        /// Disposes every input, then removes each internal operation from the current run on the
        /// UI and disposes it. Each operation has its own try block so one failure does not stop
        /// the rest; the outer catch logs input failures.
        /// </summary>
        public void Dispose()
        {

            try
            {
                for (int i = 0; i < MyInputs.Count; i++)
                    MyInputs[i].Dispose();

                for (int j = 0; j < _InternalOperations.Count; j++)
                {
                    try
                    {
                        AppResources.MyMainViewModel.MyOperationManager.RemoveOperationFromCurrentRunOnUI(InternalOperations[j].MyOperation);
                        InternalOperations[j].MyOperation.Dispose();
                    }
                    catch (Exception exc)
                    {
                        ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                    }
                }
            }
            catch (Exception exc)
            {

                ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
                
            }
        }


        [NonSerialized]
        DeviceDetails _ReleventDeviceInfo;
        public DeviceDetails ReleventDeviceInfo
        {
            get { return _ReleventDeviceInfo; }
            set
            {
                if (_ReleventDeviceInfo != value)
                {
                    _ReleventDeviceInfo = value;
                    OnPropertyChanged("ReleventDeviceInfo");
                }
            }
        }


        /// <summary>
        /// Returns a new list, so callers can change it without affecting MyInputs.
        /// </summary>
        public List<IInput> GetInputs()
        {
            List<IInput> _list = new List<IInput>();
            for (int i = 0; i < MyInputs.Count; i++)
                _list.Add(MyInputs[i]);

            return _list;
        }




        [NonSerialized]
        decimal _MyRequiredSamplingRate;
        /// <summary>
        /// Like IsActivated, only a real change starts the asynchronous data-rate recomputation.
        /// </summary>
        public decimal MyRequiredSamplingRate
        {
            get { return _MyRequiredSamplingRate; }
            set
            {
                if (_MyRequiredSamplingRate != value)
                {
                    _MyRequiredSamplingRate = value;
                    AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(HardwareSettingsAsyncCommands.ChangeDataRate);
                    OnPropertyChanged("MyRequiredSamplingRate");
                }
            }
        }

        [NonSerialized]
        decimal _MyPossibleSamplingRate;
        public decimal MyPossibleSamplingRate
        {

            get { return _MyPossibleSamplingRate; }
            set
            {
                _MyPossibleSamplingRate = value;
                OnPropertyChanged("MyPossibleSamplingRate");
            }

        }
        [NonSerialized]
        uint _MyDataRateMultiplier;
        /// <summary>
        /// Divisor of the common maximum data rate chosen by SetPossibleSamplingRate; Configure
        /// copies it to MyBufferedDataRateMultiplier.
        /// </summary>
        public uint MyDataRateMultiplier
        {
            get { return _MyDataRateMultiplier; }
            set { _MyDataRateMultiplier = value; }
        }

        [NonSerialized]
        uint _MyBufferedDataRateMultiplier;
        public uint MyBufferedDataRateMultiplier
        {
            get { return _MyBufferedDataRateMultiplier; }
            set { _MyBufferedDataRateMultiplier = value; }
        }
        [NonSerialized]
        decimal _DecimalBufferedDataRate;
        public decimal DecimalBufferedDataRate {
            get { return _DecimalBufferedDataRate; }
            set { 
                _DecimalBufferedDataRate = value;
            OnPropertyChanged("DecimalBufferedDataRate");
            }
        }

        [NonSerialized]
        decimal _DecimalBufferedDataPeriod;
        public decimal DecimalBufferedDataPeriod
        {
            get { return _DecimalBufferedDataPeriod; }
            set
            {
                _DecimalBufferedDataPeriod = value;
            OnPropertyChanged("DecimalBufferedDataPeriod");
            }
        }

        [NonSerialized]
        double _DoubleBufferedDataRate;
        public double DoubleBufferedDataRate {
            get { return _DoubleBufferedDataRate; }
            set { _DoubleBufferedDataRate = value;
              OnPropertyChanged("DoubleBufferedDataRate");
            }
        }

        [NonSerialized]
        double _DoubleBufferedDataPeriod;
        public double DoubleBufferedDataPeriod
        {
            get { return _DoubleBufferedDataPeriod; }
            set
            {
                _DoubleBufferedDataPeriod = value;
              OnPropertyChanged("DoubleBufferedDataPeriod");
            }
        }

        [NonSerialized]
        decimal _DecimalDelay=0;
        public decimal DecimalDelay
        {
            get { return _DecimalDelay; }
            set { _DecimalDelay = value; }
        }
        [NonSerialized]
        double _DoubleDelay;
        public double DoubleDelay {
            get { return _DoubleDelay; }
            set { _DoubleDelay = value;
          
            }
        }

     

        /// <summary>
        /// Returns false and changes nothing when the package is inactive. Otherwise it caps the
        /// device maximum and the required rate, then tries divisors i = 1, 2, … of maxDataRate,
        /// skipping results above the cap, until one falls to or below the required rate or the
        /// minimum. It keeps that divisor or the previous one, whichever lands closer. Example: max
        /// 1000000, device max 500000, min 1000, required 300000: i=2 gives 500000 (+200000), i=3
        /// gives 333333.33 (+33333.33), i=4 gives 250000 (−50000). Since 33333.33 &lt; 50000, the
        /// multiplier is 3 and the possible rate is 333333.33.
        /// </summary>
        public bool SetPossibleSamplingRate(decimal maxDataRate)
        {
            //Multipliers
            if (IsActivated)
            {

                decimal realMax = MyInfo.MaxSamplingRate;
                      
                if (maxDataRate > 0 || IsRequiredInCurrentRun)
                {
                    if (realMax > maxDataRate)
                        realMax = maxDataRate;

                    decimal bestResult = decimal.MaxValue, previousBest = decimal.MaxValue;
                    decimal currentMax = 1;
                    decimal req = _MyRequiredSamplingRate;
                    if (req > realMax)
                        req = realMax;

                    for (int i = 1; ; i++)
                    {
                        currentMax = maxDataRate / i;
                        if (currentMax > realMax)
                            continue;

                        bestResult = currentMax - req;

                        if (bestResult <= 0 || currentMax<= MyInfo.MinSamplingRate)
                        {
                            // previousBest is still decimal.MaxValue when the first divisor tried
                            // already stops the search, so that divisor is kept because there is
                            // no earlier one.
                            if ((previousBest < Math.Abs(bestResult) || currentMax < MyInfo.MinSamplingRate) && previousBest != decimal.MaxValue)
                                MyDataRateMultiplier = (uint)(i - 1);
                            else
                                MyDataRateMultiplier = (uint)i;

                            break;
                        }

                        previousBest = bestResult;
                    }



                    MyPossibleSamplingRate = maxDataRate / MyDataRateMultiplier;
                }
                else
                {                  
                    // With no positive common maximum and the device not needed in this run, no
                    // divisor is searched; the larger of the device maximum and the required rate
                    // is used.
                    MyPossibleSamplingRate = realMax > MyRequiredSamplingRate ? realMax : MyRequiredSamplingRate;
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Clamps the required rate into [MinSamplingRate, MaxSamplingRate], then lets the
        /// communicator round it to its nearest supported rate; an inactive package reports 0.
        /// </summary>
        public decimal GetDesiredandPossibleSamplingRate()
        {
            decimal samplingRate = 0;
            if (IsActivated)
            {
                samplingRate = _MyRequiredSamplingRate;

                if (samplingRate < MyInfo.MinSamplingRate)
                    samplingRate = MyInfo.MinSamplingRate;
                else if (samplingRate > MyInfo.MaxSamplingRate)
                    samplingRate = MyInfo.MaxSamplingRate;

                   samplingRate = MyCommunicator.ReturnClosestDataRate(samplingRate);
            }

            return samplingRate;
        }

      

      
        /// <summary>
        /// True only when the package and at least one of its inputs are activated.
        /// </summary>
        protected bool CheckStatus()
        {
            if (IsActivated)
            {
                for (int i = 0; i < MyInputs.Count; i++)
                {
                    if (MyInputs[i].IsActivated)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts activated inputs; derived Configure passes this to the communicator as its number
        /// of inputs.
        /// </summary>
        protected int CheckAvailableChannels()
        {
            int _cnt = 0;
            for (int i = 0; i < MyInputs.Count; i++)
            {
                if (MyInputs[i].IsActivated)
                    _cnt++;
            }

            return _cnt;
        }

        #region DataRates

        TwoStateSingleSelectableCollection _DataRates;
        public TwoStateSingleSelectableCollection DataRates
        {
            get { return _DataRates; }
            set { _DataRates = value;
            OnPropertyChanged("DataRates");
            }
        }


        /// <summary>
        /// Adds 125000, 250000, 500000, … while each value stays within MyInfo.MaxSamplingRate, so
        /// a maximum of 1000000 gives four entries. The last, highest entry is selected. The
        /// handler is then called once by hand so MyRequiredSamplingRate matches that selection
        /// from the start.
        /// </summary>
        protected void InitializeDataRates()
        {
            
            int _multiplier = 1;

            DataRates = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);

            while (baseDataRate * _multiplier <= MyInfo.MaxSamplingRate)
            {

                DataRates.AddItem(new DoublePostFormat
                {
                    MyName = string.Empty,
                    MyPostFix = "S / sec",
                    MyValue = (125000.0) * _multiplier,
                    IsSelected = false
                });

                _multiplier *= 2;
            }

            DataRates.SelectionUpdated += DataRates_SelectionUpdated;
            DataRates.MyItems[DataRates.ItemsCountMinus1].IsSelected = true;

            DataRates_SelectionUpdated(this, null);


        }
        /// <summary>
        /// Every selection change becomes the new required rate, which in turn starts the data-rate
        /// recomputation.
        /// </summary>
        void DataRates_SelectionUpdated(object sender, EventArgs e)
        {
            MyRequiredSamplingRate = (decimal)((DataRates.MySelectedItem as DoublePostFormat).MyValue);
        }
        #endregion

        public SolutionWideEnums.Device.DeviceType MyType {
            get { return _MyType; }
            set { _MyType = value;
            }
        }
        SolutionWideEnums.Device.DeviceType _MyType;

        
    }


    /// <summary>
    /// Sample and index positions kept alongside the device data and shared with the communicator
    /// through the package.
    /// </summary>
    public abstract class DevDataAndIndexrers:DeviceDataWithIndexBase
    {
        public long SpatialStartSample = 0;
        public long SpectralStartSample = 0;
        public long LogStartIndex = 0;
        public long LogReachedIndex = 0;
      
    }

    public class DevFlagsAndLocks
    {

    }

    /// <summary>
    /// Groups the package's parts so code holding only this object can reach the package, its info,
    /// data, communicator and inputs.
    /// </summary>
    public class DevResources
    {
        public DevDataAndIndexrers MyDataAndIndexers;
        public DevFlagsAndLocks MyFlagsAndLocks;
        public DevInfo MyInfo;

        DevPackage _MyDevPackage;
        public DevPackage MyDevPackage
        {
            get { return _MyDevPackage; }
            set { _MyDevPackage = value; }
        }

        public ICommunicator MyCommunicator;
        public ObservableCollection<Input> MyInputs;
        public string MyDeviceName;
    }
   
}
