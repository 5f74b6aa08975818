/*
 * Turns one hardware input channel's samples into display, trigger, spectrum, autoset and analysis
 * data. The source is the device's ring buffer at
 * myDevResources.MyDataAndIndexers.InputsData[channel index], read up to the communicator's
 * MyEndingPosition. Each reader copies from that ring with a Length-1 mask, into its own buffer or
 * into a shared one. Multiplier and unit changes from the input configuration are applied at once
 * in lock mode (deserializing, autoset) and otherwise queued through ChangeAsync onto a background
 * task. BulkValidateRunInBack sizes the buffers from the activation state, and the two-pass model
 * methods line up inputs that differ in rate and delay against one reference input.
 */
using SharedOnlineAndViewer.Interfaces;
using GeneralItems.Classes;
using GeneralItems.EventArguments;
using GeneralItems.Enums;
using System;
using System.Reflection;
using System.Threading.Tasks;
using Online.ApplicationWide;
using Online.Channels;
using SharedOnlineAndViewer.Configurations;
using Online.DeviceWide;
using SharedOnlineAndViewer.Helpers;
using Online.Helpers;
using SharedOnlineAndViewer.SingleInstance;
using Synchronization = GeneralItems.FlagsAndLocks.BasicFlagsAndLocks;
using AsyncCommands = Online.Helpers.InputAsyncCommands;
using DeviceCommunicationModule.HelperInterfaces;

namespace Online.Inputs
{
    [Serializable]
    public class Input : Channel, IDisposable, IIdentifierTextContainer, IInput
    {
        /// <summary>
        /// Fields of the multi-rate alignment model. ComputeMultiDataRateParametersPass1 fills them
        /// first, then RunModelPass2_ForRef and RunModelPass2 do. Every delay and shift is measured
        /// relative to the reference input passed to those methods. Unlike the [NonSerialized]
        /// members, these values are saved with the object.
        /// </summary>
        public int DataRateMultiplier;
        public decimal DataRate;
        public decimal DelayAbsolute;
        public decimal DelayRef;
        public decimal MultiplierFromRef;
        public decimal IndexShiftSelf;
        public decimal IndexShiftRef;
        public long MinIndex;
        public decimal RefShift;
        public decimal DelayMinIndex;

        /// <summary>
        /// Reads this input's own rate and delay before it reads the reference's, so the reference
        /// must already have run this pass. The one exception is when refInput is this object,
        /// which gives DelayRef 0 and both shifts 0. Example: delay 0.003 against a reference delay
        /// of 0.001 gives DelayRef 0.002. At DataRate 1000 that is IndexShiftSelf 2, and at a
        /// reference rate of 500 it is IndexShiftRef 1.
        /// </summary>
        public void ComputeMultiDataRateParametersPass1(Input refInput)
        {
            DataRateMultiplier = (int)DevicePackage.MyBufferedDataRateMultiplier;
            DataRate = DevicePackage.DecimalBufferedDataRate;
            DelayAbsolute = DevicePackage.DecimalDelay;
            DelayRef = DelayAbsolute - refInput.DelayAbsolute;
            // Both operands are int, so the division truncates before the result becomes decimal:
            // 5 / 2 gives 2, not 2.5. A reference DataRateMultiplier of 0 throws
            // DivideByZeroException.
            MultiplierFromRef = DataRateMultiplier / refInput.DataRateMultiplier;
            IndexShiftSelf = DelayRef * DataRate;
            IndexShiftRef = DelayRef * refInput.DataRate;
        }

        /// <summary>
        /// Rounds the largest reference index shift up to a whole multiple of this input's
        /// multiplier. Example: 7 with a multiplier of 4 gives Ceiling(1.75) = 2, so MinIndex is 8.
        /// A multiplier of 0 throws in the decimal division.
        /// </summary>
        public void RunModelPass2_ForRef(decimal indexShiftRefMax)
        {
            MinIndex = (long)Math.Ceiling(indexShiftRefMax / DataRateMultiplier) * DataRateMultiplier;
        }

        /// <summary>
        /// Needs the reference's MinIndex, so RunModelPass2_ForRef must run on the reference first.
        /// The reference keeps its own MinIndex and only recomputes DelayMinIndex. For the
        /// reference, IndexShiftRef is 0, so DelayMinIndex = refShift - MinIndex / DataRate; for
        /// example, 0.01 - 8/1000 = 0.002.
        /// </summary>
        public void RunModelPass2(Input refInput, decimal refShift)
        {
            if (refInput != this)
                MinIndex = (long)Math.Floor(MultiplierFromRef * (refInput.MinIndex - IndexShiftRef));
            DelayMinIndex = refShift - ((MinIndex + IndexShiftRef) / DataRate);
        }

        /// <summary>
        /// Allocated in BulkValidateRunInBack and stored into the device's shared InputsData slot.
        /// The gather methods read that slot, not this field.
        /// </summary>
        [NonSerialized]
        public double[] InputDataFromDevice;

        [NonSerialized]
        private bool _IsActivatedBuffered;
        /// <summary>
        /// Setting this also sets IsUsed. BulkValidateRunInBack copies IsActivated into it, and the
        /// reallocation methods then size or empty the buffers according to it.
        /// </summary>
        public bool IsActivatedBuffered
        {
            get { return _IsActivatedBuffered; }
            set
            {
                _IsActivatedBuffered = value;
                IsUsed = value;
            }
        }

        private bool _IsActivated;
        /// <summary>
        /// Acts only on a real change. It then queues a hardware data-rate change and raises a
        /// property notification. This also happens when DeSerialize assigns the saved value.
        /// </summary>
        public bool IsActivated
        {
            get { return _IsActivated; }
            set
            {
                if (_IsActivated != value)
                {
                    _IsActivated = value;
                    AppResources.MyMainViewModel.MyHardwareSettings.ChangeAsync(Online.Helpers.HardwareSettingsAsyncCommands.ChangeDataRate);
                    OnPropertyChanged("IsActivated");
                }
            }
        }

