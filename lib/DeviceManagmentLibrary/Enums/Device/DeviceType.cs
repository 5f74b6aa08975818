/*
 * Data-contract enum of the device kinds, sent by member name over the service.
 */
using System.Runtime.Serialization;

namespace Enums.Device
{
    [DataContract]
    public enum DeviceType
    {
        [EnumMember] INTi2_A1,
        [EnumMember] INTBridge_A1,
        [EnumMember] INTDAQ_A1,
        [EnumMember] PEController
    }
}
