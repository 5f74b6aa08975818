using System;
using SharedOnlineAndViewer.Helpers;

namespace SharedOnlineAndViewer.DeviceWide.Operations
{
    /// <summary>
    /// The value range and trigger tolerance of an operation, which has no probe of its own.
    /// </summary>
    [Serializable]
    public class OperationInfo : DevInfo
    {
        public OperationInfo(double maxPossibleValue, double minPossibleValue, double triggerTolerance)
            : base(default(DeviceType), 0, 0, 0, maxPossibleValue, minPossibleValue, triggerTolerance)
        {
        }
    }
}
