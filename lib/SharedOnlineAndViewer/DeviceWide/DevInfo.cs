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
        public DeviceType TypeOfDevice { get; protected set; }

        public int NoOfInputs { get; protected set; }

        public decimal MaxSamplingRate { get; protected set; }

        public decimal MinSamplingRate { get; protected set; }

        public double MaxPossibleValue { get; protected set; }

        public double MinPossibleValue { get; protected set; }

        public double TriggerTolerance { get; protected set; }
    }
}
