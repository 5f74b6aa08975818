/*
 * Tests shared helpers: the index searches and min/max scans of GenericMethods, building one
 * common X axis for channels with different rates, linear interpolation onto it, SI-prefixed
 * formatting, the spectrum and harmonic unit conversions of UnitConverter, and the copy made by
 * Operator.DeSerialize.
 */
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.IxvotixWrappers;
using GeneralItems.Methods;
using Xunit;

namespace GeneralItems.Tests
{
    public class GenericMethodsTests
    {
        [Fact]
        public void IndexSearchesIncludeTheirStartAndRunOffTheEndWhenNothingQualifies()
        {
            double[] data = { 5, 0, 0, 5 };
            // Both searches include their start index. Forward from 1 skips the zeros and finds 3;
            // reverse from 2 finds 0. When no value qualifies, the result is one step past the end
            // in the search direction: data.Length going forward and -1 going in reverse.
            Assert.Equal(0, GenericMethods.GetFirstEqualOrLargerIndexForward(data, 5, 0));
            Assert.Equal(3, GenericMethods.GetFirstEqualOrLargerIndexReverse(data, 5, data.Length - 1));
            Assert.Equal(3, GenericMethods.GetFirstEqualOrLargerIndexForward(data, 5, 1));
            Assert.Equal(0, GenericMethods.GetFirstEqualOrLargerIndexReverse(data, 5, 2));
            Assert.Equal(data.Length, GenericMethods.GetFirstEqualOrLargerIndexForward(data, 6, 0));
            Assert.Equal(-1, GenericMethods.GetFirstEqualOrLargerIndexReverse(data, 6, data.Length - 1));
        }

        [Fact]
        public void MinMaxRangesIncludeBothEnds()
        {
            double[] data = { -9, 1, 2, 3, 9 };
            double min, max;
            // Indices 1 to 3 inclusive cover {1, 2, 3}, which gives 1 and 3.
            GenericMethods.GetMinMaxValues(data, out min, out max, 1, 3);
            Assert.Equal(1, min);
            Assert.Equal(3, max);
            // Given only a start, the scan runs to the last element, so the max becomes 9. Without
            // a start, as in the next call, it begins at index 0 and reaches -9.
            GenericMethods.GetMinMaxValues(data, ref min, ref max, 1);
            Assert.Equal(1, min);
            Assert.Equal(9, max);
            GenericMethods.GetMinMaxValues(data, ref min, ref max);
            Assert.Equal(-9, min);
        }

        [Fact]
        public void CommonAxisIsTheSlowestAxisTrimmedToWhereAllHaveData()
        {
            double[][] axes = { new double[] { 0, 0.5, 1, 1.5, 2, 2.5, 3 }, new double[] { 0, 1, 2, 3, 4 } };
            // The common axis takes the spacing of the rate-1 axis, the slower of the two, and
            // stops at 3, where the faster axis's data ends, even though the slower axis runs on
            // to 4.
            double[] common = GenericMethods.GetXArray_WithMinDataRate_TrimUnavailableEndings(axes, new decimal[] { 2, 1 });
            Assert.Equal(new double[] { 0, 1, 2, 3 }, common);
        }

        [Fact]
        public void InterpolationCoversTheSourceEndsAndRefusesPointsBeyondThem()
        {
            double[] y = new double[0];
            // Against source x {0, 1, 2} and y {0, 4, 6}, x = 0.25 gives 0.25 × 4 = 1, and the end
            // point x = 2 gives 6 exactly. In the next call, 2.5 lies beyond the last source x, so
            // the method returns false.
            Assert.True(GenericMethods.GetYArray_LinearInterpolation_TrimmedUnavailableEndings(new double[] { 0, 0.25, 2 }, new double[] { 0, 1, 2 }, new double[] { 0, 4, 6 }, ref y));
            Assert.Equal(new double[] { 0, 1, 6 }, y);
            Assert.False(GenericMethods.GetYArray_LinearInterpolation_TrimmedUnavailableEndings(new double[] { 0, 2.5 }, new double[] { 0, 1, 2 }, new double[] { 0, 4, 6 }, ref y));
        }

        [Fact]
        public void FormatUsesTheSIPrefixOfTheValue()
        {
            // 12500 Hz gets the k prefix and becomes 12.5, while zero is shown with no prefix.
            Assert.Equal("f: 12.5 kHz", GenericMethods.FormatDoublePrePostFormat("f: ", "Hz", 12500, 2));
            Assert.Equal("time: 0 s", GenericMethods.FormatDoublePrePostFormat("time: ", "s", 0, 3));
        }

        [Fact]
        public void SpectrumDecibelsAreRelativeToTheMaximumRmsIsThePeakOverRootTwoAndHarmonicsRelativeToTheFundamental()
        {
            double[] source = { 10, 1 };
            double[] converted = new double[0];
            // The decibels are 20·log10 of each value over the maximum 10: 10 gives 0 and 1 gives
            // -20.
            UnitConverter.ConvertNSByRef(ref source, FFTUnitType.DB, ref converted, 10);
            Assert.Equal(new double[] { 0, -20 }, converted);
            // The spectrum computer hands peak amplitudes; the DC bin is left as it is.
            UnitConverter.ConvertNSByRef(ref source, FFTUnitType.RMS, ref converted, 10);
            Assert.Equal(new double[] { 10, 1 / System.Math.Sqrt(2) }, converted);
            // The percentages are taken relative to the first element, the fundamental: 10 becomes
            // 100 and 1 becomes 10.
            UnitConverter.ConvertMITNSByRef(ref source, HarmonicsUnitType.Percentage, ref converted);
            Assert.Equal(new double[] { 100, 10 }, converted);
        }

        [Fact]
        public void OperatorDeSerializeCopiesOperandsAndKeepsAMissingSecondOne()
        {
            Operator source = new Operator() { MyOperand1 = new Operand() { MyType = OperandType.CONSTANT, MyValue = 2 }, MyOperationType = OperationTypes.SIN, ResultIndex = 1 };
            Operator copy = new Operator();
            // The operand is a new object carrying the same value, a missing second operand stays
            // null, and a null source makes DeSerialize return false.
            Assert.True(copy.DeSerialize(source));
            Assert.NotSame(source.MyOperand1, copy.MyOperand1);
            Assert.Equal(2, copy.MyOperand1.MyValue);
            Assert.Null(copy.MyOperand2);
            Assert.Equal(1, copy.ResultIndex);
            Assert.False(copy.DeSerialize(null));
        }
    }
}
