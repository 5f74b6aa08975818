using System.Runtime.Serialization;

namespace DeviceManagmentLibrary.Classes
{
    /// <summary>
    /// The answer to a request: IsNotFaulted, or the reason shown to the user in Error.
    /// </summary>
    [DataContract]
    public class ErrorInfo
    {
        [DataMember]
        public string Error { get; set; }

        [DataMember]
        public bool IsNotFaulted { get; set; }
    }
}
