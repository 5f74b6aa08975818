using GeneralItems.Classes;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Online.ApplicationWide;
using Online.ScopeSettings;

namespace Online.Inputs
{
    /// <summary>
    /// Holds the per-channel timing relation to the reference channel, the spatial time axis and
    /// the spectrum size; one instance is shared by all inputs with the same rate and delay.
    /// </summary>
    public class HorizontalAxisBasedInputVariant : BindableBase
    {
        public int DataRateMultiplier;
        public decimal DelayAbsolute;

        public decimal DelayRef;
        public decimal MultiplierFromRef;
        public decimal IndexShiftSelf;
        public decimal IndexShiftRef;
        public long MinIndex;
        public decimal RefShift;
        public decimal DelayMinIndex;

        public int SpatialExtrapolationMinimum;
        [NonSerialized]
        public bool IsRefVariant = false;

        public void RunPass1(HorizontalAxisBasedInputVariant refModel)
        {
            DelayRef = DelayAbsolute - refModel.DelayAbsolute;
            // The division runs in decimal, so a multiplier of 3 over a reference of 2 gives 1.5.
            MultiplierFromRef = (decimal)DataRateMultiplier / refModel.DataRateMultiplier;
            // IndexShiftSelf uses this channel's own rate; IndexShiftRef uses the reference
            // channel's rate, since it is subtracted from reference indices.
            IndexShiftSelf = DelayRef * DecimalSamplingRate;
            IndexShiftRef = DelayRef * refModel.DecimalSamplingRate;
        }

        public void RunPass2_ForRef(decimal indexShiftRefMax)
        {
            // Rounds the largest reference shift up to a whole multiple of DataRateMultiplier,
            // e.g. shift 7.2 with multiplier 4 gives ceiling(1.8)=2, so MinIndex 8.
            MinIndex = (long)Math.Ceiling(indexShiftRefMax / DataRateMultiplier) * DataRateMultiplier;
        }

        /// <summary>
        /// Must run after RunPass2_ForRef on the reference, because non-reference variants read
        /// refModel.MinIndex.
        /// </summary>
        public void RunPass2(HorizontalAxisBasedInputVariant refModel, decimal refShift)
        {
            // The reference keeps the MinIndex set by RunPass2_ForRef; every other channel maps
            // that reference index into its own index space.
            if (refModel != this)
                MinIndex = (long)Math.Floor(MultiplierFromRef * ((decimal)refModel.MinIndex - IndexShiftRef));
            // Fractional time left between this channel's MinIndex and the reference start, in the
            // sampling rate's time unit.
            DelayMinIndex = refShift - ((decimal)MinIndex + IndexShiftRef) / DecimalSamplingRate;
        }

        public long GetLocalIndex(long refIndex)
        {
            // Floor picks the local sample at or before the reference instant; GetLocalDelay gives
            // the leftover fraction.
            return (long)Math.Floor(MultiplierFromRef * ((decimal)refIndex - IndexShiftRef));
        }

        public decimal GetLocalDelay(long localIndex, long refIndex)
        {
            // Fractional part of the mapped index times the period, so it is non-negative whenever
            // localIndex came from GetLocalIndex for the same refIndex.
            return (MultiplierFromRef * ((decimal)refIndex - IndexShiftRef) - localIndex) * DecimalSamplingPeriod;
        }
        // Spatial
        public int SpatialExtrapolation = 1;              // Actual extrapolation needed to display correctly
        public int SpatialSizeExtrapolatedCompensated;    // Size per channel of Data (in one XChannel)
        public decimal DecimalSamplingRate;               // Channel sampling rate in MHz
        public double DoubleSamplingRate;
        public decimal DecimalSamplingPeriod;             // Channel sampling period in microseconds
        public double DoubleSamplingPeriod;
        public decimal DecimalDelay;                      // Channel Delay in ms
        public double DoubleDelay;

        public decimal DecimalSpatialPeriod;                        // SpatialPeriod in us, precise

        public decimal FirstSampleBackDelay;                       // First sample delay shift of spatial samples
        public decimal DecimalSpatialExtraTimeAtStart;            // Time before first spatial x axis timing (in us, for calculations)
        public decimal DecimalSpatialXAxisMin;                    // Min for spatial x axis (in ms, for calculations)
        public double DoubleSpatialXAxisMin;                      // Min for spatial x axis (in ms, for mechanisms)
        public double DoubleSpatialXAxisMax;                      // Max for spatial x axis (in ms, for mechanisms)
        public decimal DecimalSpatialXAxisMax;                    // Max for spatial x axis (in ms, for calculations)

