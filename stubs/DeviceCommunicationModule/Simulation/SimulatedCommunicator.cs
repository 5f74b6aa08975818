// Stand-in for the driver library's communicators of the INTi2 A1, INT DAQ and PE Controller (and the base of the INT
// Bridge's): a simulated probe that, once started, produces a 50 Hz sine per input (a third of a turn apart) at the
// configured rate, in real time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DeviceCommunicationModule.EventArguments;
using DeviceCommunicationModule.HelperClasses;
using DeviceCommunicationModule.HelperInterfaces;
using DeviceCommunicationModule.HelperInterfaces.Devices;

namespace DeviceCommunicationModule.Simulation
{
    public class SimulatedCommunicator : IINTi2_A1_Communicator
    {
        const double SignalHz = 50;
        const int BytesPerSample = 2;
        // A read never hands over more than one ring of samples; older ones would be overwritten unread.
        const int MaxSamplesPerRead = 1 << 20;

        // Slaves initialised since the last master, started together with it: they share its clock.
        static readonly object groupLock = new object();
        static readonly List<SimulatedCommunicator> slaves = new List<SimulatedCommunicator>();

        readonly object sync = new object();
        readonly DeviceDataWithIndexBase data;
        readonly double[] multipliers;
        double rate;
        bool isRunning;
        long startTimestamp;
        long samplesAtStart;
        long produced;
        long pendingSamples;
        long endingPosition = -1;
        volatile bool isRemovingOffset;

        public SimulatedCommunicator(IDeviceIdentifier identifier, DeviceDataWithIndexBase data)
        {
            this.data = data;
            MySrNo = identifier.SrNo;
            multipliers = Enumerable.Repeat(1.0, data.InputsData.Length).ToArray();
        }

        public event EventHandler<DataMissedInfoAtReadEventArgs> DataMissedEvent;

        /// <summary>
        /// The sine's peak, in the probe's raw units.
        /// </summary>
        protected virtual double Amplitude
        {
            get { return 1; }
        }

        public string MySrNo { get; set; }
        public int NoOfInputs { get; set; }
        public int MyReadBytesCount { get; set; }
        public OffsetKeeper OffsetTrack { get; set; }

        public bool IsRemovingOffset
        {
            get { return isRemovingOffset; }
            set { isRemovingOffset = value; }
        }

        public long MyEndingPosition
        {
            get { return Interlocked.Read(ref endingPosition); }
        }

        public void InitializeIInputs(IInputProvider provider)
        {
            // The inputs' samples go into the rings handed to the constructor.
        }

        public virtual bool Configure(decimal samplePeriod, out string error, object extra)
        {
            rate = (double)(1 / samplePeriod);
            error = string.Empty;
            return true;
        }

        public decimal GetDataRateFromDevice(decimal dataRate)
        {
            return dataRate;
        }

        public decimal ReturnClosestDataRate(decimal dataRate)
        {
            return dataRate;
        }

        public decimal GetSynchWaveKHz(decimal dataRate)
        {
            return dataRate / 1000;
        }

        public bool TryInitializationSequenceAsMaster(ref string error)
        {
            lock (groupLock)
                slaves.Clear();
            return true;
        }

        public bool TryInitializationSequenceAsSlave(decimal synchWaveKHzMaster, decimal synchWaveKHzSlave, ref string error, bool shouldDivide)
        {
            lock (groupLock)
                slaves.Add(this);
            return true;
        }

        /// <summary>
        /// Starts this probe and its slaves on the same instant.
        /// </summary>
        public bool StartInput()
        {
            long now = Stopwatch.GetTimestamp();
            lock (groupLock)
            {
                Start(now);
                foreach (SimulatedCommunicator slave in slaves)
                    slave.Start(now);
                slaves.Clear();
            }
            return true;
        }

        void Start(long timestamp)
        {
            lock (sync)
            {
                startTimestamp = timestamp;
                samplesAtStart = produced;
                isRunning = true;
            }
        }

        public void StopDevice()
        {
            lock (sync)
                isRunning = false;
        }

        public void Disconnect()
        {
            StopDevice();
        }

        public void ReadPendingReports()
        {
            MyReadBytesCount = Read();
        }

        public Task<int> ReadPendingReportsAsync()
        {
            return Task.FromResult(Read());
        }

        /// <summary>
        /// Takes the samples due since the start, each input's sample counted as BytesPerSample bytes.
        /// </summary>
        int Read()
        {
            long missed = 0;
            int bytes;
            lock (sync)
            {
                if (!isRunning)
                    return 0;
                long due = samplesAtStart + (long)((Stopwatch.GetTimestamp() - startTimestamp) * rate / Stopwatch.Frequency);
                long count = due - produced;
                if (count > MaxSamplesPerRead)
                {
                    missed = count - MaxSamplesPerRead;
                    produced += missed;
                    count = MaxSamplesPerRead;
                }
                pendingSamples = count;
                bytes = (int)(count * NoOfInputs * BytesPerSample);
            }
            if (missed > 0 && DataMissedEvent != null)
                DataMissedEvent(this, new DataMissedInfoAtReadEventArgs { data = new DataMissedInfo { missedBytesCount = missed } });
            return bytes;
        }

        public bool FillDataContainer()
        {
            long first, count;
            lock (sync)
            {
                first = produced;
                count = pendingSamples;
                pendingSamples = 0;
            }
            if (count <= 0)
                return false;

            double[][] rings = data.InputsData;
            for (int ch = 0; ch < rings.Length; ch++)
            {
                double[] ring = rings[ch];
                if (ring == null)
                    continue;
                int mask = ring.Length - 1;
                double scale = Amplitude * multipliers[ch];
                double phase = ch * 2 * Math.PI / 3;
                for (long n = first; n < first + count; n++)
                    ring[n & mask] = scale * Math.Sin(2 * Math.PI * SignalHz * n / rate + phase);
            }

            lock (sync)
                produced = first + count;
            Interlocked.Exchange(ref endingPosition, first + count - 1);

            // The simulated signal carries no offset: removing it records none.
            if (isRemovingOffset)
            {
                OffsetTrack = new OffsetKeeper();
                isRemovingOffset = false;
            }
            return true;
        }

        public void SetMultiplier(int channelIndex, double multiplier)
        {
            multipliers[channelIndex] = multiplier;
        }

        public bool GetAvg(ref double[] averages)
        {
            // The simulated probes are not calibrated.
            return false;
        }

        public void FinalizeMultiplier(double[] averages, List<double> values)
        {
        }
    }
}
