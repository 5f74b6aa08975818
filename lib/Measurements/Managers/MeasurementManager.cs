using System;
using System.Collections.Generic;
using System.Linq;
using Measurements.Components.SingleChannel;
using Measurements.Components.SingleChannel.BaseClass;
using Measurements.EventArguments;
using Measurements.Interfaces;

namespace Measurements.Managers
{
    /// <summary>
    /// The measurements of one channel, computed from the blocks of samples it is given. A
    /// measurement is computed only when it is both applicable and required.
    /// </summary>
    [Serializable]
    public class MeasurementManager : IDisposable
    {
        /// <summary>Raised when a measurement is turned on or off.</summary>
        [field: NonSerialized]
        public event EventHandler<MeasurementRequirementChangedEventArgs> MeasurementResynchRequest;

        public MeasurementManager()
        {
            MyFreq = new Freq();
            MyPeriod = new Period();
            MyTHD = new THD();
            MyTHDN = new THDN();
            MySINAD = new SINAD();
            MySNR = new SNR();
            MyMeasurements = new List<Measurement>() { MyFreq, MyPeriod, MyTHD, MyTHDN, MySINAD, MySNR };
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].RequirementChanged += Measurement_RequirementChanged;
        }

        public Freq MyFreq { get; private set; }
        public Period MyPeriod { get; private set; }
        public THD MyTHD { get; private set; }
        public THDN MyTHDN { get; private set; }
        public SINAD MySINAD { get; private set; }
        public SNR MySNR { get; private set; }

        public List<Measurement> MyMeasurements { get; private set; }

        public List<Measurement> AllApplicableMeasurements
        {
            get { return MyMeasurements.Where(m => m.IsApplicable).ToList(); }
        }

        public IMeasurementContainer Container
        {
            get { return MyFreq.Container; }
            set
            {
                for (int i = 0; i < MyMeasurements.Count; i++)
                    MyMeasurements[i].Container = value;
            }
        }

        public void AllApplicable()
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].IsApplicable = true;
        }

        /// <summary>
        /// None of these measurements is in the unit of the samples, so nothing changes.
        /// </summary>
        public void SetYUnits(string units)
        {
        }

        /// <summary>
        /// Computes the frequency and period, where wanted, from the samples; the others are left
        /// not computed (the programs take the distortion figures from the harmonic analysis).
        /// </summary>
        /// <param name="data">Samples, taken at equal intervals.</param>
        /// <param name="xInterval">Seconds between samples.</param>
        /// <param name="xStart">Time of the first sample; none of these measurements depends on it.</param>
        /// <param name="triggerTolerance">Half the band around the middle level that a crossing must pass through.</param>
        public void Compute(ref double[] data, double xInterval, double xStart, double triggerTolerance)
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].IsComputed = false;

            if (MyFreq.IsWanted || MyPeriod.IsWanted)
            {
                List<double> crossings = Crossings.Rising(data, data.Length, triggerTolerance, 0);
                if (crossings.Count >= 2)
                {
                    double period = (crossings[crossings.Count - 1] - crossings[0]) / (crossings.Count - 1) * xInterval;
                    if (MyPeriod.IsWanted)
                        MyPeriod.MyValue = period;
                    if (MyFreq.IsWanted)
                        MyFreq.MyValue = 1 / period;
                }
            }
        }

        /// <summary>
        /// Takes over which measurements the saved manager had turned on; null keeps the defaults.
        /// </summary>
        public void DeSerialize(MeasurementManager source)
        {
            if (source == null)
                return;
            for (int i = 0; i < MyMeasurements.Count && i < source.MyMeasurements.Count; i++)
                MyMeasurements[i].IsRequired = source.MyMeasurements[i].IsRequired;
        }

        public void Dispose()
        {
            for (int i = 0; i < MyMeasurements.Count; i++)
                MyMeasurements[i].RequirementChanged -= Measurement_RequirementChanged;
            Container = null;
        }

        private void Measurement_RequirementChanged(object sender, EventArgs e)
        {
            EventHandler<MeasurementRequirementChangedEventArgs> handler = MeasurementResynchRequest;
            if (handler != null)
                handler(this, new MeasurementRequirementChangedEventArgs() { IsRequired = (sender as Measurement).IsRequired, MyType = sender.GetType() });
        }
    }
}
