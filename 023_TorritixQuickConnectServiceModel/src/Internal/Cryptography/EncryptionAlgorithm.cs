using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Symmetric cipher settings sent as a data contract; sizes are integers with no checks here.
    /// </summary>
    [DataContract]
    public class EncryptionAlgorithm
    {
        [DataMember]
        public AlgorithmTypes AlgorithmType;

        [DataMember]
        public int KeySize;

        [DataMember]
        public int BlockSize;

        [DataMember]
        public int FeedbackSize;
    }
}
