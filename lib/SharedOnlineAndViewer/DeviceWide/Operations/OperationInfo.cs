using System;

namespace SharedOnlineAndViewer.DeviceWide.Operations
{
    /// <summary>
    /// The value range and trigger tolerance of an operation, which has no probe of its own.
    /// </summary>
    [Serializable]
    public class OperationInfo : DevInfo
    {
        public OperationInfo(double maxPossibleValue, double minPossibleValue, double triggerTolerance)
        {
            MaxPossibleValue = maxPossibleValue;
            MinPossibleValue = minPossibleValue;
            TriggerTolerance = triggerTolerance;
        }
    }
}
