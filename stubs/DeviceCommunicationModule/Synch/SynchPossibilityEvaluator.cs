// Stand-in for the driver library's check that a group of probes can run synchronised (DeviceCommunicationModule.Synch).
using System.Collections.Generic;
using DeviceCommunicationModule.HelperInterfaces;
using GeneralItems.Classes;

namespace DeviceCommunicationModule.Synch
{
    public static class SynchPossibilityEvaluator
    {
        /// <summary>
        /// Simulated probes all share one clock, so any group can run synchronised.
        /// </summary>
        public static ResultError IsSynchable(List<IDeviceIdentifier> identifiers)
        {
            return new ResultError { Error = string.Empty, IsValid = true };
        }
    }
}
