using System.Runtime.Serialization;
using GeneralItems.Enums;
using Online.ApplicationWide;
using Online.Inputs;
using SharedOnlineAndViewer.Helpers;
using Xunit;
using Zooming.Enums;

namespace Online.Tests
{
    /// <summary>
    /// The oscilloscope and spectrum jobs: the acquisition thread's window of history shown on the
    /// time axis, and the modes and names by which the view models hand work to the acquisition
    /// threads and the scopes.
    /// </summary>
    public class ScopeAcquisitionTests
    {
        [Fact]
        public void TheTimeAxisShowsTenDivisionsEndingAtTheNewestSampleWhenNothingTriggers()
        {
            // One variant at 1000 S/s, not decimated, with 500 history entries gathered; the
            // scope shows 0.01 s/div at position 0 (half span 0.05 s each side of the trigger).
            // Its constructor needs the running program, so the acquisition passes run on a bare one.
            AppConstants.Initialize();
            var variant = (HorizontalAxisBasedInputVariant)FormatterServices.GetUninitializedObject(typeof(HorizontalAxisBasedInputVariant));
            variant.DataRateAfterSpatialExtrapolation = 1000;
            variant.SpatialHistoryIndex = 500;
            variant.SpatialXData = new double[0];

            // DataHandlerAsyncRead.AcquireSpatialData with no trigger source: the trigger point is
            // the end of the scan window.
            decimal scanA, scanB, received;
            variant.GetTriggerLimits(0.05M, 0.05M, out scanA, out scanB, out received);
            Assert.True(scanB > scanA && scanA > 0);
            variant.PrepareSpatialXData_AcquirePass(scanB - 0.05M, true, received, 0.05M);
            variant.PrepareSpatialXData_DisplayPass();

            Assert.Equal(101, variant.NoOfSamplesSpatialComputing);
            Assert.Equal(499, variant.FirstSampleIndexSpatialComputing + variant.NoOfSamplesSpatialComputing - 1);
            Assert.Equal(-0.05, variant.SpatialXData[0], 9);
            Assert.Equal(0.05, variant.SpatialXData[100], 9);
        }

        [Fact]
        public void TheModesTheViewModelsSetAreTheModesTheAcquisitionThreadsRead()
        {
            // The display threads run only on None: the start and play run, pause and autoset stop them.
            Assert.Equal(OperationalModeType.None, OperationalModeType.FromDevice);
            Assert.Equal(OperationalModeType.None, OperationalModeType.Play);
            Assert.NotEqual(OperationalModeType.None, OperationalModeType.Paused);
            Assert.NotEqual(OperationalModeType.None, OperationalModeType.DataBased);
            // Autoset asks for the period samples with DataRequestOnce (collected on AutoSetSpat)
            // and then for one more frame with AutoSetSpec, which its own branch answers.
            Assert.Equal(OperationalModeType.AutoSetSpat, OperationalModeType.DataRequestOnce);
            Assert.NotEqual(OperationalModeType.AutoSetSpat, OperationalModeType.AutoSetSpec);
        }

        [Fact]
        public void TheNamesTheControlsOfferAreTheNamesTheScopesRead()
        {
            // Trigger edges offered as Positive/Negative are searched as Rising/Falling.
            Assert.Equal(TriggerEdgeType.Rising, TriggerEdgeType.Positive);
            Assert.Equal(TriggerEdgeType.Falling, TriggerEdgeType.Negative);
            // Spectrum units offered as Decibels/Ampere are converted as DB/RMS.
            Assert.Equal(FFTUnitType.DB, FFTUnitType.Decibels);
            Assert.Equal(FFTUnitType.RMS, FFTUnitType.Ampere);
            // Zoom modes stepped as BothXY/Y/X are read as Both/Vertical/Horizontal by the
            // oscilloscope, XOnly/YOnly by the spectrum and Square by the analysis preview.
            Assert.Equal(ZoomModeTypes.BothXY, ZoomModeTypes.Both);
            Assert.Equal(ZoomModeTypes.BothXY, ZoomModeTypes.Square);
            Assert.Equal(ZoomModeTypes.X, ZoomModeTypes.Horizontal);
            Assert.Equal(ZoomModeTypes.X, ZoomModeTypes.XOnly);
            Assert.Equal(ZoomModeTypes.Y, ZoomModeTypes.Vertical);
            Assert.Equal(ZoomModeTypes.Y, ZoomModeTypes.YOnly);
        }
    }
}
