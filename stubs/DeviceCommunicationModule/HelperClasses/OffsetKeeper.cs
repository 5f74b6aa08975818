// Stand-in for the driver library's record of removed offsets (DeviceCommunicationModule.HelperClasses).
using System;

namespace DeviceCommunicationModule.HelperClasses
{
    /// <summary>
    /// Kept with the program's device settings; the simulated probes have no offset, so it holds nothing.
    /// </summary>
    [Serializable]
    public class OffsetKeeper
    {
    }
}
