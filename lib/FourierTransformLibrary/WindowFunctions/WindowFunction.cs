using System;
using MathNet.Numerics;

namespace FourierTransformLibrary.WindowFunctions
{
    /// <summary>
    /// Periodic windows, so that a tone centred on a bin leaks into no bin beyond the main lobe.
    /// </summary>
    internal static class WindowFunction
    {
        /// <summary>Shape parameter of the Kaiser window.</summary>
        private const double KaiserBeta = 3 * Math.PI;

        public static double[] Create(WindowFunctionTypes type, int size)
        {
            switch (type)
            {
                case WindowFunctionTypes.Bartlett:
                    double[] w = new double[size];
                    for (int n = 0; n < size; n++)
                        w[n] = 1 - Math.Abs(2.0 * n / size - 1);
                    return w;
                case WindowFunctionTypes.Blackman:
                    return CosineSum(size, 0.42, 0.5, 0.08);
                case WindowFunctionTypes.FlatTop:
                    return CosineSum(size, 0.21557895, 0.41663158, 0.277263158, 0.083578947, 0.006947368);
                case WindowFunctionTypes.Hamming:
                    return CosineSum(size, 0.54, 0.46);
                case WindowFunctionTypes.Hanning:
                    return CosineSum(size, 0.5, 0.5);
                case WindowFunctionTypes.Kaiser:
                    double[] k = new double[size];
                    double i0Beta = SpecialFunctions.BesselI0(KaiserBeta);
                    for (int n = 0; n < size; n++)
                    {
                        double r = 2.0 * n / size - 1;
                        k[n] = SpecialFunctions.BesselI0(KaiserBeta * Math.Sqrt(1 - r * r)) / i0Beta;
                    }
                    return k;
                default:
                    double[] rect = new double[size];
                    for (int n = 0; n < size; n++)
                        rect[n] = 1;
                    return rect;
            }
        }

        /// <summary>
        /// Bins on each side of a tone's centre that hold its energy: the main lobe's half width
        /// plus one bin for a tone that falls between bins.
        /// </summary>
        public static int LobeHalfWidth(WindowFunctionTypes type)
        {
            switch (type)
            {
                case WindowFunctionTypes.Rectangular: return 2;
                case WindowFunctionTypes.Blackman: return 4;
                case WindowFunctionTypes.FlatTop: return 6;
                case WindowFunctionTypes.Kaiser: return 5;
                default: return 3;
            }
        }

        private static double[] CosineSum(int size, params double[] a)
        {
            double[] w = new double[size];
            for (int n = 0; n < size; n++)
            {
                double sum = 0;
                for (int k = 0; k < a.Length; k++)
                    sum += (k % 2 == 0 ? 1 : -1) * a[k] * Math.Cos(2 * Math.PI * k * n / size);
                w[n] = sum;
            }
            return w;
        }
    }
}
