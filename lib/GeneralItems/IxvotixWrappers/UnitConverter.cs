using System;
using GeneralItems.Enums;

namespace GeneralItems.IxvotixWrappers
{
    /// <summary>
    /// Converts computed magnitudes into the unit chosen for display. The destination array is
    /// reallocated when its length differs from the source.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// Spectrum: decibels relative to maxValue (the spectrum's maximum, shown as 0 dB), or
        /// for the amplitude (RMS) unit the peak amplitudes the spectrum computer gives, over
        /// root two (the DC bin unchanged).
        /// </summary>
        public static void ConvertNSByRef(ref double[] source, FFTUnitType unit, ref double[] destination, double maxValue)
        {
            if (destination == null || destination.Length != source.Length)
                destination = new double[source.Length];
            if (unit == FFTUnitType.DB)
            {
                for (int i = 0; i < source.Length; i++)
                    destination[i] = 20 * Math.Log10(source[i] / maxValue);
            }
            else
            {
                for (int i = 0; i < source.Length; i++)
                    destination[i] = i == 0 ? source[i] : source[i] / Math.Sqrt(2);
            }
        }

        /// <summary>
        /// Harmonics (index 0 is the fundamental): the amplitudes, or relative to the fundamental
        /// as a fraction, in percent or in decibels.
        /// </summary>
        public static void ConvertMITNSByRef(ref double[] source, HarmonicsUnitType unit, ref double[] destination)
        {
            if (destination == null || destination.Length != source.Length)
                destination = new double[source.Length];
            if (source.Length == 0)
                return;
            double fundamental = source[0];
            for (int i = 0; i < source.Length; i++)
            {
                switch (unit)
                {
                    case HarmonicsUnitType.Percentage:
                        destination[i] = 100 * source[i] / fundamental;
                        break;
                    case HarmonicsUnitType.Decimal:
                        destination[i] = source[i] / fundamental;
                        break;
                    case HarmonicsUnitType.dBp:
                        destination[i] = 20 * Math.Log10(source[i] / fundamental);
                        break;
                    default:
                        destination[i] = source[i];
                        break;
                }
            }
        }
    }
}
