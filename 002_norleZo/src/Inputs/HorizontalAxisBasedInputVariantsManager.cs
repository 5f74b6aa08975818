/*
 * Keeps one variant per distinct source and fans bulk operations out to every stored variant.
 * GetVariant is the entry point: it returns the stored variant that matches a source, or creates
 * one, gives it a free spectrum X axis on the UI thread and stores it. The compute, prepare,
 * spectrum and axis methods forward to each stored variant in list order. GetSpectrumOrders groups
 * variants by spectrum order and writes each group's position back into the variants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GeneralItems.Classes;
using SharedOnlineAndViewer.Helpers;
using norleZo.ApplicationWide;

namespace norleZo.Inputs
{
    public class HorizontalAxisBasedInputVariantsManager
    {
        public HorizontalAxisBasedInputVariant RefVariant;
        /// <summary>
        /// Registry of variants. Insertion order sets the order of every fan-out call and of the
        /// list GetSpectrumOrders returns.
        /// </summary>
        private List<HorizontalAxisBasedInputVariant> allVariants=new List<HorizontalAxisBasedInputVariant>();
        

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

        public HorizontalAxisBasedInputVariant GetVariant(SourceInfo sender)
        {
            HorizontalAxisBasedInputVariant thisVariant=null;
            // Linear search with IsEqual. The first match wins, so this method never adds a second
            // variant for a source that already matches one.
            for (int i = 0; i < allVariants.Count; i++)
            {
                if (allVariants[i].IsEqual(sender))
                {
                    thisVariant = allVariants[i];
                    break;
                }
            }
            if (thisVariant == null)
            {
                thisVariant=new HorizontalAxisBasedInputVariant(sender);
                // The axis is assigned before Add, so the free-index search does not see the new
                // variant itself.
                SupplyVariantAnAxisForSpectrumRunInBack(thisVariant);
                allVariants.Add(thisVariant);
            }
            return thisVariant;
        }
        public void ClearVariants()
        {
            // Only the list is emptied. Axes already added to the shared spectrum scope stay, and
            // new variants again get indices from 1.
            allVariants.Clear();
        }

        public void GetSpatialTriggerParameters(double displayStartTime, double displayEndTime)
        {
        }

        public void PrepareSpatialXData(decimal startTime, decimal endTime, decimal fileEndTime, decimal timeSpanBy2)
        {
            for (int i = 0; i < allVariants.Count; i++) allVariants[i].PrepareSpatialXData(startTime, endTime, fileEndTime, timeSpanBy2);
        }

        public void GetSpectrum(double CenterTime)
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].EvaluateSpectrum(CenterTime);
            }
        }

        public void SetSpectrumXAxis(double min, double max)
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].AdjustAxisRunInBack(min, max);
            }
        }

        void SupplyVariantAnAxisForSpectrumRunInBack(HorizontalAxisBasedInputVariant variant)
        {
            // Axis work touches the shared spectrum scope, so it runs on the application
            // dispatcher. Invoke is synchronous, so the variant has its axis before GetVariant
            // stores it.
            if (Dispatcher.FromThread(Thread.CurrentThread) != System.Windows.Application.Current.Dispatcher)
                System.Windows.Application.Current.Dispatcher.Invoke(() => SupplyVariantAnAxisForSpectrumRunOnUI(variant));
            else
                SupplyVariantAnAxisForSpectrumRunOnUI(variant);
        }
        void SupplyVariantAnAxisForSpectrumRunOnUI(HorizontalAxisBasedInputVariant variant)
        {
            try
            {
                variant.AxisIndex = GetFreeSpectrumXAxisIndex();
                // Adds empty additional axes until there are at least AxisIndex of them, since the
                // axis is read at AxisIndex - 1. For example, index 2 with no axes adds two.
                while (AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes.Count < variant.AxisIndex)
                    AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes.Add();
                variant.Axis = AppResources.MyMainViewModel.MySharedSpectrumScope.MyScope.XAxis.AdditionalAxes[variant.AxisIndex - 1].Axis;
                IxvotixMethods.InitializeXAxis(variant.Axis);
            }
            catch
               (Exception exc)
            {
                // Errors are logged and swallowed, so the caller still stores the variant without
                // a working axis.
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, exc);
            }
        }

        /// <summary>
        /// Returns the smallest index from 1 up that no stored variant uses, e.g. indices 1 and 3
        /// in use give 2.
        /// </summary>
        int GetFreeSpectrumXAxisIndex()
        {
            int testIndex = 0;
            while (true)
            {
                testIndex++;
                HorizontalAxisBasedInputVariant variant = allVariants.Find(x => x.AxisIndex == testIndex);
                if (variant == null)
                    break;
            }
            return testIndex;
        }

        public List<int> GetSpectrumOrders()
        {
            List<int> returnValue = new List<int>();
            for (int i = 0; i < allVariants.Count; i++)
            {
                // Orders are kept in order of first appearance, and each variant gets the position
                // of its order. For example, orders 4, 2, 4 give [4, 2] and indices 0, 1, 0.
                if (returnValue.Contains(allVariants[i].SpectrumOrder))
                {
                    allVariants[i].SpectrumComputerIndex = returnValue.IndexOf(allVariants[i].SpectrumOrder);
                }
                else
                {
                    allVariants[i].SpectrumComputerIndex = returnValue.Count;
                    returnValue.Add(allVariants[i].SpectrumOrder);
                }
            }
            return returnValue;
        }
    }
}
