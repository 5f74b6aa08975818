/*
 * Gathers sample data from every input of the main view model and runs the inherited power
 * analysis on it while holding the change and display locks. AcquireAndComputeSynched shows a
 * modal busy window with progress messages and reads the current player time. It fills each
 * matching phase entry of the data model with that input's collected data and sample interval,
 * clears every input's previous analysis array and then calls Compute. Errors during collection or
 * computation are logged, and the busy window is closed afterwards.
 */
using System;
using System.Windows;
using norleZo.Inputs;
using norleZo.ApplicationWide;
using System.Collections.ObjectModel;
using GeneralItems.FlagsAndLocks;
using GeneralItems.Resources.Language;

namespace norleZo.PowerAnalysisModule
{
    [Serializable]
    public class PowerAnalysisManager<T> : SharedOnlineAndViewer.PowerAnalysis.PowerAnalysisManager_BaseExtension<T>
    {
        /// <summary>
        /// Not serialized, so a deserialized manager has no view model until the constructor
        /// supplies one.
        /// </summary>
        [NonSerialized]
        private MainViewModelMulti mainViewModel;

        public PowerAnalysisManager(MainViewModelMulti _mainViewModel, ObservableCollection<T> sourceCollection) : base(sourceCollection)
        {
            this.mainViewModel = _mainViewModel;
        }

        protected override void AcquireAndComputeSynched()
        {
            // The change lock is taken first and the two display locks inside it, in that order;
            // code that takes the same locks in another order could deadlock with this method.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                string warningMessage = string.Empty;

                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = LanguageSupport.FetchStringUsingCurrentCulture("SA_PowerAnalysisInProgress");// "Power Analysis in Progress............";
                // The window is shown outside the try, and it is closed after the catch, so it
                // closes whether or not the computation throws.
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();
                try
                {
                    lock (BasicFlagsAndLocks.LockSpatialDisplay)
                    {
                        lock (BasicFlagsAndLocks.LockSpectralDisplay)
                        {
                            // Read once, so every input collects its data for the same moment.
                            var currentTime = (double)AppResources.MyMainViewModel.MyPlayer.Tracker.CurrentTime;
                            mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = LanguageSupport.FetchStringUsingCurrentCulture("SA_CollectingData");//"Collecting Data ............";
                            var powerComputerDataModel = this.AcquireDataModel();

                            // Populate this information for all inputs
                            for (int i = 0; i < mainViewModel.MyInputs.Count; i++)
                            {
                                var input = mainViewModel.MyInputs[i];
                                int index = -1;
                                // Inputs are matched to phase entries by == against Source; an
                                // input without an entry gets no data.
                                for (int j = 0; j < powerComputerDataModel.PhaseInfo.Count; j++)
                                    if (input == powerComputerDataModel.PhaseInfo[j].Source)
                                    {
                                        index = j;
                                        break;
                                    }

                                if (index != -1)
                                {
                                    // Store the data required for every input
                                    var requiredOrder = this.AcquireNewOrder(input.MyHABIV.DecimalSamplingRate,
                                        (uint)this.MaxOrder);
                                    int requiredSize = (int)Math.Pow(2, requiredOrder);

                                    // Only the data and the sampling period of the input are
                                    // stored in the phase entry.
                                    powerComputerDataModel.PhaseInfo[index].Data =
                                        (input).CollectDataForAnalysis(currentTime);
                                    powerComputerDataModel.PhaseInfo[index].SampleInterval =
                                        (input).MyHABIV.DoubleSamplingPeriod;
                                }
                            }                                                      
                            norleZo.ApplicationWide.AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = LanguageSupport.FetchStringUsingCurrentCulture("SA_PerformingComputations");// "Performing Computations ............";
                            
                            // Old results are cleared only after all new data has been collected,
                            // just before Compute runs.
                            ClearArrays();
                            this.Compute(powerComputerDataModel);

                            
                        }
                    }
                }
                catch (Exception ex)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(this.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Replaces each input's AnalysisData with an empty array; a failure on one input is
        /// ignored, and the rest are still cleared.
        /// </summary>
        private void ClearArrays()
        {
            for (int i = 0; i < mainViewModel.MyInputs.Count; i++)
            {
                try
                {
                    mainViewModel.MyInputs[i].AnalysisData = new double[0];

                }
                catch (Exception)
                {

                }
            }
        }


    }
}
