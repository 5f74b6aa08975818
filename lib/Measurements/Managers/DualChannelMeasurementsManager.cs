using System;
using System.Collections;
using System.Collections.Generic;
using GeneralItems.Classes;
using Measurements.Components.DualChannel;
using Measurements.Components.SingleChannel.BaseClass;
using Measurements.Interfaces;

namespace Measurements.Managers
{
    /// <summary>
    /// Measurements comparing the displayed samples of two channels, the first and the second
    /// source. Each is computed only when required and when both sources are set.
    /// </summary>
    [Serializable]
    public class DualChannelMeasurementsManager : BindableBase
    {
        /// <summary>Half the band around the middle level that a crossing must pass, as a share of the peak-to-peak.</summary>
        private const double Hysteresis = 0.05;

        [NonSerialized]
        private IDualChannelMeasurementSource firstSource;
        [NonSerialized]
        private IDualChannelMeasurementSource secondSource;

        public DualChannelMeasurementsManager()
        {
            MyDelay = new Delay();
            MyPhase = new Phase();
            MyMeasurements = new List<Measurement>() { MyDelay, MyPhase };
        }

        public Delay MyDelay { get; private set; }
        public Phase MyPhase { get; private set; }

        public List<Measurement> MyMeasurements { get; private set; }

        /// <summary>
        /// The first two items that are measurement sources are compared, in their order; a
        /// source not found is null.
        /// </summary>
        public void SetSources(IEnumerable items)
        {
            List<IDualChannelMeasurementSource> sources = new List<IDualChannelMeasurementSource>();
            foreach (object item in items)
            {
                if (item is IDualChannelMeasurementSource && sources.Count < 2)
                    sources.Add(item as IDualChannelMeasurementSource);
            }
            firstSource = sources.Count > 0 ? sources[0] : null;
            secondSource = sources.Count > 1 ? sources[1] : null;
        }

        public void Compute()
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].IsComputed = false;
            IDualChannelMeasurementSource first = firstSource, second = secondSource;
            if (first == null || second == null || !(MyDelay.IsWanted || MyPhase.IsWanted))
                return;

            double[] x = first.GetSpatialX();
            double[] y1 = first.GetSpatialY();
            double[] y2 = second.GetSpatialY();
            int count = Math.Min(x.Length, Math.Min(y1.Length, y2.Length));
            if (count < 2)
                return;
            List<double> crossings1 = Crossings.Rising(y1, count, 0, Hysteresis);
            List<double> crossings2 = Crossings.Rising(y2, count, 0, Hysteresis);
            if (crossings1.Count < 2)
                return;
            double interval = x[1] - x[0];
            double period = (crossings1[crossings1.Count - 1] - crossings1[0]) / (crossings1.Count - 1) * interval;
            int next = crossings2.FindIndex(c => c >= crossings1[0]);
            if (next < 0)
                return;
            double delay = (crossings2[next] - crossings1[0]) * interval;
            if (MyDelay.IsWanted)
                MyDelay.MyValue = delay;
            if (MyPhase.IsWanted)
                MyPhase.MyValue = 360 * delay / period;
        }
    }
}
