using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using norleZo.Inputs;
using Xunit;

namespace norleZo.Tests
{
    /// <summary>
    /// An operation over inputs recorded at different rates is drawn on the time points that all
    /// its inputs cover, at the lowest rate among them.
    /// </summary>
    public class OperationInputVariantTests
    {
        private static HorizontalAxisBasedInputVariant Axis(decimal rate, params double[] times)
        {
            var variant = (HorizontalAxisBasedInputVariant)FormatterServices.GetUninitializedObject(typeof(HorizontalAxisBasedInputVariant));
            variant.DataRateSpatialComputing = rate;
            variant.SpatialXData = times;
            return variant;
        }

        [Fact]
        public void AnOperationOverTwoRatesGetsTheirCommonTimeAxis()
        {
            // The constructor needs Input channels, which need WPF; the fields it fills are set here.
            var variant = (OperationInputVariant)FormatterServices.GetUninitializedObject(typeof(OperationInputVariant));
            var field = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(OperationInputVariant).GetField("inputVariantsCollection", field).SetValue(variant, new List<HorizontalAxisBasedInputVariant>
                { Axis(2, 0, 0.5, 1, 1.5, 2, 2.5, 3), Axis(1, 0, 1, 2, 3, 4) });
            typeof(OperationInputVariant).GetField("dependentInputs", field).SetValue(variant, new List<InputForOperationInputVariant>());
            typeof(OperationInputVariant).GetField("spatialHorizontalMarkers", field).SetValue(variant, new double[0]);

            Assert.True(variant.ComputeSpatialEvaluation());
            Assert.Equal(new double[] { 0, 1, 2, 3 }, variant.SpatialHorizontalMarkers);
        }
    }
}
