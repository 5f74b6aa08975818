/*
 * Keeps the current data-rate limits and the values derived from them in static fields, together
 * with a few run-state settings. Constructing an AppInfo runs AppConstants.Initialize, which
 * SetDataRate depends on: before that, CoarseSize is zero and both Hz-to-bin converters come out
 * as zero. SetDataRate passes the new limits to the shared scopes through
 * AppResources.MyMainViewModel, which must already be assigned.
 */
namespace Online.ApplicationWide {
    using System;
    using SharedOnlineAndViewer.Helpers;

    public class AppInfo {
        #region Data Rate and Interval
        public static double MaxDataRate_Double = 0;

        public static double MinDataRate_Double = 0;

        public static double MaxDataPeriod_Double = 0;

        public static double MinDataPeriod_Double = 0;

        public static decimal MaxDataRate_Decimal = 0;

        public static decimal MinDataRate_Decimal = 0;

        public static decimal MaxDataPeriod_Decimal = 0;

        public static decimal MinDataPeriod_Decimal = 0;

        public static double MaxHzToBinConverter = 0;

        public static double MinHzToBinConverter = 0;

        public static double MaxSecsToSamplesConverter = 0;

        public static double MinSecsToSamplesConverter = 0;
        #endregion Data Rate and Spectral Analysis

        #region Application Progress States
        public static volatile bool IsSpatialXAlreadyFilled = false;
        #endregion Application Progress States

        #region Operational Modes
        public static bool IsTriggered = false;

        public static long AnalysisStartIndex = 0;

        public static OperationalModeType BufferedMode = OperationalModeType.FromDevice;
        #endregion

        public AppInfo()
        {
            AppConstants.Initialize();
        }

        /// <summary>
        /// sets the parameters that are based on the data rate
        /// </summary>
        internal static void SetDataRate(decimal minDataRate, decimal maxDataRate)
        {
            // Both rates must be nonzero. Dividing the decimal 1 by zero throws before the periods
            // and converters change, leaving only these two fields updated. Example: rates of 10
            // and 1000 give a maximum period of 0.1 and a minimum period of 0.001.
            MaxDataRate_Decimal = maxDataRate;
            MinDataRate_Decimal = minDataRate;

            MaxDataPeriod_Decimal = (Decimal)1 / minDataRate;
            MinDataPeriod_Decimal = (Decimal)1 / maxDataRate;

            MaxDataRate_Double = (double)MaxDataRate_Decimal;
            MinDataRate_Double = (double)MinDataRate_Decimal;

            MaxDataPeriod_Double = (double)MaxDataPeriod_Decimal;
            MinDataPeriod_Double = (double)MinDataPeriod_Decimal;

            // Bins per hertz: with CoarseSize 131072 and a maximum rate of 1000,
            // MaxHzToBinConverter is 131.072.
            MaxHzToBinConverter = (double)AppConstants.CoarseSize / MaxDataRate_Double;
            MinHzToBinConverter = (double)AppConstants.CoarseSize / MinDataRate_Double;

            // Both scopes receive values derived from the maximum rate: the spatial scope gets its
            // period and the spectrum scope gets the rate itself.
            AppResources.MyMainViewModel.MySharedSpatialScope.UpdateDataRate(MinDataPeriod_Decimal);
            AppResources.MyMainViewModel.MySharedSpectrumScope.UpdateDataRate(MaxDataRate_Decimal);
        }
    }
}
