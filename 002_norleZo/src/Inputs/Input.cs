/*
 * Reads this channel's samples from the main view model's player into buffers and hands them to
 * the base channel. It fetches sample windows for the time-domain and spectrum views, for trigger
 * searches, for autoset period estimates and for analysis snapshots. Multiplier and unit changes
 * arrive as configuration events, are staged in temp fields, and are then applied: the multiplier
 * rescales the min/max limits, and the units go to the measurement manager and both scopes. Each
 * Evaluate/Display pair shares a per-cycle flag, so the base display runs only after a successful
 * evaluation in that cycle. The inLockMode flag is raised around deserialization and both autoset
 * calls and lowered when they end. InputForOperationInputVariant wraps an Input and supplies a Y
 * buffer resampled onto another X grid.
 */
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using norleZo.ApplicationWide;
using GeneralItems.Classes;
using System.Threading.Tasks;
using norleZo.Trigger;
using GeneralItems.Methods;
using GeneralItems.Enums;
using SharedOnlineAndViewer.Configurations;
using GeneralItems.FlagsAndLocks;
using GeneralItems.EventArguments;
using norleZo.PathRepresenters;
using OxyPlot.Series;
using OxyPlot;
using norleZo.FakeHelpers;

namespace norleZo.Inputs
{
    [Serializable]
    public class Input : Channels.Channel, IDisposable
    {
        /// <summary>
        /// Start sample of the last spectrum window read successfully; -1 means none, so the next
        /// EvaluateSpectral rereads no matter where the window starts.
        /// </summary>
        [NonSerialized]
        private long previousSpectrumStartSample = -1;

        /// <summary>
        /// Staging value from the configuration event; UpdateDataMultiplierRunInBack copies it into
        /// MyDataMultiplier, so it must be assigned first.
        /// </summary>
        [NonSerialized]
        private double tempDataMultiplier;

        [NonSerialized]
        private double _MyDataMultiplier;
        public double MyDataMultiplier
        {
            get
            {
                return _MyDataMultiplier;
            }
            // Every assignment recomputes the used min/max limits, even when the value is
            // unchanged.
            set
            {
                _MyDataMultiplier = value;
                UpdateMinandMax();
            }
        }

        private void UpdateDataMultiplierSynched()
        {
            lock(BasicFlagsAndLocks.LockChanges)
            {
                UpdateDataMultiplierRunInBack();
            }
        }

        protected virtual void UpdateDataMultiplierRunInBack()
        {
            MyDataMultiplier = tempDataMultiplier;
        }

        /// <summary>
        /// The temp value is stored first, and the update runs only when it differs from the
        /// current multiplier.
        /// </summary>
        private void MyInputConfiguration_DataMultiplierUpdated(object sender, SingleDoubleEventArgs e)
        {
            tempDataMultiplier = e.Value;
            if (MyDataMultiplier != tempDataMultiplier) UpdateDataMultiplierRunInBack();
        }

        [NonSerialized]
        private string tempUnits;

        [NonSerialized]
        private string _MyUnits;
        public string MyUnits
        {
            get
            {
                return _MyUnits;
            }
            set
            {
                _MyUnits = value;
            }
        }