        public decimal DataRateAfterSpatialExtrapolation;         // DecimalSamplingRate / SpatialExtrapolation

        [NonSerialized]
        public long SpatialInputIndex;                                 // Running spatial input index
        [NonSerialized]
        public long SpatialHistoryIndex;                               // Running spatial history size
        [NonSerialized]
        public int CurrentLoopSpatialEntries;                  // Number of entries at SpatialInputIndex per loop
        [NonSerialized]
        private Online.ScopeSettings.SharedSpatialScope sharedSpatialScope = null;
        [NonSerialized]
        public long FirstSpatialSampleIndex = 0;                       // First sample index at SpatialInput
        [NonSerialized]
        public decimal maximumSpatialRefIndex;                        // Maximum Spatial Ref Index

        public long FirstSampleIndexSpatialComputing = 0;
        public decimal TotalTimeSpatialXComputing = 0;
        public int NoOfSamplesSpatialComputing = 0;

        public decimal DataRateSpatialComputing = 1;
        public decimal InitialTimeSpatialComputing = 0;

        public double[] SpatialXData = new double[0];

        // Spectrum and general
        private const int maxOrder = AppConstants.CoarseOrder;
        private int order;
        public int SpectrumOrder { get { return order; } }
        private int size;
        public int SpectrumSize { get { return size; } }
        private int halfSize;
        public int SpectrumHalfSize { get { return halfSize; } }
        private decimal hzToBinConverter;
        public decimal HzToBinConverter { get { return hzToBinConverter; } }
        public int SpectrumComputerIndex { get; set; }

        private bool previousHigh = false;

        /// <summary>
        /// Rates, periods and delay are taken once from the device package; IsEqual later compares
        /// only rate and delay to reuse the variant.
        /// </summary>
        public HorizontalAxisBasedInputVariant(Input relevantInput)
        {
            sharedSpatialScope = Online.ApplicationWide.AppResources.MyMainViewModel.MySharedSpatialScope;
            DecimalSamplingRate = relevantInput.DevicePackage.DecimalBufferedDataRate;
            DecimalSamplingPeriod = relevantInput.DevicePackage.DecimalBufferedDataPeriod;
            DoubleSamplingRate = relevantInput.DevicePackage.DoubleBufferedDataRate;
            DoubleSamplingPeriod = relevantInput.DevicePackage.DoubleBufferedDataPeriod;
            DelayAbsolute = relevantInput.DevicePackage.DecimalDelay;
            DataRateMultiplier = (int)relevantInput.DevicePackage.MyBufferedDataRateMultiplier;

            InitializeSpectrumResources();
        }

        public void ComputeSpatialExtrapolation()
        {
            // Ten divisions of the shared spatial scope give the visible x range.
            decimal xAxisRangeInMicroseconds = (decimal)sharedSpatialScope.MyDivision.MyValue * 10;
            long maximumSizeExtrapolatedOrNot = (long)Math.Ceiling(xAxisRangeInMicroseconds * DecimalSamplingRate) + 2;  // One more to always be > size, one to compensate for margins first and last
            // Chooses the smallest whole step that keeps the samples across the range at or below
            // 2000, e.g. 4500 samples gives an extrapolation of 3.
            SpatialExtrapolation = (int)Math.Ceiling((maximumSizeExtrapolatedOrNot * 1.0) / AppConstants.MaxSamplesPerScreen);
            // Effective rate of the decimated spatial history; every spatial index-to-time
            // conversion below divides by this.
            DataRateAfterSpatialExtrapolation = DecimalSamplingRate / SpatialExtrapolation;
        }

        public void ComputeFirstSpatialSampleIndex(long maxIndexRef)           // Computed before computation of spatial extrapolation ... for same index ... so when recompute everything will get set
        {
            FirstSpatialSampleIndex = (long)Math.Floor(MultiplierFromRef * ((decimal)maxIndexRef - IndexShiftRef));
        }

