using System.Runtime.Serialization;
using Online.ApplicationWide;
using Online.Inputs;
using Xunit;

namespace Online.Tests
{
    /// <summary>
    /// The oscilloscope job: the acquisition thread's window of history shown on the time axis.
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
    }
}
