// Stand-in for the driver library's INT Bridge communicator: the simulated probe of SimulatedCommunicator with the
// bridge's input ranges, one range for the whole probe; its sine spans half the range it runs on.
using System;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.HelperInterfaces;
using DeviceCommunicationModule.HelperInterfaces.Devices;

namespace DeviceCommunicationModule.Simulation
{
    public class SimulatedBridgeCommunicator : SimulatedCommunicator, IINT_Bridge_Communicator
    {
        static readonly double[] ranges = { 10, 1, 0.1, 0.01 };

        volatile int rangeIndex;

        public SimulatedBridgeCommunicator(IDeviceIdentifier identifier, DeviceDataWithIndexBase data)
            : base(identifier, data)
        {
        }

        /// <summary>
        /// Raised when the probe has taken a new range.
        /// </summary>
        public event EventHandler<EventArgs> SetRange;

        /// <summary>
        /// The ranges the probe offers, ± volts, widest first.
        /// </summary>
        public double[] MyRanges
        {
            get { return ranges; }
        }

        public int MyRangeIndex
        {
            get { return rangeIndex; }
        }

        protected override double Amplitude
        {
            get { return ranges[rangeIndex] / 2; }
        }

        /// <summary>
        /// extra is the index of the range to run on.
        /// </summary>
        public override bool Configure(decimal samplePeriod, out string error, object extra)
        {
            if (extra is int && (int)extra >= 0 && (int)extra < ranges.Length)
                rangeIndex = (int)extra;
            return base.Configure(samplePeriod, out error, extra);
        }

        /// <summary>
        /// The probe takes the range at once and reports a change, so every input shows the range
        /// the probe runs on.
        /// </summary>
        public void SetNewRange(byte rangeIndex, bool notify)
        {
            if (rangeIndex >= ranges.Length || rangeIndex == this.rangeIndex)
                return;
            this.rangeIndex = rangeIndex;
            if (SetRange != null)
                SetRange(this, EventArgs.Empty);
        }
    }
}
