/*
 * Data-contract enum: whether a device runs normally or in its boot loader.
 */
using System.Runtime.Serialization;

namespace Enums.Device
{
    [DataContract]
    public enum DeviceModeType
    {
        [EnumMember] Device,
        [EnumMember] BootLoader
    }
}