        #region Identifier properties
        [NonSerialized]
        private InputIdentifier _MyIdentifier;
        public InputIdentifier MyIdentifier
        {
            get { return _MyIdentifier; }
            set
            {
                _MyIdentifier = value;
                OnPropertyChanged("MyIdentifier");
            }
        }

        [NonSerialized]
        private string _IdentifierText;
        /// <summary>
        /// Read-only. InitializeInputClass fills it once from the identifier dictionary.
        /// </summary>
        public string IdentifierText
        {
            get { return _IdentifierText; }
        }

        [NonSerialized]
        private DevPackage _DevicePackage;
        public DevPackage DevicePackage
        {
            get { return _DevicePackage; }
            set
            {
                _DevicePackage = value;
                OnPropertyChanged("DevicePackage");
            }
        }
        #endregion

        #region Data multiplier and its bulk update
        /// <summary>
        /// Holds the value from the last configuration event until the update runs. An event
        /// arriving before a queued update runs overwrites it, so the queued task applies the
        /// latest value.
        /// </summary>
        [NonSerialized]
        private double tempDataMultiplier;

        [NonSerialized]
        private double _MyDataMultiplier;
        /// <summary>
        /// Every assignment recomputes the min/max limits. Those limits stay unchanged while
        /// DevicePackage is null.
        /// </summary>
        public double MyDataMultiplier
        {
            get { return _MyDataMultiplier; }
            set
            {
                _MyDataMultiplier = value;
                UpdateMinandMax();
            }
        }

        /// <summary>
        /// Runs on a ChangeAsync task. LockChanges serializes it with other synchronized changes.
        /// The finally block re-enables both sides even when sending the multiplier to the device
        /// throws.
        /// </summary>
        private void UpdateDataMultiplierSynched()
        {
            lock (Synchronization.LockChanges)
            {
                AppResources.DisableBoth("UpdateDataMultiplierSynched");
                try
                {
                    UpdateDataMultiplierRunInBack();
                }
                finally
                {
                    AppResources.EnableBoth("UpdateDataMultiplierSynched");
                }
            }
        }

        /// <summary>
        /// Holds LockInput while storing the multiplier and sending it to the communicator for this
        /// channel index, so the two happen together.
        /// </summary>
        private void UpdateDataMultiplierRunInBack()
        {
            lock (AppFlagsAndLocks.LockInput)
            {
                MyDataMultiplier = tempDataMultiplier;
                myDevResources.MyCommunicator.SetMultiplier(MyIdentifier.MyChannelIndex, _MyDataMultiplier);
            }
        }

        /// <summary>
        /// Skips values equal to the current multiplier, using an exact double comparison. In lock
        /// mode it applies the change on the caller's thread. Otherwise it queues the change so the
        /// event sender is not blocked.
        /// </summary>
        private void MyInputConfiguration_DataMultiplierUpdated(object sender, SingleDoubleEventArgs e)
        {
            tempDataMultiplier = e.Value;
            if (MyDataMultiplier != tempDataMultiplier)
            {
                if (inLockMode)
                    UpdateDataMultiplierRunInBack();
                else
                    ChangeAsync(AsyncCommands.ChangeDataMultiplier);
            }
        }
        #endregion

        #region Units and its bulk update
        [NonSerialized]
        private string tempUnits;

        /// <summary>
        /// Stored only; unlike MyDataMultiplier, setting it has no side effects.
        /// </summary>
        [NonSerialized]
        private string _MyUnits;
        public string MyUnits
        {
            get { return _MyUnits; }
            set
            {
                _MyUnits = value;
            }
        }

        /// <summary>
        /// Same LockChanges and DisableBoth/EnableBoth bracketing as the multiplier update, but for
        /// the unit text.
        /// </summary>
        private void UpdateUnitsSynched()
        {
            lock (Synchronization.LockChanges)
            {
                AppResources.DisableBoth("UpdateUnitsSynched");
                UpdateUnitsRunInBack();
                AppResources.EnableBoth("UpdateUnitsSynched");
            }
        }

