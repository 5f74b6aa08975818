using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide
{
    /// <summary>
    /// What a probe type offers: its inputs, its sampling rates (samples per second), its value
    /// range (the full scale and the smallest value it resolves, in raw units) and the trigger
    /// tolerance its noise calls for.
    /// </summary>
    [Serializable]
    public class DevInfo
    {
        protected DevInfo(DeviceType typeOfDevice, int noOfInputs, decimal maxSamplingRate, decimal minSamplingRate, double maxPossibleValue, double minPossibleValue, double triggerTolerance)
        {
            TypeOfDevice = typeOfDevice;
            NoOfInputs = noOfInputs;
            MaxSamplingRate = maxSamplingRate;
            MinSamplingRate = minSamplingRate;
            MaxPossibleValue = maxPossibleValue;
            MinPossibleValue = minPossibleValue;
            TriggerTolerance = triggerTolerance;
        }

        public DeviceType TypeOfDevice { get; }

        public int NoOfInputs { get; }

        public decimal MaxSamplingRate { get; }

        public decimal MinSamplingRate { get; }

        public double MaxPossibleValue { get; }

        public double MinPossibleValue { get; }

        public double TriggerTolerance { get; }
    }
}
