using GeneralItems.Classes;
using norleZo.ApplicationWide;
using norleZo.ScopeSettings;
using Ixvotix.PlotLab;
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace norleZo.Inputs
{
    /// <summary>
    /// Details of Horizontal Axis as per Derived Data Rate input
    /// An unique combination of Sampling Rate and Delay will have one instance out of this combination. Multiple inputs 
    /// of this combination will refer to this class for Horizontal Axis Info
    /// </summary>
    public class  HorizontalAxisBasedInputVariant
    {
        public AdditionalScopeXAxis Axis { get; set; }      // Reference to the horizontal axis on Ixvotix Scope
        public int AxisIndex { get; set; }                  // Index of axis at which it is existing
        /// <summary>
        /// Sub function to adjust the axis (usually called when axis slider is adjusted).
        /// Making sure it runs on UI Thread
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void AdjustAxisRunInBack(double min, double max)
        {
            // Ixvotix axis properties are set only on the WPF UI thread, so calls from worker
            // threads are queued there with BeginInvoke and return before the axis changes.
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
            {
                // The converter is boxed as a double into the argument array so it matches the
                // delegate's third parameter type.
                object[] oo = new object[]{min,max,(double)hzToBinConverter};
                Application.Current.Dispatcher.BeginInvoke(new AdjustmentDelegate(AdjustAxisRunOnUI), oo);
            }
            else
                AdjustAxisRunOnUI(min, max, (double)hzToBinConverter);

        }

        #region Sub-function to adjust horizontal axis in application UI
        private delegate void AdjustmentDelegate(double min, double max, double converter);
        private void AdjustAxisRunOnUI(double min, double max, double converter)
        {
            try
            {
                // Slider positions are scaled by size times sampling period. Example: size 65536
                // at 1 MS/s gives a converter of 0.065536.
                double minFreq = min * converter;
                double maxFreq = max * converter;

                // Each bound sets both Value and DataValue so the displayed limits and the
                // data-space limits stay the same.
                Axis.Max.Value = maxFreq;
                Axis.Max.DataValue = maxFreq;

                Axis.Min.Value = minFreq;
                Axis.Min.DataValue = minFreq;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion Sub-function to adjust horizontal axis in application UI



        #region Extrapolation
        public int SpatialExtrapolationMinimum;             // 1
        public int SpatialSizeExtrapolatedCompensated;      // SpatialExtrapolationMinimum * DataRateMultiplier
        #endregion Extrapolation


        // Data Rate Multiplier is applied in context of reference sampling rate. Reference PossibleRates.First()
        // Value to set as 1 or 2 or 4 or 8 ...
        public int DataRateMultiplier = 1;



        public decimal DecimalSamplingRate;
        public double DoubleSamplingRate;

        public decimal DecimalSamplingPeriod;
        public double DoubleSamplingPeriod;

        public decimal DelayAbsolute = 0;
        public decimal DelayRef = 0;
        public decimal DecimalDelay;
        public double DoubleDelay;

        public decimal MultiplierFromRef = 1;
        public decimal IndexShiftSelf = 0;
        public decimal IndexShiftRef = 0;

        public decimal DataRateAfterSpatialExtrapolation; // SamplingRate / DataRateMultiplier / SpatialExtrapolationMinimum 

        public decimal DecimalSpatialPeriod;          // 1 / DataRateAfterSpatialExtrapolation ;
        public long MinIndex = 0;
        public decimal RefShift = 0;
        public decimal FirstSampleBackDelay;                  // Trigger to final sample delay assuming the delay at index 0 is Offset and the traveling is as per min sample rate
        public decimal DelayMinIndex = 0;
        public decimal DecimalSpatialExtraTimeAtStart;    // Extra time available before required start time at Horizontal Axis
        public decimal DecimalSpatialXAxisMin;          // Discussion required , for spatial slider min minus 5 % of time span used for extrapolation
        public double DoubleSpatialXAxisMin;
        public double DoubleSpatialXAxisMax;
        public decimal DecimalSpatialXAxisMax;


        [NonSerialized]
        public int CurrentLoopSpatialEntries;            // In Decimal value  no Of Entries at Per spectrum loop during Run

        public bool IsSpectrumPossible = false;

        public long NoOfSamples = 0;                               // Set during Option setup ( read from file )
        public int SpatialExtrapolation = 1;

        [NonSerialized]
        public bool IsRefVariant = false;


        public int SpectrumComputerIndex { get; set; }        // Index of spectrum computer to which it is proccessed at current time. Used in spectrum to ensure fftw plan is created for unique cases only
         #region Spectral section
        private const int maxOrder = 17;

        private int order;

        public int SpectrumOrder 
        {
            get { return order; }
        }

        // Practically of no use for Spectral section
        private int size;
        public int SpectrumSize
        {
            get { return size; }
        }

        private int halfSize;
        
        public int SpectrumHalfSize
        {
            get { return halfSize; }
        }

        /// <summary>
        /// StartSample of segment considered for possible spectrum. From this segment, a plan is created and spectrum 
        /// is displayed through Spectrum Image
        /// </summary>
        private long spectrumStartSample;

        public  long SpectrumStartSample
        {
            get { return spectrumStartSample; }
        }
        
        #endregion Spectral section


        #region Spatial Data
        /// <summary>
        /// Start sample Index in spatial computing.
        /// Idependent Variable
        /// </summary>
        public long FirstSampleIndexSpatialComputing = 0;

        public decimal TotalTimeSpatialXComputing = 0;    // startTime - EndTime  Independent Variable

        public int NoOfSamplesSpatialComputing =0;          // int value. (long)Math.Ceiling(endTime * 1000) - FirstSampleIndexSpatialComputing
        public decimal DataRateSpatialComputing = 1;

        public decimal InitialTimeSpatialComputing = 0;

        /// <summary>
        /// Generated data of size int so that it can be available at any end
        /// </summary>
        public double[] SpatialXData = new double[0];

        #endregion Spatial Data

        #region Constructor

        /// <summary>
        /// Decimal and double copies of rate and period are both kept. Decimal feeds the index
        /// arithmetic and double feeds the plotting and the equality checks.
        /// </summary>
        public HorizontalAxisBasedInputVariant(SourceInfo info)
        {
            // The shared scope is read here so that later calls to ComputeSpatialExtrapolation can
            // use its division value.
            sharedSpatialScope = AppResources.MyMainViewModel.MySharedSpatialScope;

            DecimalSamplingRate =info.SampleRateDecimal;
            DecimalSamplingPeriod = 1 /DecimalSamplingRate;
            DoubleSamplingRate = info.SampleRateDouble;
            DoubleSamplingPeriod = (double)DecimalSamplingPeriod;
            DelayAbsolute =(decimal)info.Offset;
            DoubleDelay = info.Offset;
            DataRateMultiplier = 1;                         // Will be evaluated in Inputs Variants Manager 
            NoOfSamples = info.NoOfSamples;
            IsSpectrumPossible = info.IsSpectrumPossible;

            // This runs last because it needs the sampling rate, the period and
            // IsSpectrumPossible, all set above.
            InitializeSpectrumResources();
        }
        #endregion Constructor

        #region Run

        /// <summary>
        /// Delay and index shift are measured from the reference variant, so the reference itself
        /// gets zero shift. Example: a delay 0.002 s later at 1 MS/s gives a shift of 2000 samples.
        /// </summary>
        public void RunPass1(HorizontalAxisBasedInputVariant refModel)
        {
            DelayRef = DelayAbsolute - refModel.DelayAbsolute;
            // Both multipliers are ints, so this is integer division and the remainder is dropped
            // before the result becomes decimal. Example: 1/2 gives 0.
            MultiplierFromRef =  DataRateMultiplier / refModel.DataRateMultiplier;
            IndexShiftSelf = DelayRef * DecimalSamplingRate;
            IndexShiftRef = DelayRef * refModel.DecimalSamplingRate;
        }


        public void RunPass2_ForRef(decimal indexShiftRefMax)
        {
            // Rounds the largest reference shift up to a whole multiple of DataRateMultiplier.
            // Example: a shift of 5.3 with multiplier 4 gives 8.
            MinIndex = (long)Math.Ceiling(indexShiftRefMax / DataRateMultiplier ) * DataRateMultiplier ;
        }

        /// <summary>
        /// The reference keeps the MinIndex from RunPass2_ForRef. Every other variant maps that
        /// index into its own sample space.
        /// </summary>
        public void RunPass2(HorizontalAxisBasedInputVariant refModel, decimal refShift)
        {
            if (refModel != this)
                MinIndex = (long)Math.Floor(MultiplierFromRef * ((decimal)refModel.MinIndex - IndexShiftRef));


            // Leftover time between the shared start and this variant's MinIndex sample. It is not
            // a whole sample because of the floor above.
            DelayMinIndex = refShift - ((decimal)MinIndex + IndexShiftRef) / this.DecimalSamplingRate;

        }



        /// <summary>
        /// Floor returns the local sample at or before the reference index. GetLocalDelay gives the
        /// time left over after that sample.
        /// </summary>
        public long GetLocalIndex(long refIndex)
        {
            return (long)Math.Floor(MultiplierFromRef * ((decimal)refIndex - IndexShiftRef ));
        }

        public decimal GetLocalDelay(long localIndex, long refIndex)
        {
            return (MultiplierFromRef * ((decimal)refIndex - IndexShiftRef ) - localIndex) * DecimalSamplingPeriod;
        }


        #endregion Run

        #region Spatial Setup
        /// <summary>
        /// <value>
        /// Based on timebase and sample rate at log 10 scale. Index of sample matching its equivalent index at reference input
        /// will be indentified
        /// </value>
        /// 
        /// 
        /// Compute setup for spatial axis evaluation
        /// </summary>
        public void ComputeSpatialExtrapolation()
        {
            // The visible span is ten divisions. Example: 0.01 s per division gives 0.1 s.
            decimal preTotalTime = ((decimal)sharedSpatialScope.MyDivision.MyValue * 10);
            long estimatedTotalSamples = (long)Math.Ceiling(preTotalTime * DecimalSamplingRate) + 2;

            // Decimation keeps about 2000 points or fewer on screen. Example: 0.1 s at 1 MS/s is
            // 100002 samples, giving a step of 51.
            SpatialExtrapolation = (int)Math.Ceiling(estimatedTotalSamples * 1d / 2000);   // Higher value for fewer lines

            DataRateAfterSpatialExtrapolation = DecimalSamplingRate / this.SpatialExtrapolation;

            // The two extra entries cover a partial sample at each end of the span.
            CurrentLoopSpatialEntries = (int)(preTotalTime * this.DataRateAfterSpatialExtrapolation + 2);
        }


        public void ComputeFirstSpatialSampleIndex(long maxIndexRef)
        {
            FirstSpatialSampleIndex = (long)Math.Floor(MultiplierFromRef * ((decimal)maxIndexRef - IndexShiftRef));
        }

        [NonSerialized]
        public long FirstSpatialSampleIndex;
        #endregion Spatial Setup

        /// <summary>
        /// Builds the time points relative to the middle of the window, from minus timeSpanBy2 to
        /// plus timeSpanBy2.
        /// </summary>
        public void PrepareSpatialXData(decimal startTime, decimal endTime, decimal fileEndTime, decimal timeSpanBy2)
        {
            DataRateSpatialComputing = DataRateAfterSpatialExtrapolation;
            decimal variation, startPoint;
            decimal backDelayStart = startTime - DelayRef;
            decimal backDelayEnd = endTime - DelayRef;

            variation = backDelayStart * DecimalSamplingRate;

            // When the requested start is at or after this channel's first sample, drawing starts
            // at the sample just before it. Otherwise drawing starts at sample 0 and the axis
            // start is moved right.
            if (backDelayStart >= 0)
            {
                FirstSampleIndexSpatialComputing = (long)Math.Floor(variation);
                startPoint = variation - FirstSampleIndexSpatialComputing;  // within two samples {0 ... sampleDuration}
                InitialTimeSpatialComputing = -(startPoint / this.DataRateAfterSpatialExtrapolation) - timeSpanBy2;
                TotalTimeSpatialXComputing = timeSpanBy2 - InitialTimeSpatialComputing;
            }
            else
            {
                FirstSampleIndexSpatialComputing = (long)Math.Ceiling(variation);
                startPoint = FirstSampleIndexSpatialComputing - variation;  // within two samples {0 ... sampleDuration}
                decimal refToReqdStartTimeDif = -(startPoint / this.DataRateAfterSpatialExtrapolation);               // Delay between sample and required starting time
                decimal totalDelayToRequired = refToReqdStartTimeDif - backDelayStart;     // time by which index shifting is required
                FirstSampleIndexSpatialComputing = 0;
                backDelayEnd = backDelayEnd - totalDelayToRequired;        // dropping FirstSample and computing end delay from this module
                InitialTimeSpatialComputing = totalDelayToRequired - timeSpanBy2;           // This is positive time and expected - Should be from x-backDelayStart
                TotalTimeSpatialXComputing = timeSpanBy2 - InitialTimeSpatialComputing;

            }

            // The extra point takes in the end of the range. The count is then clipped below so
            // the last decimated index stays inside the file.
            NoOfSamplesSpatialComputing = (int)Math.Ceiling(TotalTimeSpatialXComputing * DataRateAfterSpatialExtrapolation) + 1;

            long iEndSample = FirstSampleIndexSpatialComputing + ((NoOfSamplesSpatialComputing - 1) * SpatialExtrapolation);
            if (iEndSample >= NoOfSamples)
            {
                // Keeps FirstSampleIndex plus (count - 1) times SpatialExtrapolation below
                // NoOfSamples.
                NoOfSamplesSpatialComputing = (int)Math.Floor((decimal)(NoOfSamples - FirstSampleIndexSpatialComputing) / SpatialExtrapolation);
            }


            if (FirstSampleIndexSpatialComputing + ((NoOfSamplesSpatialComputing - 1) * SpatialExtrapolation) >= NoOfSamples)
            {
                throw new Exception();
            }

            // The count can go negative when the first index is past the end of the file. In that
            // case no points are drawn.
            if (NoOfSamplesSpatialComputing < 0) NoOfSamplesSpatialComputing = 0;

            //  Horizontal Axis Points
            double spatialPeriod = (double)(1 / this.DataRateAfterSpatialExtrapolation);
            // The array is reused when its size has not changed. This avoids a new allocation on
            // every pass.
            if(SpatialXData.Length != NoOfSamplesSpatialComputing) SpatialXData =new double[NoOfSamplesSpatialComputing];
            if(NoOfSamplesSpatialComputing > 0)
            {
                SpatialXData[0] = (double)InitialTimeSpatialComputing;
                for (int i = 1; i < NoOfSamplesSpatialComputing; i ++) SpatialXData[i] = SpatialXData[i - 1] + spatialPeriod;
            }
        }

        #region Spectral Setup
        private void InitializeSpectrumResources()
        {
            if (IsSpectrumPossible)
            {
                double pow17 = Math.Pow(2, maxOrder);
                double maxDataStretchSupported = 3;
                // The spectrum size is limited to one third of the sample rate and to 2^17.
                // Setting 2^17 + 1 keeps log2 at exactly 17 after the floor. Example: 1 MS/s gives
                // 333333, which clamps to 131073 and gives order 17.
                double maxSpectralSizeThatCanBeConsidered = Math.Floor(DoubleSamplingRate / maxDataStretchSupported);
                if (maxSpectralSizeThatCanBeConsidered > pow17) maxSpectralSizeThatCanBeConsidered = pow17 + 1;
                order = (int)Math.Floor(Math.Log(maxSpectralSizeThatCanBeConsidered, 2));
                size = (int)Math.Pow(2, order);     // Practically of no use for Spectral section
                halfSize = size / 2;
                hzToBinConverter = size * DecimalSamplingPeriod;
            }
        }

        private decimal hzToBinConverter;

        public decimal HzToBinConverter
        {
            get { return hzToBinConverter; }
        }


        /// <summary>
        /// Evaulates Start Sample of spectrum. Performance increases by taking only required part
        /// </summary>
        /// <param name="CenterTime"></param>
        public void EvaluateSpectrum(double CenterTime)
        {
            if (IsSpectrumPossible)
            {
                // Casting to long truncates toward zero. A center time before the delay therefore
                // gives a negative or zero index, and the start sample is then set to 0.
                long iCenterSample = (long)((CenterTime - DoubleDelay) * DoubleSamplingRate);
                if (halfSize > iCenterSample)
                    spectrumStartSample = 0;
                else if (iCenterSample + halfSize >= NoOfSamples)
                    spectrumStartSample = NoOfSamples - size - 1;
                else
                    spectrumStartSample = iCenterSample - halfSize;
            }

        }

        #endregion Spectral Setup
        public bool IsEqual(SourceInfo info)
        {
            // Exact double equality is used. Two channels share a variant only when their rate and
            // offset are bit-identical.
            return (info.SampleRateDouble == DoubleSamplingRate) && (info.Offset == DoubleDelay);
        }

        [NonSerialized]
        private SharedSpatialScope sharedSpatialScope = null;

       
    }
}