        public void ResetMaximumSpatialRefIndex()
        {
            // MaxValue means no limit yet, so the first SetMaximumSpatialRefIndex always takes
            // effect.
            maximumSpatialRefIndex = decimal.MaxValue;
        }

        public void SetMaximumSpatialRefIndex(long index)
        {
            // Inverse of GetLocalIndex: converts a local index back to the reference index space,
            // and only the smallest value seen is kept.
            decimal refIndex = index / MultiplierFromRef + IndexShiftRef;
            if (refIndex < maximumSpatialRefIndex)
                maximumSpatialRefIndex = refIndex;
        }

        public void ConfigureBeforeSpatialGathering(decimal maxMaximumSpatialRefIndex)            // Called before spatial data gathering, to get upper limit for this loop
        {
            // Upper limit from the slowest-arriving channel, mapped to this channel's index, so
            // all channels gather up to the same instant.
            long currentLoopMaxIndex = (long)Math.Floor(MultiplierFromRef * (maxMaximumSpatialRefIndex - IndexShiftRef));
            long overHeadDataForSpatial = currentLoopMaxIndex - SpatialInputIndex;
            // Whole decimated entries only; a remainder under SpatialExtrapolation waits for the
            // next loop, and a negative gap gives zero.
            CurrentLoopSpatialEntries = overHeadDataForSpatial < 0 ? 0 : (int)(overHeadDataForSpatial / SpatialExtrapolation);
        }

        /// <summary>
        /// Must follow the gathering loop that used CurrentLoopSpatialEntries, or the input index
        /// and history size fall out of step.
        /// </summary>
        public void ConfigureAfterSpatialGathering()
        {
            SpatialInputIndex += CurrentLoopSpatialEntries * SpatialExtrapolation;
            SpatialHistoryIndex += CurrentLoopSpatialEntries;
        }

        public void GetTriggerLimits(decimal triggerTimeFromStart, decimal triggerTimeFromEnd, out decimal scanTimeA, out decimal scanTimeB, out decimal receivedTimeLimit)
        {
            // Trigger times are turned into decimated history entries, rounded up.
            long additionalInHistorySamplesFromStart = (long)Math.Ceiling(triggerTimeFromStart * DataRateAfterSpatialExtrapolation);
            long historyIndex = SpatialHistoryIndex - 1;
            // Until the history has wrapped, counting starts from entry zero; after that it starts
            // from the oldest retained entry.
            long historyIndexAtStart = historyIndex < AppConstants.SpatialHistorySize ? additionalInHistorySamplesFromStart : historyIndex - AppConstants.SpatialHistorySize + additionalInHistorySamplesFromStart;
            // Adding DelayRef puts the times on the reference channel's time base so channels can
            // be compared; it undoes the (time - DelayRef) * rate that gives the indices.
            scanTimeA = historyIndexAtStart / DataRateAfterSpatialExtrapolation + DelayRef;

            long additionalInHistorySamplesFromEnd = (long)Math.Ceiling(triggerTimeFromEnd * DataRateAfterSpatialExtrapolation);
            long historyIndexAtEnd = historyIndex - additionalInHistorySamplesFromEnd;
            scanTimeB = historyIndexAtEnd / DataRateAfterSpatialExtrapolation + DelayRef;

            receivedTimeLimit = historyIndex / DataRateAfterSpatialExtrapolation + DelayRef;
        }

