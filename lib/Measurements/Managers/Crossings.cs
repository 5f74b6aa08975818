using System.Collections.Generic;

namespace Measurements.Managers
{
    /// <summary>
    /// Rising crossings of the middle level of a block of samples.
    /// </summary>
    internal static class Crossings
    {
        /// <summary>
        /// Positions, in samples and between samples, where the signal rises through the level
        /// halfway between its lowest and highest sample. A crossing counts only when the signal
        /// was below the level less the tolerance before and reaches the level plus the tolerance
        /// after, so noise around the level is not taken for crossings. The tolerance is the given
        /// one plus the share hysteresis of the peak-to-peak.
        /// </summary>
        public static List<double> Rising(double[] data, int count, double tolerance, double hysteresis)
        {
            List<double> crossings = new List<double>();
            if (count < 2)
                return crossings;
            double min = data[0], max = data[0];
            for (int i = 1; i < count; i++)
            {
                if (data[i] < min) min = data[i];
                if (data[i] > max) max = data[i];
            }
            double level = (min + max) / 2;
            tolerance += hysteresis * (max - min);
            bool armed = false;
            double candidate = -1;
            for (int i = 1; i < count; i++)
            {
                if (data[i] < level - tolerance)
                {
                    armed = true;
                    candidate = -1;
                }
                else if (armed)
                {
                    if (data[i - 1] < level && data[i] >= level)
                        candidate = i - 1 + (level - data[i - 1]) / (data[i] - data[i - 1]);
                    if (candidate >= 0 && data[i] >= level + tolerance)
                    {
                        crossings.Add(candidate);
                        armed = false;
                        candidate = -1;
                    }
                }
            }
            return crossings;
        }
    }
}
