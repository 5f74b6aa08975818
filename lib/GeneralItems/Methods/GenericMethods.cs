using System;
using GeneralItems.Classes;

namespace GeneralItems.Methods
{
    /// <summary>
    /// Numeric helpers over sample arrays.
    /// </summary>
    public static class GenericMethods
    {
        private static readonly string[] siPrefixes = { "p", "n", "\u00B5", "m", "", "k", "M", "G", "T" };
        private const int siUnitIndex = 4;

        #region Mean, Min and Max

        public static double GetMean(double[] data)
        {
            double sum = 0;
            for (int i = 0; i < data.Length; i++)
                sum += data[i];
            return sum / data.Length;
        }

        public static void GetMeanMinMax(double[] data, out double min, out double max, out double mean)
        {
            GetMinMaxValues(data, out min, out max, 0, data.Length - 1);
            mean = GetMean(data);
        }

        public static void GetMinMaxValues(double[] data, out double min, out double max)
        {
            GetMinMaxValues(data, out min, out max, 0, data.Length - 1);
        }

        /// <summary>
        /// Min and max of data from startIndex to the end; the values passed in are overwritten.
        /// </summary>
        public static void GetMinMaxValues(double[] data, ref double min, ref double max, int startIndex = 0)
        {
            GetMinMaxValues(data, out min, out max, startIndex, data.Length - 1);
        }

        /// <summary>
        /// Min and max of data[startIndex..endIndex], both ends included. NaN samples are skipped.
        /// An empty range gives min double.MaxValue and max double.MinValue.
        /// </summary>
        public static void GetMinMaxValues(double[] data, out double min, out double max, int startIndex, int endIndex)
        {
            min = double.MaxValue;
            max = double.MinValue;
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (data[i] < min)
                    min = data[i];
                if (data[i] > max)
                    max = data[i];
            }
        }

        #endregion

        #region Index searches

        /// <summary>
        /// First index from startIndex upward (startIndex included) whose value is at least
        /// threshold; data.Length when there is none.
        /// </summary>
        public static int GetFirstEqualOrLargerIndexForward(double[] data, double threshold, int startIndex)
        {
            int i = startIndex;
            while (i < data.Length && !(data[i] >= threshold))
                i++;
            return i;
        }

        /// <summary>
        /// First index from startIndex downward (startIndex included) whose value is at least
        /// threshold; -1 when there is none.
        /// </summary>
        public static int GetFirstEqualOrLargerIndexReverse(double[] data, double threshold, int startIndex)
        {
            int i = startIndex;
            while (i >= 0 && !(data[i] >= threshold))
                i--;
            return i;
        }

        #endregion

        #region Common horizontal axis

        /// <summary>
        /// The points of the axis with the lowest data rate that lie where every axis has data,
        /// i.e. from the latest first point to the earliest last point. The axes are ascending.
        /// Empty when an axis is empty or the axes do not overlap.
        /// </summary>
        public static double[] GetXArray_WithMinDataRate_TrimUnavailableEndings(double[][] xDatas, decimal[] dataRates)
        {
            double start = double.MinValue;
            double end = double.MaxValue;
            int slowest = 0;
            for (int i = 0; i < xDatas.Length; i++)
            {
                if (xDatas[i].Length == 0)
                    return new double[0];
                start = Math.Max(start, xDatas[i][0]);
                end = Math.Min(end, xDatas[i][xDatas[i].Length - 1]);
                if (dataRates[i] < dataRates[slowest])
                    slowest = i;
            }

            double[] axis = xDatas[slowest];
            int first = 0;
            while (first < axis.Length && axis[first] < start)
                first++;
            int last = axis.Length - 1;
            while (last >= first && axis[last] > end)
                last--;

            double[] result = new double[last - first + 1];
            Array.Copy(axis, first, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// Linearly interpolates (sourceX, sourceY) at every point of xData into yData, which is
        /// reallocated when its length differs. Both x arrays are ascending. False, with yData
        /// untouched, when the source is empty or shorter in y than in x, or a point of xData lies
        /// outside the source's x range.
        /// </summary>
        public static bool GetYArray_LinearInterpolation_TrimmedUnavailableEndings(double[] xData, double[] sourceX, double[] sourceY, ref double[] yData)
        {
            if (sourceX.Length == 0 || sourceY.Length < sourceX.Length)
                return false;
            if (xData.Length > 0 && (xData[0] < sourceX[0] || xData[xData.Length - 1] > sourceX[sourceX.Length - 1]))
                return false;

            if (yData == null || yData.Length != xData.Length)
                yData = new double[xData.Length];

            int j = 0;
            for (int i = 0; i < xData.Length; i++)
            {
                double x = xData[i];
                // sourceX[j] <= x < sourceX[j + 1], or j is the last source point.
                while (j < sourceX.Length - 1 && sourceX[j + 1] <= x)
                    j++;
                if (j == sourceX.Length - 1)
                    yData[i] = sourceY[j];
                else
                    yData[i] = sourceY[j] + (sourceY[j + 1] - sourceY[j]) * (x - sourceX[j]) / (sourceX[j + 1] - sourceX[j]);
            }
            return true;
        }

        #endregion

        #region Formatting

        public static string FormatDoublePrePostFormat(DoublePrePostFormat item, int decimals)
        {
            return FormatDoublePrePostFormat(item.MyPreFix, item.MyPostFix, item.MyValue, decimals);
        }

        /// <summary>
        /// preFix + value in engineering form with its SI prefix + postFix, e.g. ("time: ", "s",
        /// 0.0012345, 3) gives "time: 1.235 ms". decimals are the digits after the point.
        /// </summary>
        public static string FormatDoublePrePostFormat(string preFix, string postFix, double value, int decimals)
        {
            int index = siUnitIndex;
            if (value != 0 && !double.IsNaN(value) && !double.IsInfinity(value))
            {
                int thousands = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
                index = Math.Max(0, Math.Min(siPrefixes.Length - 1, siUnitIndex + thousands));
                value /= Math.Pow(1000, index - siUnitIndex);
            }
            string number = Math.Round(value, decimals).ToString("0." + new string('#', decimals));
            return preFix + number + " " + siPrefixes[index] + postFix;
        }

        #endregion
    }
}
