/*
 * Holds application-wide sizes and lookup tables that other code reads directly. The two buffer
 * sizes are assigned only by Initialize. The function and symbol lists start null and are filled
 * from outside this class. The multiplier and dB tables are fixed at type load.
 */
namespace norleZo.ApplicationWide
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// CoarseSize and DetailedSize stay 0 until Initialize, which the start calls before the main
    /// view model is built.
    /// </summary>
    public static class AppConstants
    {
        #region Buffer and Array Sizes
        public static int CoarseSize;

        public static int DetailedSize;
        #endregion Buffer and Array Sizes

        /// <summary>
        /// Filled by the operations manager.
        /// </summary>
        public static List<String> MyPermittedFuncs;
        /// <summary>
        /// Stays null until the operations manager fills it, like MyPermittedFuncs.
        /// </summary>
        public static List<String> MyPermittedSymbols;

        public static void Initialize()
        {
            // CoarseSize = 2^17 = 131,072 and DetailedSize = 2^21 = 2,097,152.
            CoarseSize = (int)Math.Pow(2, 17);

            // Both exponents give exact doubles, so the casts lose nothing.
            DetailedSize = (int)Math.Pow(2, 21);
        }

        #region X axis division in seconds
        public static double MaxXAxisSecondsPerDivision = 5;
        #endregion X axis division in seconds

        /// <summary>
        /// Thirty ascending entries. The first six step by one, from 1 to 6. After that, each
        /// decade from 10 to 500e+6 has its 1, 2 and 5 multiples.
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
        /// Seventeen ascending values, from 0.001 to 90.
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
        #endregion Spectrum Axis Divisions
    }
}
