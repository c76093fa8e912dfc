using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// How opening one of the service's hosts went.
    /// </summary>
    [DataContract]
    public class ServiceHostOpeningStatus
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public ServiceHostOpeningResult Result { get; set; }

        [DataMember]
        public string ErrorDetails { get; set; }
    }

    [DataContract]
    public enum ServiceHostOpeningResult
    {
        [EnumMember]
        Success,
        [EnumMember]
        AddressAlreadyInUse,
        [EnumMember]
        OtherError
    }
}