        public void PrepareSpatialXData_AcquirePass(decimal startTime, bool enoughSamples, decimal receivedTimeLimit, decimal timeSpanBy2)
        {
            DataRateSpatialComputing = DataRateAfterSpatialExtrapolation;

            if (enoughSamples)
            {
                // Fractional history index of the start time on this channel's decimated time
                // base.
                decimal initialIndex = (startTime - DelayRef) * DataRateSpatialComputing;
                try
                {
                    // A failed cast from an out-of-range value is swallowed, and the previous
                    // FirstSampleIndexSpatialComputing stays.
                    FirstSampleIndexSpatialComputing = (long)Math.Floor(initialIndex);               // First sample index
                }
                catch (Exception ex) { };

                decimal offset = initialIndex - FirstSampleIndexSpatialComputing;
                // Note that it is important to capture the computing sample index first ...
                // This is then used to obtain the time from here on
                InitialTimeSpatialComputing = -(offset / DataRateSpatialComputing) - timeSpanBy2;

                TotalTimeSpatialXComputing = timeSpanBy2 - InitialTimeSpatialComputing;             // i.e. require samples
            }
            else
            {
                // Without enough samples, everything received so far is shown from index zero.
                FirstSampleIndexSpatialComputing = 0;
                TotalTimeSpatialXComputing = receivedTimeLimit - DelayRef;
                InitialTimeSpatialComputing = timeSpanBy2 - (receivedTimeLimit - DelayRef);
            }

            // The +1 counts both endpoints, e.g. 10 us at 1 sample/us gives 11 points.
            NoOfSamplesSpatialComputing = (int)Math.Ceiling(TotalTimeSpatialXComputing * DataRateSpatialComputing) + 1;

            // Flags a window that would read at or past the newest history entry.
            if (enoughSamples && NoOfSamplesSpatialComputing > 1 && FirstSampleIndexSpatialComputing + NoOfSamplesSpatialComputing - 1 >= SpatialHistoryIndex)
                previousHigh = true;
            else
                previousHigh = false;
        }

        public void PrepareSpatialXData_DisplayPass()
        {
            //Do not compute the time out of here because sometimes gives NaN but acquire and publish prepare are not synchronous 
            double spatialTimespanInMilliSeconds = (double)(1 / DataRateSpatialComputing);
            if (!(SpatialXData.Length == NoOfSamplesSpatialComputing))
                try
                {
                    // Reallocated only when the count changes; a failed allocation is swallowed
                    // and the old array is kept.
                    SpatialXData = new double[NoOfSamplesSpatialComputing];
                }
                catch (Exception ex) { };
            if (NoOfSamplesSpatialComputing > 0)
            {
                SpatialXData[0] = (double)InitialTimeSpatialComputing;
                // Points are built by repeated addition of one period from the initial time.
                for (int i = 1; i < NoOfSamplesSpatialComputing; i++)
                    SpatialXData[i] = SpatialXData[i - 1] + spatialTimespanInMilliSeconds;
            }
        }

        public bool IsEqual(Input sourceInput)
        {
            return DecimalSamplingRate == sourceInput.DevicePackage.DecimalBufferedDataRate && DelayAbsolute == sourceInput.DevicePackage.DecimalDelay;
        }

        // Spectrum Region 
        private void InitializeSpectrumResources()
        {
            // Only FFT size defined below
            double maxSpectrumSize = Math.Pow(2, maxOrder);
            // The divisor sets the smallest spectrum bin relative to the sampling rate.
            double binDivisor = 3;              // To get max of 100 Hz frequency resolution
            double sampleCount = Math.Floor(DoubleSamplingRate / binDivisor);
            // Clamps to just above 2^17 so the floor of log2 below never exceeds maxOrder.
            if (sampleCount > maxSpectrumSize)
                sampleCount = maxSpectrumSize + 1;

            // Largest power of two not above the clamped count, e.g. 5000 gives order 12, size
            // 4096.
            order = (int)Math.Floor(Math.Log(sampleCount, 2));
            size = (int)Math.Pow(2.0, order);
            halfSize = size / 2;

            // Size times period; multiplying a frequency by this gives its bin index for this
            // channel.
            hzToBinConverter = size * DecimalSamplingPeriod;                  // Applies for a N-Sample series at any f_sampling
        }

        public Ixvotix.PlotLab.AdditionalScopeXAxis Axis { get; set; }

        public int AxisIndex { get; set; }

        public void AdjustAxisRunInBack(double min, double max)
        {
            // PlotLab axes must be changed on the UI thread, so calls from other threads are
            // queued rather than run.
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
                Application.Current.Dispatcher.BeginInvoke(new AdjustmentDelegate(AdjustAxisRunOnUI), min, max, (double)hzToBinConverter);
            else
                AdjustAxisRunOnUI(min, max, (double)hzToBinConverter);
        }

        private delegate void AdjustmentDelegate(double min, double max, double converter);

        private void AdjustAxisRunOnUI(double min, double max, double converter)
        {
            try
            {
                double bottom = min * converter;
                double top = max * converter;
                Axis.Max.Value = top;
                Axis.Max.DataValue = top;
                Axis.Min.Value = bottom;
                Axis.Min.DataValue = bottom;
            }
            catch (Exception ex) { ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex); }
        }
    }
}