        /// <summary>
        /// Stores the units, then pushes them to the measurement manager and the spatial and
        /// spectral scopes. Each push has its own try, so one failing consumer is logged and the
        /// others still get the units. Null consumers are skipped.
        /// </summary>
        private void UpdateUnitsRunInBack()
        {
            MyUnits = tempUnits;
            try
            {
                if (MyMeasurementManager != null)
                    MyMeasurementManager.SetYUnits(tempUnits);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
            try
            {
                if (MySpatialScope != null)
                    MySpatialScope.SetUnits(tempUnits);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
            try
            {
                if (MySpectralScope != null)
                    MySpectralScope.SetUnits(tempUnits);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        /// <summary>
        /// Mirrors the multiplier handler. String != compares text, so an event carrying the same
        /// units does nothing.
        /// </summary>
        private void MyInputConfiguration_UnitsUpdated(object sender, SingleStringEventArgs e)
        {
            tempUnits = e.Value;
            if (MyUnits != tempUnits)
            {
                if (inLockMode)
                    UpdateUnitsRunInBack();
                else
                    ChangeAsync(AsyncCommands.ChangeUnits);
            }
        }
        #endregion

        private IChannelConfiguration _MyInputConfiguration;
        /// <summary>
        /// Detaches the handlers from the old configuration before attaching them to the new one.
        /// Only the current configuration can then drive updates. The equality check stops a
        /// reassignment of the same instance from subscribing twice.
        /// </summary>
        public IChannelConfiguration MyInputConfiguration
        {
            get { return _MyInputConfiguration; }
            set
            {
                if (_MyInputConfiguration != value)
                {
                    if (_MyInputConfiguration != null)
                    {
                        MyInputConfiguration.DataMultiplierUpdated -= MyInputConfiguration_DataMultiplierUpdated;
                        MyInputConfiguration.UnitsUpdated -= MyInputConfiguration_UnitsUpdated;
                    }

                    _MyInputConfiguration = value;

                    if (value != null)
                    {
                        MyInputConfiguration.DataMultiplierUpdated += MyInputConfiguration_DataMultiplierUpdated;
                        MyInputConfiguration.UnitsUpdated += MyInputConfiguration_UnitsUpdated;
                    }

                    OnPropertyChanged("MyInputConfiguration");
                }
            }
        }

        #region Spectrum
        /// <summary>
        /// Count of samples already written into SpectrumData since the last ResetSpectralIndexers.
        /// </summary>
        [NonSerialized]
        public int SpectralDataIndex;

        [NonSerialized]
        private long _MySpectralInputStartIndex;
        /// <summary>
        /// Position in the device sample stream where the current spectrum capture starts.
        /// </summary>
        public long MySpectralInputStartIndex
        {
            get { return _MySpectralInputStartIndex; }
            set
            {
                _MySpectralInputStartIndex = value;
            }
        }

        /// <summary>
        /// Starts the next spectrum at the communicator's current ending position and clears the
        /// fill count. GatherSpectralData then reads from that position onward.
        /// </summary>
        public override void ResetSpectralIndexers()
        {
            _MySpectralInputStartIndex = DevicePackage.MyCommunicator.MyEndingPosition;
            SpectralDataIndex = 0;
        }

        /// <summary>
        /// Rewinds MyHABIV's spatial input to its first spatial sample and restarts the history
        /// position at 0 before the base reset runs.
        /// </summary>
        public override void ResetSpatialIndexers()
        {
            MyHABIV.SpatialInputIndex = MyHABIV.FirstSpatialSampleIndex;
            MyHABIV.SpatialHistoryIndex = 0;
            base.ResetSpatialIndexers();
        }
        #endregion

        #region Logging

        #region The rest
        [NonSerialized]
        public bool ShouldBeLoggedBuffered;

        private bool _ShouldBeLogged;
        /// <summary>
        /// Raises LoggingInputUpdated on every assignment, even when the value does not change.
        /// </summary>
        public bool ShouldBeLogged
        {
            get { return _ShouldBeLogged; }
            set
            {
                _ShouldBeLogged = value;
                OnLoggingInputUpdated();
                OnPropertyChanged("ShouldBeLogged");
            }
        }

        private double _MyRequiredLoggingSampleRate = 1.0;
        /// <summary>
        /// The requested logging rate. Each assignment recomputes MySelectedLoggingSampleRate,
        /// which in turn raises LoggingInputUpdated.
        /// </summary>
        public double MyRequiredLoggingSampleRate
        {
            get { return _MyRequiredLoggingSampleRate; }
            set
            {
                _MyRequiredLoggingSampleRate = value;
                UpdateLoggingDataRate();
                OnPropertyChanged("MyRequiredLoggingSampleRate");
            }
        }

        [NonSerialized]
        private double _MySelectedLoggingSampleRate = 1.0;
        /// <summary>
        /// The rate actually used, as set by UpdateLoggingDataRate.
        /// </summary>
        public double MySelectedLoggingSampleRate
        {
            get { return _MySelectedLoggingSampleRate; }
            set
            {
                _MySelectedLoggingSampleRate = value;
                OnLoggingInputUpdated();
                OnPropertyChanged("MySelectedLoggingSampleRate");
            }
        }

        [NonSerialized]
        private long _MyRecordingLength = 0;
        public long MyRecordingLength
        {
            get { return _MyRecordingLength; }
            set
            {
                _MyRecordingLength = value;
                OnPropertyChanged("MyRecordingLength");
            }
        }

        /// <summary>
        /// The backing delegate is not serialized, so subscribers are not saved with the object.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<EventArgs> LoggingInputUpdated;

        /// <summary>
        /// Raises the event with null arguments; handlers must not read them.
        /// </summary>
        protected void OnLoggingInputUpdated()
        {
            if (LoggingInputUpdated != null)
                LoggingInputUpdated(this, null);
        }

        /// <summary>
        /// Picks an integer divider of the maximum sampling rate and logs at max/divider. Example:
        /// max 10000 with a required 3000 gives Round(3.33) = 3, so 3333.33 is used. A required
        /// rate below 1 is treated as 1, which gives divider 10000 and rate 1. Math.Round on
        /// decimal rounds midpoints to even. A divider below 1 is raised to 1, so a required rate
        /// above the maximum yields the maximum.
        /// </summary>
        public void UpdateLoggingDataRate()
        {
            decimal tempRate = _MyRequiredLoggingSampleRate > 1.0 ? (decimal)_MyRequiredLoggingSampleRate : 1;
            long tempDivider = (int)Math.Round(AppResources.MyMainViewModel.BufferedMaxSamplingRate / tempRate);
            if (tempDivider < 1)
                tempDivider = 1;
            MySelectedLoggingSampleRate = (double)(AppResources.MyMainViewModel.BufferedMaxSamplingRate / tempDivider);
        }
        #endregion Logging

        #region Analysis
        /// <summary>
        /// When true, the next CollectAutoSetSpatialDataX restarts its start index at the current
        /// device ending position and clears this flag.
        /// </summary>
        public bool ResetAutoSetXAxisCollection = false;

        [NonSerialized]
        public int AutosetReachedIndex = 0;

        [NonSerialized]
        public bool IsRequiredInAnalysis = false;

        /// <summary>
        /// Starts empty. CollectAnalysisData writes up to the analysis manager's bufferedSize
        /// entries into it, so it must be at least that long when collection runs.
        /// </summary>
        [NonSerialized]
        public double[] AnalysisData = new double[0];

        [NonSerialized]
        public int AnalysisIndex = 0;
        #endregion Analysis

        #endregion Logging

        #region Other variables
        [NonSerialized]
        private HorizontalAxisBasedInputVariant _MyHABIV;
        /// <summary>
        /// Horizontal-axis parameters shared by the spatial, spectral and trigger code: rates,
        /// delays, extrapolation, sizes and ring positions.
        /// </summary>
        public HorizontalAxisBasedInputVariant MyHABIV
        {
            get { return _MyHABIV; }
            set
            {
                _MyHABIV = value;
            }
        }
        #endregion

        #region Identifier
        [NonSerialized]
        private string _IdentifierCodeName;
        public string IdentifierCodeName
        {
            get { return _IdentifierCodeName; }
            set { _IdentifierCodeName = value; }
        }
        #endregion

        public Input()
        {
        }

        /// <summary>
        /// Order matters. DevicePackage is assigned before MyDataMultiplier = 1 so that the
        /// setter's UpdateMinandMax uses the device range. myDevResources is assigned before the
        /// identifier is built from its device name. Any exception is logged and leaves the object
        /// partly initialized.
        /// </summary>
        public void InitializeInputClass(AppResources myAppResources, DevPackage myDevicePackage, int inputNo, string serialNo)
        {
            try
            {
                #region IdentifierCodeName Settings
                // The zero-based channel number is shown one-based and padded to two digits:
                // inputNo 2 gives "03", and 11 gives "12".
                string tempName = (inputNo + 1).ToString();
                if (tempName.Length < 2)
                    tempName = "0" + tempName;
                IdentifierCodeName = myDevicePackage.MyShortName + " . " + tempName + " ( " + serialNo + " )";
                #endregion End of IdentifierCodeName Settings

                this.myAppResources = myAppResources;
                DevicePackage = myDevicePackage;
                myDevResources = myDevicePackage.MyDevResources;
                MyIdentifier = new InputIdentifier { MyChannelIndex = inputNo, MyDeviceName = myDevResources.MyDeviceName, MySNo = serialNo };
                _IdentifierText = DictionaryForOperationIdentifiers.Instance.GetIdentifierString(MyIdentifier);
                // Registers the identifier text with an empty string value.
                DictionaryForOperationIdentifiers.Instance.AddIdentifiers(_IdentifierText, "");
                MyInfo = myDevResources.MyInfo;
                MyDataMultiplier = 1;
                Initialize();
                MyInputConfiguration.Refresh();
                inLockMode = false;
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        /// <summary>
        /// Limits are the device range scaled by the multiplier. Example: a range of -10..10 with a
        /// multiplier of 2 gives -20..20. With no DevicePackage, nothing is updated and the base
        /// method is not called.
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

        #region Triggered
        /// <summary>
        /// Finds the most recent crossing of myLevel in the chosen direction inside the time window
        /// from maxScanTimeA to minScanTimeB. It converts the window to spatial ring indices,
        /// searches backwards with a hysteresis band of level ± MyTriggerTolerance, and
        /// interpolates the crossing. The result is converted back to a time. When there is no
        /// crossing, the coupling is DanglingWire, or the window is not longer than this loop's
        /// spatial entries, it returns minScanTimeB with AppInfo.IsTriggered false.
        /// </summary>
        public decimal GetTriggerLocation(double myLevel, TriggerEdgeType myEdge, decimal maxScanTimeA, decimal minScanTimeB)
        {
            decimal defaultValue = minScanTimeB;
            AppInfo.IsTriggered = false;
            try
            {
                int mask = AppConstants.SpatialHistorySizeMinus1;
                int spatialSize = AppConstants.SpatialHistorySize;

                // Example: DelayRef 0, rate 1000, window 2.000 to 2.100 gives spatial indices 2000
                // to 2100, and scopeLength is 101.
                long maxSpatialRefIndex = (long)Math.Ceiling((maxScanTimeA - _MyHABIV.DelayRef) * _MyHABIV.DataRateAfterSpatialExtrapolation);
                long minSpatialRefIndex = (long)Math.Floor((minScanTimeB - _MyHABIV.DelayRef) * _MyHABIV.DataRateAfterSpatialExtrapolation);
                long scopeLength = minSpatialRefIndex - maxSpatialRefIndex + 1;

                if (MyBufferedCouplingType != CouplingType.DanglingWire)
                {
                    if (scopeLength > _MyHABIV.CurrentLoopSpatialEntries)
                    {
                        // Indices above the mask wrap with the mask, which only wraps correctly
                        // when SpatialHistorySize is a power of two. With size 1024, 2000 becomes
                        // 976 and 2100 becomes 52.
                        int startIndex = (int)(maxSpatialRefIndex > mask ? maxSpatialRefIndex & mask : maxSpatialRefIndex);
                        int endIndex = (int)(minSpatialRefIndex > mask ? minSpatialRefIndex & mask : minSpatialRefIndex);
                        // When the end wrapped below the start, adding the ring size keeps the
                        // loop counters increasing; 52 becomes 1076. Every array access masks the
                        // counter again.
                        if (endIndex < startIndex)
                            endIndex += spatialSize;
                        // In AC coupling the samples are stored with their mean in them, so the
                        // level is moved by the previous mean to compare like with like.
                        if (MyBufferedCouplingType == CouplingType.AC)
                            myLevel += previousMeanForACCoupling;
                        double tolerance = MyTriggerTolerance;

                        double aboveTreshold = myLevel + tolerance;
                        double belowTreshold = myLevel - tolerance;

                        // First scan from the newest sample back to a value at or above the upper
                        // threshold. Then continue back to a value below the lower threshold.
                        // Finding both proves a rising swing through the whole band, and noise
                        // inside the band cannot fire.
                        if (myEdge == TriggerEdgeType.Rising)
                        {
                            int cnt = endIndex;
                            for (; cnt > startIndex; cnt--)
                            {
                                if (SpatialHistory[cnt & mask] >= aboveTreshold)
                                {
                                    break;
                                }
                            }
                            int BelowTriggerLevelIdx = cnt;
                            for (; cnt > startIndex; cnt--)
                            {
                                if (SpatialHistory[cnt & mask] < belowTreshold)
                                {
                                    AppInfo.IsTriggered = true;
                                    break;
                                }
                            }
                            if (AppInfo.IsTriggered)
                            {
                                int finalIndex = cnt;
                                // Walks back from the high sample to the last one at or below the
                                // level, so that sample and the next bracket the crossing.
                                cnt = BelowTriggerLevelIdx;
                                for (; cnt > finalIndex; cnt--)
                                {
                                    if (SpatialHistory[cnt & mask] <= myLevel)
                                    {
                                        break;
                                    }
                                }
                                BelowTriggerLevelIdx = cnt;
                                cnt = finalIndex;
                                for (; cnt < BelowTriggerLevelIdx; cnt++)
                                {
                                    if (SpatialHistory[cnt & mask] >= myLevel)
                                    {
                                        break;
                                    }
                                }
                                finalIndex = cnt;
                                cnt = BelowTriggerLevelIdx;
                                // "cnt + 1 & mask" masks (cnt + 1), because + binds tighter than
                                // &. Linear interpolation example: samples 0.2 and 0.6 with level
                                // 0.5 give (0.5 - 0.2) / 0.4 = 0.75 past the lower index. Equal
                                // samples use 0.5 to avoid dividing by zero.
                                double exactTriggerLocation = ((SpatialHistory[cnt + 1 & mask] == SpatialHistory[cnt & mask] ? 0.5 : (myLevel - SpatialHistory[cnt & mask]) / (SpatialHistory[cnt + 1 & mask] - SpatialHistory[cnt & mask])) + BelowTriggerLevelIdx);

                                // Undoes the ring offset. With the numbers above, an exact
                                // location of 1000.75 gives 1000.75 - 976 + 2000 = 2024.75.
                                // Dividing by the rate and adding DelayRef turns that into a time
                                // of 2.02475.
                                decimal tempExactTriggerIndex = (decimal)exactTriggerLocation - startIndex + maxSpatialRefIndex;
                                defaultValue = tempExactTriggerIndex / _MyHABIV.DataRateAfterSpatialExtrapolation + _MyHABIV.DelayRef;
                                // A crossing interpolated past the end of the window is clamped to
                                // minScanTimeB.
                                if (defaultValue > minScanTimeB)
                                    defaultValue = minScanTimeB;
                            }
                            else
                                return defaultValue;
                        }
                        else if (myEdge == TriggerEdgeType.Falling)
                        {
                            int cnt = endIndex;
                            for (; cnt > startIndex; cnt--)
                            {
                                if (SpatialHistory[cnt & mask] <= belowTreshold)
                                {
                                    break;
                                }
                            }
                            int AboveTriggerLevelIdx = cnt;
                            for (; cnt > startIndex; cnt--)
                            {
                                if (SpatialHistory[cnt & mask] > aboveTreshold)
                                {
                                    AppInfo.IsTriggered = true;
                                    break;
                                }
                            }
                            if (AppInfo.IsTriggered)
                            {
                                int finalIndex = cnt;
                                cnt = AboveTriggerLevelIdx;
                                for (; cnt > finalIndex; cnt--)
                                {
                                    if (SpatialHistory[cnt & mask] >= myLevel)
                                    {
                                        break;
                                    }
                                }
                                AboveTriggerLevelIdx = cnt;
                                cnt = finalIndex;
                                for (; cnt < AboveTriggerLevelIdx; cnt++)
                                {
                                    if (SpatialHistory[cnt & mask] <= myLevel)
                                    {
                                        break;
                                    }
                                }
                                finalIndex = cnt;
                                cnt = AboveTriggerLevelIdx;
                                double exactTriggerLocation = ((SpatialHistory[cnt + 1 & mask] == SpatialHistory[cnt & mask] ? 0.5 : (myLevel - SpatialHistory[cnt & mask]) / (SpatialHistory[cnt + 1 & mask] - SpatialHistory[cnt & mask])) + AboveTriggerLevelIdx);

                                decimal tempExactTriggerIndex = (decimal)exactTriggerLocation - startIndex + maxSpatialRefIndex;
                                defaultValue = tempExactTriggerIndex / _MyHABIV.DataRateAfterSpatialExtrapolation + _MyHABIV.DelayRef;
                                if (defaultValue > minScanTimeB)
                                    defaultValue = minScanTimeB;
                            }
                            else
                                return defaultValue;
                        }
                    }
                }
            }
            catch (Exception f)
            {
                // A failure is logged and returns whatever time had been computed so far, or
                // minScanTimeB.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
            return defaultValue;
        }

        /// <summary>
        /// DC starts the trigger at the middle of the displayed range. Other couplings start at 0,
        /// which GetTriggerLocation offsets by the mean in AC mode.
        /// </summary>
        public double GetInitialTriggerLevel()
        {
            if (MyBufferedCouplingType == CouplingType.DC)
                return (MaxSpatialDisplayedValue + MinSpatialDisplayedValue) / 2.0;
            else
                return 0;
        }
        #endregion Triggered

        #region Basic Functions
        #region Spectral and Spatial data and resource reallocation
        /// <summary>
        /// An active input keeps its existing buffer when the size already matches
        /// MyHABIV.SpectrumSize, so repeated validation does not reallocate. An inactive one
        /// shrinks to an empty array and releases its spectrum resources.
        /// </summary>
        public override void ReAllocateDataSpaceForSpectralData()
        {
            if (IsActivatedBuffered)
            {
                if (SpectrumData == null ||
                    SpectrumData.Length != MyHABIV.SpectrumSize)
                    SpectrumData = new double[MyHABIV.SpectrumSize];
                AllocateSpectrumResources();
            }
            else
            {
                if (SpectrumData == null ||
                    SpectrumData.Length != 0)
                    SpectrumData = new double[0];
                ReleaseSpectrumResources();
            }
        }

        public override void AllocateSpectrumResources()
        {
            // Allocates only for an input active in the current bulk state. Failures are logged
            // rather than thrown to the bulk caller.
            if (IsActivatedBuffered)
            {
                try
                {
                    base.AllocateSpectrumResources();
                }
                catch (Exception f)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
                }
            }
        }

        public override void ReleaseSpectrumResources()
        {
            try
            {
                base.ReleaseSpectrumResources();
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        /// <summary>
        /// Ring of AppConstants.SpatialHistorySize samples, addressed by masking running indices.
        /// GatherSpatialData writes it; the trigger search and PrepareSpatialYData read it.
        /// </summary>
        [NonSerialized]
        public double[] SpatialHistory;

        /// <summary>
        /// Same keep-if-same-size rule as the spectral buffer, using
        /// AppConstants.SpatialHistorySize. Unlike AllocateSpectrumResources,
        /// AllocateSpatialResources itself does not check IsActivatedBuffered.
        /// </summary>
        public override void ReAllocateDataSpaceForSpatialData()
        {
            if (IsActivatedBuffered)
            {
                if (SpatialHistory == null ||
                    SpatialHistory.Length != AppConstants.SpatialHistorySize)
                    SpatialHistory = new double[AppConstants.SpatialHistorySize];
                AllocateSpatialResources();
            }
            else
            {
                if (SpatialHistory == null ||
                    SpatialHistory.Length != 0)
                    SpatialHistory = new double[0];
                ReleaseSpatialResources();
            }
        }

        public override void AllocateSpatialResources()
        {
            try
            {
                base.AllocateSpatialResources();
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        public override void ReleaseSpatialResources()
        {
            try
            {
                base.ReleaseSpatialResources();
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }
        #endregion Spectral and Spatial data and resource reallocation

        #region Gather Data
        /// <summary>
        /// Copies as many device samples as are both available and still needed into SpectrumData.
        /// It continues where the previous call stopped. Example: start 1000, SpectralDataIndex
        /// 200, ending position 1499 and SpectrumSize 256 mean reading from 1200 with 300 available
        /// and 56 remaining, so 56 are copied. When fewer samples are available than needed, later
        /// calls complete the spectrum.
        /// </summary>
        public void GatherSpectralData()
        {
            try
            {
                double[] tempInputData = myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex];
                int remainingSpectral = MyHABIV.SpectrumSize - SpectralDataIndex;
                long readStartIndex = _MySpectralInputStartIndex + SpectralDataIndex;
                // The +1 counts the sample at MyEndingPosition itself. A negative count skips the
                // loop.
                int availableSamples = (int)(DevicePackage.MyCommunicator.MyEndingPosition - readStartIndex + 1);
                // Masking with Length-1 only wraps correctly when the device buffer length is a
                // power of two.
                int maskTemp = tempInputData.Length - 1;
                int samplesToCopy = remainingSpectral > availableSamples ? availableSamples : remainingSpectral;
                for (int i = 0; i < samplesToCopy; i++)
                    SpectrumData[SpectralDataIndex++] = tempInputData[(i + readStartIndex) & maskTemp];
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }
        #endregion Gather Data

        /// <summary>
        /// Cancellation of the spectral work is expected and swallowed without logging; other
        /// failures are logged.
        /// </summary>
        public override void EvaluateSpectral()
        {
            try
            {
                base.EvaluateSpectral();
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        /// <summary>
        /// Records the communicator's current ending position as MyHABIV's maximum spatial
        /// reference index for the coming spatial gather.
        /// </summary>
        public void ConfigureBeforeSpatialDataGathering()
        {
            MyHABIV.SetMaximumSpatialRefIndex(DevicePackage.MyCommunicator.MyEndingPosition);
        }

        /// <summary>
        /// Copies CurrentLoopSpatialEntries samples from the device ring into SpatialHistory at
        /// MyHABIV's current positions. With an extrapolation of 1 it copies every sample.
        /// Otherwise it takes every Nth sample; for example, factor 4 from input 100 reads 100, 104
        /// and 108. The positions are advanced only in local copies; MyHABIV.SpatialHistoryIndex
        /// and SpatialInputIndex are left unchanged here.
        /// </summary>
        public void GatherSpatialData()
        {
            try
            {
                int mySpatialExtrapolation = _MyHABIV.SpatialExtrapolation;
                double[] tempInputData = myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex];
                int maskSpatial = AppConstants.SpatialHistorySizeMinus1;
                int inputMask = tempInputData.Length - 1;
                long historyIndexer = MyHABIV.SpatialHistoryIndex;
                long inputIndexer = MyHABIV.SpatialInputIndex;
                if (mySpatialExtrapolation == 1)
                {
                    for (int j = 0; j < _MyHABIV.CurrentLoopSpatialEntries; j++)
                    {
                        SpatialHistory[historyIndexer++ & maskSpatial] = tempInputData[inputIndexer++ & inputMask];
                    }
                }
                else
                {
                    for (int j = 0; j < _MyHABIV.CurrentLoopSpatialEntries; j++)
                    {
                        SpatialHistory[historyIndexer++ & maskSpatial] = tempInputData[inputIndexer & inputMask];
                        inputIndexer += mySpatialExtrapolation;
                    }
                }
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        /// <summary>
        /// Unrolls the ring section starting at FirstSampleIndexSpatialComputing into the linear
        /// SpatialDataY array, reallocating only when the count changes. With a 1024 ring, a start
        /// of 1020 and 8 samples read slots 1020 to 1023 and then 0 to 3, because "j + tempStart
        /// &amp; maskSpatial" masks the sum.
        /// </summary>
        public void PrepareSpatialYData()
        {
            try
            {
                int maskSpatial = AppConstants.SpatialHistorySizeMinus1;
                int tempStart = (int)(_MyHABIV.FirstSampleIndexSpatialComputing & maskSpatial);
                int tempAmount = _MyHABIV.NoOfSamplesSpatialComputing;
                if (SpatialDataY.Length != tempAmount)
                    SpatialDataY = new double[tempAmount];
                for (int j = 0; j < tempAmount; j++)
                {
                    SpatialDataY[j] = SpatialHistory[j + tempStart & maskSpatial];
                }
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        public override void EvaluateSpatial()
        {
            try
            {
                base.EvaluateSpatial();
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Exceptions from the base disposal are logged, not rethrown.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }
        #endregion Basic Functions

        #region Serialization/Deserialization
        /// <summary>
        /// Lock mode makes configuration events raised by Deserialize apply on this thread instead
        /// of queuing background changes. A null or non-Input source falls back to defaults:
        /// logged, activated, default configuration and the device's maximum sampling rate.
        /// inLockMode is cleared after the catch, so it is reset even when restoring fails.
        /// </summary>
        public override void DeSerialize(Channel source)
        {
            inLockMode = true;
            try
            {
                // The "is" test is already false for null, so null sources take the default
                // branch.
                if (source is Input && source != null)
                {

                    Input tempInput = source as Input;
                    ShouldBeLogged = tempInput.ShouldBeLogged;
                    IsActivated = tempInput.IsActivated;
                    MyInputConfiguration.Deserialize(tempInput.MyInputConfiguration);
                    // A saved required rate below 1 is replaced by the device's maximum sampling
                    // rate.
                    MyRequiredLoggingSampleRate = tempInput.MyRequiredLoggingSampleRate < 1.0 ? (double)DevicePackage.MyInfo.MaxSamplingRate : tempInput.MyRequiredLoggingSampleRate;
                }
                else
                {
                    ShouldBeLogged = true;
                    IsActivated = true;
                    MyInputConfiguration.Deserialize(null);
                    MyRequiredLoggingSampleRate = (double)DevicePackage.MyInfo.MaxSamplingRate;
                }
                base.DeSerialize(source);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
            inLockMode = false;
        }
        #endregion Serialization/Deserialization

        #region Bulk Settings
        /// <summary>
        /// Pass-through to the base; this class adds nothing at release time.
        /// </summary>
        public override void BulkReleaseRunInBack()
        {
            base.BulkReleaseRunInBack();
        }

        public override void BulkReleaseRunOnUI()
        {
            base.BulkReleaseRunOnUI();
        }

        public override void BulkValidateRunInBack()
        {
            // The buffered activation state follows IsActivated before buffers are sized.
            IsActivatedBuffered = IsActivated;
            base.BulkValidateRunInBack();
            int tempDataSize = (int)Math.Floor(500000.0/ MyHABIV.DoubleSamplingRate);
            tempDataSize = 1;
            // With the divisor at 1, the slot length is AppConstants.InputsDataBufferedSize. The
            // slot is replaced only when it is missing or a different length, which keeps existing
            // device data across validations. Readers mask with Length-1, so this size must be a
            // power of two.
            tempDataSize = AppConstants.InputsDataBufferedSize / tempDataSize;
            if (myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex] == null ||
                myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex].Length != tempDataSize)
            {
                InputDataFromDevice = new double[tempDataSize];
                myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex] = InputDataFromDevice;
            }
            // Sizing must follow the IsActivatedBuffered assignment above, because the
            // reallocation methods choose full or empty buffers from it.
            UpdateLoggingDataRate();
            ReAllocateDataSpaceForSpatialData();
            ReAllocateDataSpaceForSpectralData();
        }

        public override void BulkValidateRunOnUI()
        {
            // Adds or removes this input's measurements according to the activation state just
            // validated.
            if (IsActivatedBuffered) AddMeasurementsRunInBack(); else RemoveMeasurementsRunInBack();
            base.BulkValidateRunOnUI();
        }
        #endregion Bulk Settings

        #region AutoSet
        /// <summary>
        /// Lock mode makes configuration changes made during the base autoset apply immediately. On
        /// failure the range falls back to 0..1, the result is false, and lock mode is still
        /// cleared.
        /// </summary>
        public override bool AutoSetSpectrum(out double min, out double max)
        {
            inLockMode = true;
            bool myResult = false;
            try
            {
                myResult = base.AutoSetSpectrum(out min, out max);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
                min = 0;
                max = 1.0;
            }
            inLockMode = false;
            return myResult;
        }

        /// <summary>
        /// Fills the autoset manager's shared AutoSetData with every Nth device sample, N being
        /// CurrentExtrapolation. It continues from ReachedAutoSetIndex on each call. Example: start
        /// 1000, ending 1999, N 10, reached 50 and max 200 give (999 / 10) - 50 = 49 new samples,
        /// read from 1500, 1510 and so on. When the buffer is full, it stops buffered mode and
        /// signals ReportAutoSetInternalEvent.
        /// </summary>
        public void CollectAutoSetSpatialDataX()
        {
            try
            {
                AutoSetManager2 autosetInfo = AppResources.MyMainViewModel.MyAutoSetManager;
                int reachedIndex = autosetInfo.ReachedAutoSetIndex;
                if (ResetAutoSetXAxisCollection)
                {
                    autosetInfo.StartIndex = DevicePackage.MyCommunicator.MyEndingPosition;
                    ResetAutoSetXAxisCollection = false;
                }
                int maxAutasetIndex = autosetInfo.MaxAutoSetIndex;
                int tempExtrapolation = autosetInfo.CurrentExtrapolation;
                // Integer division drops partial steps, so a sample is taken only once a full step
                // of N device samples has arrived.
                int tempUpcomingIterations = (int)((DevicePackage.MyCommunicator.MyEndingPosition - autosetInfo.StartIndex) / tempExtrapolation) - reachedIndex;
                int tempRemainingIterations = maxAutasetIndex - reachedIndex;
                long tempInputIndexer = reachedIndex * tempExtrapolation + autosetInfo.StartIndex;
                int tempSuitableForAutoSet = tempRemainingIterations > tempUpcomingIterations ? tempUpcomingIterations : tempRemainingIterations;
                double[] internalAutoSetData = autosetInfo.AutoSetData; 
                double[] tempInputData = myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex];
                int maskForInput = tempInputData.Length - 1;
                for (int i = 0; i < tempSuitableForAutoSet; i++)
                {
                    internalAutoSetData[reachedIndex++] = tempInputData[tempInputIndexer & maskForInput];
                    tempInputIndexer += tempExtrapolation;
                }
                // Written back so the next call, possibly from another input sharing the manager,
                // resumes at the same position.
                autosetInfo.ReachedAutoSetIndex=reachedIndex;
                if (reachedIndex == maxAutasetIndex)
                {
                    AppInfo.BufferedMode = OperationalModeType.Stopped;
                    AppFlagsAndLocks.ReportAutoSetInternalEvent.Set();
                }
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
            }
        }

        public bool CollectAutoSetSpatialDataY()
        {
            // Always reports completion; no Y data is collected here.
            return true;
        }
        #endregion Auto Set

        /// <summary>
        /// Same lock-mode bracketing and 0..1 fallback as AutoSetSpectrum.
        /// </summary>
        public override bool AutoSetOscilloscope(out double min, out double max)
        {
            inLockMode = true;
            bool myResult = false;
            try
            {
                myResult = base.AutoSetOscilloscope(out min, out max);
            }
            catch (Exception f)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
                min = 0;
                max = 1.0;
            }
            inLockMode = false;
            return myResult;
        }

        #region Asynchronious Change
        /// <summary>
        /// Runs the change on a thread-pool task and returns at once. MyQueuedChangesCounter is
        /// raised under LockWorkerCounter when the task starts. The finally block lowers it even
        /// after a failure, so other code can see that changes are in flight. Commands other than
        /// the multiplier and units commands do nothing.
        /// </summary>
        public void ChangeAsync(AsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (Synchronization.LockWorkerCounter)
                {
                    Synchronization.MyQueuedChangesCounter++;
                }
                try
                {
                    try
                    {
                        switch (command)
                        {
                            case AsyncCommands.ChangeDataMultiplier:
                                UpdateDataMultiplierSynched();
                                break;
                            case AsyncCommands.ChangeUnits:
                                UpdateUnitsSynched();
                                break;
                            default:
                                break;
                        }
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (Exception f)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, f);
                    }
                }
                finally
                {
                    lock (Synchronization.LockWorkerCounter)
                    {
                        Synchronization.MyQueuedChangesCounter--;
                    }
                }
            });
        }
        #endregion Asynchronious Change

        #region Analysis
        /// <summary>
        /// Returns true when this input is not needed or its analysis buffer is full. Otherwise it
        /// copies what has arrived since AppInfo.AnalysisStartIndex and returns false. Example:
        /// start 5000, ending 5400, AnalysisIndex 100 and bufferedSize 1000 give 300 available and
        /// 900 needed. It copies positions 5100 to 5399, AnalysisIndex becomes 400, and the result
        /// is false.
        /// </summary>
        public bool CollectAnalysisData()
        {
            bool myResult = false;
            if (IsRequiredInAnalysis)
            {
                double[] tempInputData = myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex];
                int maskTemp = myDevResources.MyDataAndIndexers.InputsData[MyIdentifier.MyChannelIndex].Length - 1;
                long inputIndexer = DevicePackage.MyCommunicator.MyEndingPosition;
                long analysisStartInd = AppInfo.AnalysisStartIndex;
                // The count excludes the sample at MyEndingPosition itself, unlike
                // GatherSpectralData's +1.
                int tempAvailable = (int)(inputIndexer - analysisStartInd) - AnalysisIndex;
                int tempNeeded = AppResources.MyMainViewModel.MyAnalysisManager.bufferedSize - AnalysisIndex;
                int tempSuitableForCollection = tempNeeded > tempAvailable ? tempAvailable : tempNeeded;
                analysisStartInd += AnalysisIndex;
                for (int i = 0; i < tempSuitableForCollection; i++)
                {
                    AnalysisData[AnalysisIndex++] = tempInputData[(analysisStartInd++) & maskTemp];
                }
                if (AnalysisIndex == AppResources.MyMainViewModel.MyAnalysisManager.bufferedSize)
                    myResult = true;
            }
            else
                myResult = true;
            return myResult;
        }
        #endregion Analysis
    }
}
