// Stand-in for the driver library's data-missed event arguments (DeviceCommunicationModule.EventArguments).
using System;

namespace DeviceCommunicationModule.EventArguments
{
    public class DataMissedInfoAtReadEventArgs : EventArgs
    {
        public DataMissedInfo data;
    }

    public class DataMissedInfo
    {
        /// <summary>
        /// Samples per input that were dropped; the caller turns it into time with the sample period.
        /// </summary>
        public long missedBytesCount;
    }
}
