/*
 * Computes RMS voltage, RMS current, and active, apparent and reactive power with power factor for
 * the phases in a PowerComputerDataModel. Compute pairs each voltage signal that has samples with
 * the first current signal of the same phase that has samples, reads the current at the voltage's
 * sample times by linear interpolation, and accumulates sums of squares and products over the
 * samples both cover. One PhasePowerResult is returned for each paired voltage, in the order the
 * voltages appear.
 */
using System;
using System.Collections.Generic;

namespace PowerAnalysis.Helpers
{
    /// <summary>
    /// The power quantities of one phase, in the units of its voltage and current.
    /// </summary>
    public class PhasePowerResult
    {
        public int Phase { get; set; }

        public double VoltageRms { get; set; }

        public double CurrentRms { get; set; }

        public double ActivePower { get; set; }

        public double ApparentPower { get; set; }

        public double ReactivePower { get; set; }

        public double PowerFactor { get; set; }
    }

    public static class PowerComputer
    {
        /// <summary>
        /// Computes every phase that has both a voltage and a current with samples. The current
        /// is read at the voltage's sample times (linearly between its own samples), over the
        /// time both cover.
        /// </summary>
        public static List<PhasePowerResult> Compute(PowerComputerDataModel model)
        {
            List<PhasePowerResult> results = new List<PhasePowerResult>();
            foreach (PowerSignal voltage in model.PhaseInfo)
            {
                if (voltage.Kind != PowerSignalKind.Voltage || voltage.Data == null || voltage.Data.Length == 0)
                    continue;
                // Only the first matching current is used; a voltage whose phase has no current
                // with samples gets no result.
                PowerSignal current = model.PhaseInfo.Find(s => s.Kind == PowerSignalKind.Current && s.Phase == voltage.Phase && s.Data != null && s.Data.Length > 0);
                if (current == null)
                    continue;

                // Step is current samples per voltage sample: voltage at 1 ms and current at 0.5
                // ms give 2, so voltage sample n reads current position 2n; a non-positive
                // interval falls back to 1.
                double step = voltage.SampleInterval > 0 && current.SampleInterval > 0 ? voltage.SampleInterval / current.SampleInterval : 1;
                double sumVV = 0, sumII = 0, sumVI = 0;
                int n = 0;
                for (; n < voltage.Data.Length; n++)
                {
                    double position = n * step;
                    // Stops once the voltage time passes the last current sample; ten current
                    // samples at step 2 allow n = 0 to 4, leaving n = 5 samples summed.
                    if (position > current.Data.Length - 1)
                        break;
                    int lower = (int)position;
                    // The last current sample has no successor, so it is used as is; position 2.5
                    // between 4 and 6 gives 5.
                    double i = lower == current.Data.Length - 1 ? current.Data[lower] : current.Data[lower] + (current.Data[lower + 1] - current.Data[lower]) * (position - lower);
                    double v = voltage.Data[n];
                    sumVV += v * v;
                    sumII += i * i;
                    sumVI += v * i;
                }

                PhasePowerResult result = new PhasePowerResult { Phase = voltage.Phase };
                // Position 0 always fits a current with samples, so n is at least 1 and these
                // divisions are defined.
                result.VoltageRms = Math.Sqrt(sumVV / n);
                result.CurrentRms = Math.Sqrt(sumII / n);
                result.ActivePower = sumVI / n;
                result.ApparentPower = result.VoltageRms * result.CurrentRms;
                // Rounding can leave apparent squared just below active squared; clamping to 0
                // keeps Sqrt from NaN, and the result carries no sign.
                result.ReactivePower = Math.Sqrt(Math.Max(0, result.ApparentPower * result.ApparentPower - result.ActivePower * result.ActivePower));
                // A zero apparent power, from all-zero voltage or current, gives factor 0 instead
                // of dividing by zero.
                result.PowerFactor = result.ApparentPower > 0 ? result.ActivePower / result.ApparentPower : 0;
                results.Add(result);
            }
            return results;
        }
    }
}