        private void UpdateUnitsSynched()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                UpdateUnitsRunInBack();
            }
        }

        /// <summary>
        /// Each consumer is updated inside its own try block, so an exception from one is logged
        /// and the others still receive the new units. MyUnits is assigned before any of them.
        /// </summary>
        protected virtual void UpdateUnitsRunInBack()
        {
            MyUnits = tempUnits;
            try
            {
                if (MyMeasurementManager != null) MyMeasurementManager.SetYUnits(tempUnits);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
            try
            {
                if (MySpatialScope != null) MySpatialScope.SetUnits(tempUnits);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
            try
            {
                if (MySpectralScope != null) MySpectralScope.SetUnits(tempUnits);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Like the multiplier handler, this only pushes units when they differ from the current
        /// MyUnits.
        /// </summary>
        private void MyInputConfiguration_UnitsUpdated(object sender, SingleStringEventArgs e)
        {
            tempUnits = e.Value;
            if (MyUnits != tempUnits) UpdateUnitsRunInBack();
        }

        private IChannelConfiguration _MyInputConfiguration;
        public IChannelConfiguration MyInputConfiguration
        {
            get
            {
                return _MyInputConfiguration;
            }
            // Handlers are removed from the old configuration before the swap; otherwise the old
            // object's events would keep changing this input's multiplier and units. Assigning the
            // same instance does nothing.
            set
            {
                if(_MyInputConfiguration !=value)
                {
                    if(_MyInputConfiguration !=null)
                    {
                        MyInputConfiguration.DataMultiplierUpdated -= MyInputConfiguration_DataMultiplierUpdated;
                        MyInputConfiguration.UnitsUpdated -= MyInputConfiguration_UnitsUpdated;
                    }
                    _MyInputConfiguration = value;
                    if(value !=null)
                    {
                        MyInputConfiguration.DataMultiplierUpdated += MyInputConfiguration_DataMultiplierUpdated;
                        MyInputConfiguration.UnitsUpdated += MyInputConfiguration_UnitsUpdated;
                    }
                    OnPropertyChanged("MyInputConfiguration");
                }
            }
        }

        /// <summary>
        /// Starts true so that the first EvaluateSpectral always reads data; it is cleared after a
        /// successful read.
        /// </summary>
        [NonSerialized]
        private bool _IsFreshSpectrumNecessary = true;
        [NonSerialized]
        private bool _IsFreshSpectrumAvailable = false;
        public bool IsFreshSpectrumNecessary
        {
            get
            {
                return _IsFreshSpectrumNecessary;
            }
            set
            {
                _IsFreshSpectrumNecessary = value;
            }
        }

        /// <summary>
        /// Set once data has been read and cleared once base spectral evaluation runs. It can
        /// therefore stay set over several calls until IsSelectedSpectralBuffered becomes true.
        /// </summary>
        [NonSerialized]
        private bool IsSpectrumEvaluationPending = false;

        public bool IsFreshSpectrumAvailable
        {
            get
            {
                return _IsFreshSpectrumAvailable;
            }
            private set
            {
                _IsFreshSpectrumAvailable = value;
            }
        }

        /// <summary>
        /// Links EvaluateSpectral to DisplaySpectrum: each successful base evaluation allows
        /// exactly one base display.
        /// </summary>
        private bool newSpectrumComputedThisCycle = false;
        
        /// <summary>
        /// A new window is read when a fresh spectrum is requested, when the global flag marks the
        /// previous spectrum invalid, or when the start sample has moved. IsFreshSpectrumAvailable
        /// is reset on every call, so it is true only in the call that read new data. A failed read
        /// sets the start marker to -1, which forces a reread next time. A TaskCanceledException is
        /// swallowed without logging.
        /// </summary>
        public override void EvaluateSpectral()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                IsFreshSpectrumAvailable = false;
                if (Info.IsSpectrumPossible)
                {
                    sw.Start();
                    if ((_IsFreshSpectrumNecessary || AppFlagsAndLocks.IsPreviousSpectrumInvalid) || (MyHABIV.SpectrumStartSample != previousSpectrumStartSample))
                    {
                        var result = AppResources.MyMainViewModel.MyPlayer.GetData(MyHABIV.SpectrumStartSample, MyHABIV.SpectrumSize, 1, Info, ref SpectrumData);
                        if (result.IsValid)
                        {
                            _IsFreshSpectrumNecessary = false;
                            IsSpectrumEvaluationPending = true;
                            previousSpectrumStartSample = MyHABIV.SpectrumStartSample;
                            _IsFreshSpectrumAvailable = true;
                        }                        
                        else
                        {
                            IsSpectrumEvaluationPending = false;
                            previousSpectrumStartSample = -1;
                        }
                    }
                    sw.Stop();
                    if (IsSpectrumEvaluationPending && IsSelectedSpectralBuffered)
                    {
                        IsSpectrumEvaluationPending = false;
                        newSpectrumComputedThisCycle = true;
                        base.EvaluateSpectral();
                    }
                }                
            }
            catch (TaskCanceledException) { }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// The flag is consumed here, so a later call with no new evaluation skips the base
        /// display.
        /// </summary>
        public override void DisplaySpectrum()
        {
            if (newSpectrumComputedThisCycle)
            {
                newSpectrumComputedThisCycle = false;
                base.DisplaySpectrum();
            }
        }

        private bool newSpatialComputedThisCycle = false;
        
        /// <summary>
        /// Runs only when the variant's sample count equals the length of its X array and is not
        /// zero. The Y buffer is reallocated only when its length differs, so a matching buffer is
        /// reused. If the read succeeds but IsSelectedSpatialBuffered is false, the data is kept
        /// but not evaluated, and nothing remains pending.
        /// </summary>
        public override void EvaluateSpatial()
        {
            try
            {
                SpatialDataX = MyHABIV.SpatialXData;
                if ((MyHABIV.NoOfSamplesSpatialComputing == SpatialDataX.Length) && (MyHABIV.NoOfSamplesSpatialComputing != 0))
                {
                    if(SpatialDataY.Length != SpatialDataX.Length)  SpatialDataY = new double[SpatialDataX.Length];
                    var result = AppResources.MyMainViewModel.MyPlayer.GetData
                        (MyHABIV.FirstSampleIndexSpatialComputing, MyHABIV.NoOfSamplesSpatialComputing, MyHABIV.SpatialExtrapolation, Info, ref SpatialDataY);
                    if (result.IsValid)
                    {
                        if (IsSelectedSpatialBuffered)
                        {
                            newSpatialComputedThisCycle = true;
                            base.EvaluateSpatial();
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public override void DisplaySpatial()
        {
            if(newSpatialComputedThisCycle)
            {
                newSpatialComputedThisCycle = false;
                base.DisplaySpatial();
            }
        }

        /// <summary>
        /// Linearly interpolates SpatialDataY at each xData point and writes the result into yData.
        /// It walks SpatialDataX forward to the first value not below x, interpolates between that
        /// point and the one before, then steps i back one place so the next search starts in the
        /// same interval. Example: X=[0,1,2,3], Y=[0,10,20,30], xData=[0.5,2.5] gives i=1 then 5,
        /// and i=3 then 25. xData has to be ascending and lie inside the X range. Any exception,
        /// including an index out of range, is logged and returns false.
        /// </summary>
        public bool EvaluateSpatialForOperations(double[] xData, double[] yData)
        {
            try
            {
                if (xData.Length != yData.Length) return false;

                int i = -1;
                for (int j = 0; j < xData.Length; j++)
                {
                    while (SpatialDataX[i += 1] < xData[j]) { }
                    yData[j] = ((xData[j] - SpatialDataX[i - 1]) / (SpatialDataX[i] - SpatialDataX[i - 1]))
                                * (SpatialDataY[i] - SpatialDataY[i - 1]) + SpatialDataY[i - 1];
                    i--;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
        }

        [NonSerialized]
        private const int minSamplePerDivision = 2;

        /// <summary>
        /// Setting this also copies its axis index to the spectral scope's channel when that scope
        /// already exists.
        /// </summary>
        [NonSerialized]
        private HorizontalAxisBasedInputVariant _MyHABIV;
        public HorizontalAxisBasedInputVariant MyHABIV
        {
            get
            {
                return _MyHABIV;
            }
            set
            {
                _MyHABIV = value;
                if(_MyHABIV !=null && MySpectralScope !=null)
                {
                    MySpectralScope.MyChannel.XAxisIndex = MyHABIV.AxisIndex;
                }
            }
        }
      
        [NonSerialized]
        private InputIdentifier _MyIdentifier;
        public InputIdentifier MyIdentifier
        {
            get
            {
                return _MyIdentifier;
            }
            set
            {
                _MyIdentifier = value;
                OnPropertyChanged("MyIdentifier");
            }
        }

        /// <summary>
        /// MyChannelIndex is zero-based, while MyShownChannelIndex keeps the one-based
        /// DeviceChannelIndex; e.g. device channel 3 gives 2 and 3.
        /// </summary>
        private void InitializeInputIdentifier()
        {
            MyIdentifier = new InputIdentifier() { MyName = Info.Name, MyChannelIndex = Info.DeviceChannelIndex - 1,
                                        MyShownChannelIndex = Info.DeviceChannelIndex, MySNo = Info.DeviceID, MyDeviceName = Info.DeviceName };
        }

        [NonSerialized]
        private InputPathInfo _PathInfo;
        public InputPathInfo PathInfo 
        {
            get 
            {
                return _PathInfo;
            }
            set
            {
                _PathInfo = value;
                OnPropertyChanged("PathInfo");
            }
        }
   
        [NonSerialized]
        private LineSeries _Series1;

        [NonSerialized]
        private LineSeries _Series2;

        public LineSeries Series1
        {
            get
            {
                return _Series1;
            }

            // The line colour is MyColor with alpha forced to 255, read at assignment time; a
            // later change to MyColor does not recolour it.
            set
            {
                _Series1 = value;
                if (_Series1 != null)
                {
                    _Series1.Color = OxyColor.FromArgb(255, MyColor.R, MyColor.G, MyColor.B);
                }
            }
        }              

        public LineSeries Series2
        {
            get
            {
                return _Series2;
            }

            set
            {
                _Series2 = value;
                if (_Series2 != null)
                {
                    _Series2.Color = OxyColor.FromArgb(255, MyColor.R, MyColor.G, MyColor.B);
                }
            }
        }

        /// <summary>
        /// DevicePackage must already be set, because the code name and MyInfo are read from it. If
        /// it is null, the exception is logged and every later step is skipped. The channel number
        /// is one-based and padded to two digits: inputNo 4 gives "05", and 11 gives "12". The
        /// multiplier is assigned before Initialize, and the configuration's units and multiplier
        /// are set after it. A failure anywhere leaves inLockMode unchanged.
        /// </summary>
        public void InitializeInputClass(AppResources myAppResources, SourceInfo info, int inputNo, string serialNo)
        {
            try
            {
                this.myAppResources = myAppResources;
                string channelnumber = (inputNo + 1).ToString();
                if (channelnumber.Length < 2) channelnumber = "0" + channelnumber;
                Info = info;
                MyName = info.Name;
                IdentifierCodeName = DevicePackage.MyShortName + " . " + channelnumber + " ( " + serialNo + " )";
                InitializeInputIdentifier();
                MyInfo = DevicePackage.MyInfo;
                MyDataMultiplier = info.MyDataMultiplier;
                Initialize();
                MyInputConfiguration.SetUnits(info.MyUnit);
                MyInputConfiguration.SetMultiplier(info.MyDataMultiplier);
                MyInputConfiguration.Refresh();
                inLockMode = false;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        [NonSerialized]
        private FakeDevicePackage _DevicePackage;
        public FakeDevicePackage DevicePackage
        {
            get
            {
                return _DevicePackage;
            }

            set
            {
                _DevicePackage = value;
                OnPropertyChanged("DevicePackage");
            }
        }

        /// <summary>
        /// Collects distinct device IDs in order of first appearance among the player's sources.
        /// shownIndex is the one-based position of this source's device. Example: IDs A,B,A,C with
        /// info.DeviceID C give [A,B,C] and shownIndex 3, so the name becomes "Name (3)". When only
        /// one distinct device exists, the plain device name is used. An ID not in the list leaves
        /// shownIndex at -1.
        /// </summary>
        protected virtual void InitializeFakeDevicePackage(SourceInfo info)
        {
            DevicePackage = new FakeDevicePackage();

            int shownIndex = -1;
            List<string> listSources = new List<string>();
            for (int i = 0; i < AppResources.MyMainViewModel.MyPlayer.Loader.Sources.Count; i++)
            {
                string devicoSno = AppResources.MyMainViewModel.MyPlayer.Loader.Sources[i].DeviceID;
                if (!listSources.Contains(devicoSno))
                {
                    listSources.Add(devicoSno);
                    if (devicoSno == info.DeviceID) shownIndex = listSources.Count;
                }
            }
            
            if (listSources.Count > 1)
                DevicePackage.ModelAndNameWithConnectionIndex = info.DeviceName + " (" + shownIndex + ")";
            else
                DevicePackage.ModelAndNameWithConnectionIndex = info.DeviceName;
        }

        [NonSerialized]
        private string _IdentifierCodeName;
        public string IdentifierCodeName
        {
            get
            {
                return _IdentifierCodeName;
            }
            set
            {
                _IdentifierCodeName = value;
            }
        }

        /// <summary>
        /// The used limits are the device's possible range scaled by the multiplier; e.g. max 10
        /// and multiplier 2 give 20. Nothing happens while DevicePackage is null.
        /// </summary>
        protected override void UpdateMinandMax()
        {
            if (DevicePackage != null)
            {
                MyUsedMaxLimit = DevicePackage.MyInfo.MaxPossibleValue * MyDataMultiplier;
                MyUsedMinLimit = DevicePackage.MyInfo.MinPossibleValue * MyDataMultiplier;
                OnMinMaxLimitChanged();
                base.UpdateMinandMax();
            }
        }

        /// <summary>
        /// Fills the trigger structure with a tolerance band and a sample range, then asks the
        /// player to find the trigger point. When no search is possible, IsPossible is set to false
        /// but the result is still IsValid=true, so the caller sees "no trigger" and not an error.
        /// EndSample is the floored sample at the mid time; the earliest allowed sample is the
        /// ceiling at the forward begin time. Both include the delay and the sampling rate.
        /// </summary>
        public GeneralItems.Classes.ResultError GetTriggerPoint(TriggerStructure data, TriggerBufferedSettings settings)
        {
            decimal bufferBackMid = settings.CenterTime + (decimal)settings.TriggerRelativeTime;
            decimal bufferBackEnd = settings.CenterTime + (decimal)settings.HalfTimeSpan;
            decimal bufferForwardBegin = (decimal)(settings.HalfTimeSpan + settings.TriggerRelativeTime);

            // Gives up when the player's ending time does not reach past the back window, or when
            // the mid point does not lie after the forward begin time.
            if ((AppResources.MyMainViewModel.MyPlayer.Tracker.EndingTime <= bufferBackEnd) || (bufferBackMid <= (decimal)(settings.HalfTimeSpan + settings.TriggerRelativeTime)))
            {
                data.IsPossible = false;
                return new ResultError() { IsValid = true };
            }

            // For AC coupling the level is made relative to the previous mean. Invalid coupling
            // gives up only after this line.
            if (MyBufferedCouplingType == CouplingType.AC) data.Level -= previousMeanForACCoupling;
            if (MyBufferedCouplingType == CouplingType.Invalid)
            {
                data.IsPossible = false;
                return new ResultError() { IsValid = true };                
            }

            // The band is centred on the level; e.g. level 1 with tolerance 0.2 gives 0.9 to 1.1.
            data.LevelHigh = data.Level + .5 * MyTriggerTolerance;
            data.LevelLow = data.Level - .5 * MyTriggerTolerance;

            data.Extrapolation = MyHABIV.SpatialExtrapolation; 
            data.EndSample = Convert.ToInt64(Math.Floor((bufferBackMid + MyHABIV.DecimalDelay) * MyHABIV.DecimalSamplingRate));
            long beginReferences = Convert.ToInt64(Math.Ceiling((bufferForwardBegin + MyHABIV.DecimalDelay) * MyHABIV.DecimalSamplingRate));
            
            // The search starts three loop lengths before the end. When that start is at or before
            // the earliest allowed sample, it is moved up by the remainder, which keeps (End -
            // Start) a multiple of Extrapolation. Example: End 1000, begin 950, Extrapolation 4
            // gives 50 % 4 = 2 and Start 952, and 48 is divisible by 4.
            data.StartSample = data.EndSample - ((MyHABIV.CurrentLoopSpatialEntries * data.Extrapolation) * 3);
            if (data.StartSample <= beginReferences)
            {
                //CorrectionDueToStartIndex
                int correction = (int)((data.EndSample - beginReferences) % (data.Extrapolation));
                data.StartSample = beginReferences + correction;
                if (data.StartSample >= data.EndSample)
                {
                    data.IsPossible = false;
                    return new ResultError() { IsValid = true };
                }
            }
         
            data.Source = this.Info;
            return AppResources.MyMainViewModel.MyPlayer.GetTriggerPoint(data);
        }

        /// <summary>
        /// DC coupling starts at the middle of the displayed range (e.g. -2 and 6 give 2); any
        /// other coupling starts at 0.
        /// </summary>
        public double GetInitialTriggerLevel()
        {
            if (MyBufferedCouplingType == CouplingType.DC)
                return (MaxSpatialDisplayedValue + MinSpatialDisplayedValue) / 2;
            else
                return 0;
        }

        /// <summary>
        /// An existing array of the right size is reused. Without a spectral scope or variant, the
        /// buffer is reduced to an empty array.
        /// </summary>
        public override void ReAllocateDataSpaceForSpectralData()
        {
            if (MySpectralScope != null && MyHABIV != null)
            {
                if (SpectrumData == null || SpectrumData.Length != MyHABIV.SpectrumSize) SpectrumData = new double[MyHABIV.SpectrumSize];
                AllocateSpectrumResources();
            }
            else
            {
                if (SpectrumData == null || SpectrumData.Length != 0) SpectrumData = new double[0];
            }
        }

        /// <summary>
        /// Exceptions from the base dispose are logged and not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                return;
            }
        }

        /// <summary>
        /// inLockMode stays raised during the base deserialization and is lowered afterwards, even
        /// when that step throws, because the exception is caught and logged.
        /// </summary>
        public override void DeSerialize(Channels.Channel source)
        {
            inLockMode = true;

            try
            {
                base.DeSerialize(source);
            }
            catch(Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            inLockMode = false;
        }

        public override void BulkReleaseRunInBack()
        {
            base.BulkReleaseRunInBack();
        }

        public override void BulkReleaseRunOnUI()
        {
            base.BulkReleaseRunOnUI();
        }

        /// <summary>
        /// Both buffers are resized after the base validation has run.
        /// </summary>
        public override void BulkValidateRunInBack()
        {
            base.BulkValidateRunInBack();
            ReAllocateDataSpaceForSpatialData();
            ReAllocateDataSpaceForSpectralData();
        }

        /// <summary>
        /// Measurements are added before the base UI validation.
        /// </summary>
        public override void BulkValidateRunOnUI()
        {
            AddMeasurementsRunInBack();
            base.BulkValidateRunOnUI();
        }

        /// <summary>
        /// If the base call throws, the result is false with min 0 and max 1, and inLockMode is
        /// still reset.
        /// </summary>
        public override bool AutoSetSpectrum(out double min, out double max)
        {
            inLockMode = true;
            bool b = false;
            try
            {
                b = base.AutoSetSpectrum(out min, out max);
            }
            catch(Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                min = 0;
                max = 1;
            }
            inLockMode = false;
            return b;
        }

        /// <summary>
        /// Estimates a signal period. For each extrapolation in turn, it reads three consecutive
        /// windows, computes the period on each, and returns the largest when all three are within
        /// 10% of their mean (each ratio average/value must exceed 0.9). A step fails and moves to
        /// the next extrapolation when a read fails, a frequency is not computed, or the periods
        /// disagree. The method returns -1 when no extrapolation succeeds or when the windows
        /// cannot fit.
        /// </summary>
        public double TryAutoSet(List<int> extrapolationsForAutoSet, decimal currentTime, global::Measurements.Managers.MeasurementManager measurementManager)
        {
            for (int t = 0; t < extrapolationsForAutoSet.Count; t++)
            {
                int ext = extrapolationsForAutoSet[t];
                decimal samplingRate = MyHABIV.DecimalSamplingRate / ext;
                decimal maxtimevisibleandready = AppResources.MyMainViewModel.MyPlayer.Tracker.EndingTime;
                int noofsamples = 2000;
                int noofsamples3 = noofsamples * 3;
                decimal correspondingtime = (decimal)(noofsamples3 - 1) / samplingRate;
                // The windows shrink when 6000 samples would exceed the player's ending time.
                // Example: rate 10000, ext 2 gives 5000 per second and 1.1998 s; an ending time of
                // 1.0 gives (floor(5001/3)-4)*3 = 4989, so each window holds 1663 samples. Fewer
                // than 20 samples ends the method with -1.
                if (correspondingtime > maxtimevisibleandready)
                {
                    correspondingtime = maxtimevisibleandready;
                    noofsamples3 = ((int)Math.Floor((correspondingtime * samplingRate + decimal.One) / 3) - 4) * 3;
                    noofsamples = noofsamples3 / 3;
                    if (noofsamples < 20) return -1;
                }
              
                // The end sample is moved forward when it is too early for three windows. It is
                // pulled back from the end of the data when it is too late, but a sample that was
                // already moved forward and is still too late returns -1.
                decimal requestedendingtime = (currentTime - MyHABIV.DecimalDelay) * MyHABIV.DecimalSamplingRate;
                decimal correction = noofsamples3;
                bool adjusted = false;
                if (requestedendingtime <= correction * ext)
                {
                    requestedendingtime = (correction + decimal.One) * ext;
                    adjusted = true;
                }
                if (Info.NoOfSamples <= requestedendingtime + (correction + decimal.One) * ext)
                {
                    if (adjusted) return -1;
                    requestedendingtime = Info.NoOfSamples - ((correction - 2) * ext);
                }
                int start = (int)Math.Floor(requestedendingtime - correction * ext);
                int middlestart = start + noofsamples;
                int endingstart = middlestart + noofsamples;

                double[] data = new double[noofsamples];

                var getResult = AppResources.MyMainViewModel.MyPlayer.GetData(start, noofsamples, ext, Info, ref data);
                if (getResult.IsValid)
                {
                    // The decimal constructor yields 0.1, so the interval passed is 0.1 divided by
                    // the decimated rate. The period of each window is read before the next
                    // Compute overwrites it.
                    measurementManager.Compute(ref data, (double)(new decimal(1, 0, 0, false, 1) / samplingRate), 1, MyTriggerTolerance);
                    if (measurementManager.MyFreq.IsComputed)
                    {
                        var getResult1 = AppResources.MyMainViewModel.MyPlayer.GetData(middlestart, noofsamples, ext, Info, ref data);
                        if (getResult1.IsValid)
                        {
                            double valueStart = measurementManager.MyPeriod.MyValue;
                            measurementManager.Compute(ref data, (double)(new decimal(1, 0, 0, false, 1) / samplingRate), 1, MyTriggerTolerance);
                            if (measurementManager.MyFreq.IsComputed)
                            {
                                var getResult2 = AppResources.MyMainViewModel.MyPlayer.GetData(endingstart, noofsamples, ext, Info, ref data);
                                if (getResult2.IsValid)
                                {
                                    double valueMiddle = measurementManager.MyPeriod.MyValue;
                                    measurementManager.Compute(ref data, (double)(new decimal(1, 0, 0, false, 1) / samplingRate), 1, MyTriggerTolerance);
                                    if (measurementManager.MyFreq.IsComputed)
                                    {
                                        double valueEnd = measurementManager.MyPeriod.MyValue;
                                        double average = (valueStart + valueMiddle + valueEnd) / 3;
                                        double filter = .9;

                                        if (average / valueStart > filter && average / valueMiddle > filter && average / valueEnd > filter)
                                        {
                                            double max = valueMiddle;
                                            if (valueStart > valueMiddle) max = valueStart;
                                            if (max < valueEnd) max = valueEnd;
                                            return max;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return -1;
        }
      
        public override bool AutoSetOscilloscope(out double min, out double max)
        {
            inLockMode = true;
            bool b = false;
            try
            {
                b = base.AutoSetOscilloscope(out min, out max);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                min = 0;
                max = 1;
            }
            inLockMode = false;
            return b;
        }

        [NonSerialized]
        public double[] AnalysisData = new double[0];

        /// <summary>
        /// Reads DetailedSize samples without decimation; if the read fails, the buffer is left as
        /// an empty array.
        /// </summary>
        public void GetAnalysisDataForOperation(long startSample)
        {
            AnalysisData = new double[Info.DetailedSize];
            var getResult = AppResources.MyMainViewModel.MyPlayer.GetData(startSample, AnalysisData.Length, 1, Info, ref AnalysisData);
            if (!getResult.IsValid)
                AnalysisData = new double[0];
        }

        /// <summary>
        /// Centres the window on the sample for the current time and clamps it into the data.
        /// Example: delay 0, rate 1000, time 0.5 and half size 100 give sample 500 and start 400. A
        /// negative start becomes 0, and a start too near the end becomes NoOfSamplesMinus1 -
        /// DetailedSize.
        /// </summary>
        public long GetAnalysisStartSample(decimal currentTime)
        {
            long currentSample = (long)((currentTime - MyHABIV.DecimalDelay) * (MyHABIV.DecimalSamplingRate));
            long startSample = currentSample - Info.DetailedHalfSize;
            if (startSample < 0) startSample = 0;
            else if (startSample > Info.NoOfSamplesMinus1 - Info.DetailedSize)
                startSample = Info.NoOfSamplesMinus1 - Info.DetailedSize;
            return startSample;
        }

        /// <summary>
        /// Returns the snapshot and resets the field to empty, so the input does not keep the
        /// analysis buffer between calls.
        /// </summary>
        public override double[] CollectDataForAnalysis(double currentTime)
        {            
            GetAnalysisDataForOperation(GetAnalysisStartSample((decimal)currentTime));
            var data = AnalysisData;
            AnalysisData = new double[0];            
            return data;
        }
    }

    /// <summary>
    /// Wraps one Input for an operation and keeps a Y buffer that is either resampled onto the
    /// operation's X grid or shared with the input.
    /// </summary>
    public class InputForOperationInputVariant
    {
        private Input input;
        public Input MyInput
        {
            get
            {
                return input;
            }
        }

        private double[] ySpatialData = new double[0];

        private bool isRequiredInSpatial = true;

        public InputForOperationInputVariant(Input input)
        {
            this.input = input;
        }

        public double[] VerticalBuffer
        {
            get
            {
                return ySpatialData;
            }
        }

        public bool IsRequiredInSpatial
        {
            get
            {
                return isRequiredInSpatial;
            }
            set
            {
                if (isRequiredInSpatial != value)
                {
                    isRequiredInSpatial = value;
                }
            }
        }

        /// <summary>
        /// Interpolates the input's spatial Y values, taken at the variant's X positions, onto
        /// xData and writes them into the local buffer. The bool comes from the generic helper.
        /// </summary>
        public bool GetSpatialYData(double[] xData)
        {
            return GenericMethods.GetYArray_LinearInterpolation_TrimmedUnavailableEndings(xData, input.MyHABIV.SpatialXData, input.SpatialDataY, ref ySpatialData);
        }

        /// <summary>
        /// Shares the input's own SpatialDataY array without copying it, so later writes to that
        /// array appear in VerticalBuffer.
        /// </summary>
        public void GetSpatialYDataDefault()
        {
            ySpatialData = input.SpatialDataY;
        }

        /// <summary>
        /// An empty array is allocated only when the buffer is not already empty.
        /// </summary>
        public void ClearSpatialYData()
        {
            if (ySpatialData.Length != 0) ySpatialData = new double[0];
        }

        public bool IsEqual(Input input)
        {
            return (this.input == input);
        }
    }
}
