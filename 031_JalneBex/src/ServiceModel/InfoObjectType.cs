using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    [DataContract]
    public enum InfoObjectType
    {
        [EnumMember]
        None,
        [EnumMember]
        DuplicateAnchor
    }
}
