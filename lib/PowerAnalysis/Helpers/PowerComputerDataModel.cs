using System.Collections.Generic;

namespace PowerAnalysis.Helpers
{
    public enum PowerSignalKind
    {
        Voltage,
        Current
    }

    /// <summary>
    /// One signal of a phase: the source it is taken from, whether it is the phase's voltage or
    /// current, and its samples at a fixed interval (seconds).
    /// </summary>
    public class PowerSignal
    {
        public object Source { get; set; }

        public PowerSignalKind Kind { get; set; }

        /// <summary>
        /// The phase, counted from 1.
        /// </summary>
        public int Phase { get; set; }

        public double[] Data { get; set; }

        public double SampleInterval { get; set; }
    }

    /// <summary>
    /// The signals a power computation works on.
    /// </summary>
    public class PowerComputerDataModel
    {
        private readonly List<PowerSignal> _PhaseInfo = new List<PowerSignal>();
        public List<PowerSignal> PhaseInfo
        {
            get { return _PhaseInfo; }
        }
    }
}
