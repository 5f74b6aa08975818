namespace Online.DevicesManager
{
    using System.CodeDom.Compiler;
    using System.Runtime.Serialization;

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DeviceModeType", Namespace = "http://schemas.datacontract.org/2004/07/Enums.Device")]
    public enum DeviceModeType
    {
        [EnumMember] Device,
        [EnumMember] BootLoader
    }

    [GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "DeviceType", Namespace = "http://schemas.datacontract.org/2004/07/Enums.Device")]
    public enum DeviceType
    {
        [EnumMember] INTi2_A1,
        [EnumMember] INTBridge_A1,
        [EnumMember] INTDAQ_A1,
        [EnumMember] PEController
    }
}
