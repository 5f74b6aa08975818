/*
 * Holds the fixed sizes, limits and step tables that the rest of the application reads through
 * static members. Most values are compile-time constants. The power-of-two buffer sizes, however,
 * are plain static fields that hold zero until Initialize computes them, so code reading
 * CoarseSize, DetailedSize, SpatialHistorySize or their halves and offsets must run after
 * Initialize. The readonly arrays are ordered step lists, ascending or descending as written, and
 * nothing here checks or sorts them.
 */
namespace Online.ApplicationWide
{
    using System;
    using System.Collections.Generic;

    public static class AppConstants
    {
        #region Buffer and Array Sizes
        /// <summary>
        /// Exponent for CoarseSize: Initialize turns 17 into 2^17 = 131072, with a half of 65536.
        /// </summary>
        public const int CoarseOrder = 17;
        public static int CoarseSize;
        public static int CoarseSizeHalf;

        /// <summary>
        /// Exponent for DetailedSize: once Initialize has run, this gives 2^21 = 2097152, with a
        /// half of 1048576.
        /// </summary>
        public const int DetailedOrder = 21;
        public static int DetailedSize;
        public static int DetailedSizeHalf;

        public const int MaxNoOfHarmonics = 50;

        public const int MaxHarmonicWidth = 10;

        public const int MinHarmonicWidth = 1;

        public const int PossiblePositionsPerDivision = 10;

        public const int MaxGridAxis = 10;

        public const int FirstXAxisIndex = 1;

        public const int FirstYAxisIndex = 1;

        public const int TotalXSteps = 100;

        // must be same as TotalXSteps
        public const int TotalYSteps = 100;

        public const int NoOfXAxisBoxes = 10;

        public const int NoOfYAxisBoxes = 10;

        public const int MaxNoOfWavesPerBox = 5;

        public const int anglePerSmallChange = 15;

        public const int MaxSamplesPerScreen = 2000;

        public const int MeanArrayForACSize = 16;

        /// <summary>
        /// Kept equal to MeanArrayForACSize - 1 by hand. The two constants are independent, so
        /// changing the size means changing this value as well.
        /// </summary>
        public const int MeanArrayForACSizeMinus1 = 15;

        public const int SpatialHistoryOrder = 13;
        /// <summary>
        /// Initialize sets this to 2^14 = 16384, and SpatialHistorySizeMinus1 to 16383, whose low
        /// 14 bits are all ones.
        /// </summary>
        public static int SpatialHistorySize;
        public static int SpatialHistorySizeMinus1;

        /// <summary>
        /// 1048576 entries, which is 2^20.
        /// </summary>
        public const int InputsDataBufferedSize = 1048576;

        public const double secsLimitForAutoSet = 0.1;

        public const int CsvSampleSize = 10;

        public const int RawSampleSize = 8;
        #endregion Buffer and Array Sizes

        /// <summary>
        /// Neither list is created in this class, so both stay null until something assigns them.
        /// </summary>
        public static List<String> MyPermittedFuncs;
        public static List<String> MyPermittedSymbols;

        /// <summary>
        /// Computes the derived sizes with Math.Pow and an int cast, which is exact for these
        /// powers of two. Each call writes the same values again, so repeated calls give identical
        /// results. AppInfo's constructor is one caller.
        /// </summary>
        public static void Initialize()
        {
            CoarseSize = (int)Math.Pow(2, CoarseOrder);
            CoarseSizeHalf = CoarseSize / 2;

            DetailedSize = (int)Math.Pow(2, DetailedOrder);
            DetailedSizeHalf = DetailedSize / 2;

            SpatialHistorySize = (int)Math.Pow(2, 14);
            SpatialHistorySizeMinus1 = SpatialHistorySize - 1;
        }

        #region X axis division in seconds
        /// <summary>
        /// Ascending list of 18 step values. It rises in 1-2-5 steps up to 5000 and then continues
        /// from 100000.
        /// </summary>
        public readonly static int[] Dividers = { 1, 2, 5, 10, 20, 50, 100, 200, 500, 1000, 2000, 5000, 100000, 200000, 500000, 1000000, 2000000, 5000000 };

        public static double MaxXAxisSecondsPerDivision = 5;
        #endregion X axis division in seconds

        /// <summary>
        /// Thirty step values: 1 through 6 first, then a 1-2-5 pattern per decade from 10 up to
        /// 500e+6.
        /// </summary>
        public readonly static double[] SecondsAndHzMultipliers = {
                                     1, 2, 3,
                                     4, 5, 6,
                                     10, 20, 50,
                                    100, 200, 500,
                                    1e+3, 2e+3, 5e+3,
                                    10e+3, 20e+3, 50e+3,
                                    100e+3, 200e+3, 500e+3,
                                    1e+6, 2e+6, 5e+6,
                                    10e+6, 20e+6, 50e+6,
                                    100e+6, 200e+6, 500e+6
        };
        #region Spectrum Axis Divisions
        /// <summary>
        /// Ascending list of 17 entries, from 0.001 to 90.
        /// </summary>
        public readonly static double[] SpectrumYDivsdB = { 
                                                      0.001,
                                                      0.01,
                                                      0.1,
                                                      0.2,
                                                      0.3,
                                                      0.5,
                                                      0.8,
                                                      1,
                                                      2,  
                                                      3,
                                                      5,
                                                      10,
                                                      20,
                                                      30,
                                                      50,
                                                      60,
                                                      90,
                                                  };

        /// <summary>
        /// Descending, unlike the other tables: 19 entries in 1-2-5 steps from 1e+6 down to 1.
        /// </summary>
        public readonly static double[] SpectrumXDivs = {
                                           1e+6,
                                           500e+3,
                                           200e+3,
                                           100e+3,
                                            50e+3,
                                            20e+3,
                                            10e+3,
                                             5e+3,
                                             2e+3,
                                             1e+3,
                                             500,
                                             200,
                                             100,
                                              50,
                                              20,
                                              10,
                                               5,
                                               2,
                                               1,
                                        };
        #endregion Spectrum Axis Divisions
    }
}
