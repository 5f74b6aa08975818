/*
 * Runs a power analysis while holding a global change lock: it disables the UI, switches the
 * buffered mode, shows a modal busy window, matches each input to its phase in the data model and
 * sizes its analysis buffer. It then waits for the collection signal and, if the link is still
 * connected, clears the input buffers and computes. After the try block, the saved mode is
 * restored, the UI is enabled and the busy window closed, even when an exception was logged.
 * mainViewModel is NonSerialized and comes only from the constructor.
 */
using Online.ApplicationWide;
using Online.Inputs;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.ObjectModel;

namespace Online.PowerAnalysisModule
{
    [Serializable]
    public class PowerAnalysisManager<T> : SharedOnlineAndViewer.PowerAnalysis.PowerAnalysisManager_BaseExtension<T>
    {
        [NonSerialized]
        MainViewModelMulti mainViewModel;

        public PowerAnalysisManager(MainViewModelMulti _mainViewModel, ObservableCollection<T> sourceCollection) : base(sourceCollection)
        {
            mainViewModel = _mainViewModel;
        }

        protected override void AcquireAndComputeSynched()
        {
            // The lock is held for the whole run, including the wait of up to 22 seconds, so other
            // code taking it blocks until the analysis ends.
            lock(GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("AcquireAndComputeSynched");
                // Saved so the original mode can be restored after the try block.
                OperationalModeType modeBeforeAnalysis = AppInfo.BufferedMode;
                AppInfo.BufferedMode = OperationalModeType.BufferedByAdvisory;

                mainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Power Analysis in Progress............";
                mainViewModel.MyUIResponseVM.DisplayModalBusyProgressWindow();

                try
                {
                    PowerAnalysis.Helpers.PowerComputerDataModel myDataModel1 = AcquireDataModel();

                    for (int i = 0; i < mainViewModel.MyInputs.Count; i++)
                    {
                        Input item = mainViewModel.MyInputs[i];

                        int index = -1;
                        // Matches by reference identity; the casts to object bypass any overloaded
                        // equality operator.
                        for (int j = 0; j < myDataModel1.PhaseInfo.Count; j++)
                        {
                            if ((object)item == (object)myDataModel1.PhaseInfo[j].Source)
                            {
                                index = j;
                                break;
                            }
                        }

                        // Inputs that feed no phase are not collected; one left required by an
                        // earlier analysis would be filled into its emptied AnalysisData.
                        if (index == -1) { item.IsRequiredInAnalysis = false; continue; }

                        // The buffer length is 2 raised to this order, so an order of 10 gives
                        // 1024 samples.
                        uint requiredOrder = AcquireNewOrder(item.MyHABIV.DecimalSamplingRate, 21u);

                        int requiredSize = (int)Math.Pow(2, requiredOrder);
                        // Overwritten for each matched input, so the last one's size is what
                        // remains.
                        mainViewModel.MyAnalysisManager.bufferedSize = requiredSize;
                        item.IsRequiredInAnalysis = true;
                        // Reallocates only on a size change, so an existing buffer of the right
                        // length is reused.
                        if (item.AnalysisData.Length != requiredSize)
                            item.AnalysisData = new double[requiredSize];

                        // The phase receives the same array reference, so samples written into the
                        // input's buffer are visible to the data model.
                        myDataModel1.PhaseInfo[index].Data = item.AnalysisData;
                        myDataModel1.PhaseInfo[index].SampleInterval = item.MyHABIV.DoubleSamplingPeriod;
                    }

                    // Reset before switching to analysis mode so a signal left over from earlier
                    // cannot end the wait immediately.
                    AppFlagsAndLocks.ReportAnalyzeInternalEvent.Reset();
                    AppInfo.BufferedMode = OperationalModeType.BufferedByAnalysis;
                    AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Collecting Data ............";
                    // On timeout or disconnection nothing is computed and the run goes straight to
                    // cleanup.
                    if (AppFlagsAndLocks.ReportAnalyzeInternalEvent.WaitOne(22000))
                    {
                        if (SharedOnlineAndViewer.SingleInstance.SharedFlags.Instance.IsConnected)
                        {
                            AppResources.MyMainViewModel.MyUIResponseVM.MyBusyProgressMessage.MyMessage = "Performing Computations ............";
                            // The data model still holds the filled arrays, so replacing the
                            // inputs' buffers before Compute leaves the data being computed
                            // untouched.
                            ClearArrays();
                            Compute(myDataModel1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
                }

                AppInfo.BufferedMode = modeBeforeAnalysis;
                AppResources.EnableBoth("AcquireAndComputeSynched");
                AppResources.MyMainViewModel.MyUIResponseVM.CloseModalBusyProgressWindow();
            }
        }

        /// <summary>
        /// Gives every input an empty buffer so the next run reallocates; an exception for one
        /// input is swallowed so the rest are still cleared.
        /// </summary>
        void ClearArrays()
        {
            for (int i = 0; i < mainViewModel.MyInputs.Count; i++)
            {
                try { mainViewModel.MyInputs[i].AnalysisData = new double[0]; }
                catch (Exception) { }
            }
        }
    }
}
