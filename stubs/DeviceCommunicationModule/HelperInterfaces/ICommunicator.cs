// Stand-in for the driver library's communicator interface (DeviceCommunicationModule.HelperInterfaces).
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceCommunicationModule.HelperClasses;

namespace DeviceCommunicationModule.HelperInterfaces
{
    public interface ICommunicator
    {
        string MySrNo { get; set; }
        bool Configure(decimal samplePeriod, out string error, object extra);
        decimal GetDataRateFromDevice(decimal dataRate);
        decimal ReturnClosestDataRate(decimal dataRate);
        decimal GetSynchWaveKHz(decimal dataRate);
        bool TryInitializationSequenceAsMaster(ref string error);
        bool TryInitializationSequenceAsSlave(decimal synchWaveKHzMaster, decimal synchWaveKHzSlave, ref string error, bool shouldDivide);
        bool StartInput();
        void StopDevice();
        void Disconnect();

        /// <summary>
        /// Reads what the probe has sent since the last read; the result is the number of bytes read.
        /// </summary>
        Task<int> ReadPendingReportsAsync();
        int MyReadBytesCount { get; set; }

        /// <summary>
        /// Writes the samples of the last read into the input rings and advances MyEndingPosition.
        /// </summary>
        bool FillDataContainer();

        /// <summary>
        /// Absolute index of the last sample written; -1 before the first.
        /// </summary>
        long MyEndingPosition { get; }

        void SetMultiplier(int channelIndex, double multiplier);
        bool IsRemovingOffset { get; set; }
        OffsetKeeper OffsetTrack { get; set; }
        bool GetAvg(ref double[] averages);
        void FinalizeMultiplier(double[] averages, List<double> values);
    }
}
