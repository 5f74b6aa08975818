using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Online.ApplicationWide;
using Online.ScopeSettings;

// Master parameters at spatial level and sampling comparison at sample level
// This class manager handles 1st relation between variants and global, keeping all memory (variants) alive and in memory
// This class is responsible for relative shifts between inputs of same type but with variable sampling rates
// It handles a diversity of shares devices with different sampling settings and the resulting data manipulation
// Different relative shifts must be computed for spatial, global samples, spectrum and resampling

namespace Online.Inputs
{
    /// <summary>
    /// Keeps one variant per distinct rate/delay pair and works out each one's shifts against the
    /// slowest channel.
    /// </summary>
    public class HorizontalAxisBasedInputVariantsManager
    {
        #region Public "All level" methods

        public HorizontalAxisBasedInputVariant RefVariant;

        public void ComputeSpatialExtrapolations()
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].ComputeSpatialExtrapolation();
            }
        }

        public void ComputeFirstSpatialSampleIndex(long maxIndexRef)
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].ComputeFirstSpatialSampleIndex(maxIndexRef);
            }
        }

        public void ResetSpatialDataGathering()
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].ResetMaximumSpatialRefIndex();
            }
        }

        /// <summary>
        /// The smallest maximum over all variants is the furthest reference index every channel has
        /// already reached.
        /// </summary>
        private decimal GetRefLimit()
        {
            decimal maximumRefIndex = decimal.MaxValue;
            for (int i = 0; i < allVariants.Count; i++)
            {
                if (allVariants[i].maximumSpatialRefIndex < maximumRefIndex)
                    maximumRefIndex = allVariants[i].maximumSpatialRefIndex;
            }
            return maximumRefIndex;
        }

        public void ConfigureBeforeSpatialDataGathering()
        {
            var minLimit = GetRefLimit();
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].ConfigureBeforeSpatialGathering(minLimit);
            }
        }

        public void ConfigureAfterSpatialDataGathering()
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].ConfigureAfterSpatialGathering();
            }
        }

        public bool GetTriggerLimits(decimal triggerTimeFromStart, decimal triggerTimeFromEnd, out decimal maxScanTimeA, out decimal minScanTimeB, out decimal receivedTimeLimit)
        {
            maxScanTimeA = decimal.MinValue;
            minScanTimeB = decimal.MaxValue;
            receivedTimeLimit = decimal.MaxValue;

            decimal scanTimeA, scanTimeB, receivedTimeEnd;
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].GetTriggerLimits(triggerTimeFromStart, triggerTimeFromEnd, out scanTimeA, out scanTimeB, out receivedTimeEnd);
                if (maxScanTimeA < scanTimeA)
                    maxScanTimeA = scanTimeA;
                if (minScanTimeB > scanTimeB)
                    minScanTimeB = scanTimeB;
                if (receivedTimeLimit > receivedTimeEnd)
                    receivedTimeLimit = receivedTimeEnd;
            }

            // Enough only when the window start is before its end and both are positive on the
            // reference time base.
            bool enoughSamples = minScanTimeB > maxScanTimeA && minScanTimeB > 0 && maxScanTimeA > 0;
            return enoughSamples;
        }

        public void PrepareSpatialXData_AcquirePass(decimal startTime, bool enoughSamples, decimal receivedTimeLimit, decimal timeSpanBy2)
        {
            for (int i = 0; i < allVariants.Count; i++)
                allVariants[i].PrepareSpatialXData_AcquirePass(startTime, enoughSamples, receivedTimeLimit, timeSpanBy2);
        }

        public void PrepareSpatialXData_DisplayPass()
        {
            for (int i = 0; i < allVariants.Count; i++)
                allVariants[i].PrepareSpatialXData_DisplayPass();
        }

        internal HorizontalAxisBasedInputVariant GetVariant(Input tempInput)
        {
            HorizontalAxisBasedInputVariant variant = null;
            lock (allVariants)
            {
                for (int i = 0; i < allVariants.Count; i++)
                {
                    // The first variant with the same rate and delay is reused, so channels that match
                    // share one axis and one history.
                    if (allVariants[i].IsEqual(tempInput))
                    {
                        variant = allVariants[i];
                        break;
                    }
                }
                if (variant == null)
                {
                    variant = new HorizontalAxisBasedInputVariant(tempInput);
                    // The axis is attached asynchronously when called off the UI thread, so Axis may
                    // still be null right after this returns.
                    SupplyVariantAnAxisForSpectrumRunInBack(variant);
                    allVariants.Add(variant);
                }
            }
            return variant;
        }

        internal void ClearVariants()
        {
            allVariants.Clear();
            RefVariant = null;            // Should not be needed ... but to double aprotect
        }

        internal void SetReference()
        {
            // The slowest channel becomes the reference; when rates tie, the first one found is
            // kept. With no variants, indexing at zero throws.
            int refIndex = 0;
            decimal minSampling = decimal.MaxValue;
            for (int i = 0; i < allVariants.Count; i++)
            {
                if (allVariants[i].DecimalSamplingRate < minSampling)
                {
                    minSampling = allVariants[i].DecimalSamplingRate;
                    refIndex = i;
                }
            }
            RefVariant = allVariants[refIndex];
            RefVariant.IsRefVariant = true;
        }

        /// <summary>
        /// Requires SetReference first; pass 1 must finish for every variant before pass 2, because
        /// MinIndex depends on the largest shift.
        /// </summary>
        internal void SetReferenceBasedParams()
        {
            // Pass 1 ... DelayRef, MultiplierFromRef, IndexShiftRef
            decimal maxIndexShiftRef = decimal.MinValue;

            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].RunPass1(RefVariant);
                if (maxIndexShiftRef < allVariants[i].IndexShiftRef)
                    maxIndexShiftRef = allVariants[i].IndexShiftRef;
            }

            // Pass 2.1 ... Special for ref variant
            RefVariant.RunPass2_ForRef(maxIndexShiftRef);

            // Pas 2.2 ... MinIndex
            decimal refShift = RefVariant.MinIndex / RefVariant.DecimalSamplingRate;
            for (int i = 0; i < allVariants.Count; i++)
                allVariants[i].RunPass2(RefVariant, refShift);
        }

        public void SetSpectrumXAxis(double min, double max)
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].AdjustAxisRunInBack(min, max);
            }
        }

        private void SupplyVariantAnAxisForSpectrumRunInBack(HorizontalAxisBasedInputVariant variant)
        {
            // During the startup this function get called on multiple threads ... one my have already swtiched to UI (variant creation on UI)
            // Other still be in threads (startup sorting and variant creation)
            // Suppy axis occurs looging at a UI element (lock on it) if that does not occur on the UI thread ... the app completely hangs up 
            // This is why the application is run on the UI if running in background ...note that if this run is syncronous AND occurs likely on two
            // different threads that application freezes .... this is why it is BEGIN INVOKE
            if (Dispatcher.FromThread(Thread.CurrentThread) != Application.Current.Dispatcher)
                Application.Current.Dispatcher.BeginInvoke(new Action(() => SupplyVariantAnAxisForSpectrumRunOnUI(variant)));
            else
                SupplyVariantAnAxisForSpectrumRunOnUI(variant);
        }

        private void SupplyVariantAnAxisForSpectrumRunOnUI(HorizontalAxisBasedInputVariant variant)
        {
            try
            {
                variant.AxisIndex = GetFreeSpectrumXAxisIndex();
                // Additional axes are numbered from one, so axis N lives at list position N-1, and
                // the list is grown until it holds that many.
                while (AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes.Count < variant.AxisIndex)
                    AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes.Add();

                variant.Axis = AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes[variant.AxisIndex - 1].Axis;   // Individual axis attached to input
                IxvotixMethods.InitializeXAxis(variant.Axis);
            }
            catch (Exception ex) { ErrorFileStream.Write(this.GetType().Name, MethodInfo.GetCurrentMethod().Name, ex); }
        }

        /// <summary>
        /// Returns the lowest index from one upward that no variant uses yet, so indices freed by
        /// removals get reused.
        /// </summary>
        private int GetFreeSpectrumXAxisIndex()
        {
            int suppliedIndex = 0;
            while (true)
            {
                suppliedIndex++;
                HorizontalAxisBasedInputVariant existingVariant;
                lock (allVariants) existingVariant = allVariants.Find(x => x.AxisIndex == suppliedIndex);
                if (existingVariant == null)
                    break;
            }
            return suppliedIndex;
        }

        /// <summary>
        /// Each distinct order appears once in first-seen order; SpectrumComputerIndex points at
        /// its entry so variants with the same order share one transform.
        /// </summary>
        public List<int> GetSpectrumOrders()                 // List OFF all orders
        {
            var list = new List<int>();
            for (int i = 0; i < allVariants.Count; i++)
            {
                if (list.Contains(allVariants[i].SpectrumOrder))
                    allVariants[i].SpectrumComputerIndex = list.IndexOf(allVariants[i].SpectrumOrder);
                else
                {
                    allVariants[i].SpectrumComputerIndex = list.Count;
                    list.Add(allVariants[i].SpectrumOrder);
                }
            }
            return list;
        }


        #endregion

        #region Privates

        List<HorizontalAxisBasedInputVariant> allVariants = new List<HorizontalAxisBasedInputVariant>();


        #endregion
    }
}
