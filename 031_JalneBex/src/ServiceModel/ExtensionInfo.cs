using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// An extension the service has loaded, as IQcService.EnumerateExtensions lists it.
    /// </summary>
    [DataContract]
    public class ExtensionInfo
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
