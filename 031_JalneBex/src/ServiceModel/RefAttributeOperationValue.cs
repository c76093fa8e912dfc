using System.Runtime.Serialization;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// One value of a reference attribute operation: the referenced entry, the entry it replaced,
    /// and the operation on the attribute.
    /// </summary>
    [DataContract]
    public class RefAttributeOperationValue : IRefAttributeOperationValue
    {
        [DataMember]
        private SystemEntry systemEntry;

        [DataMember]
        private SystemEntry replacedSystemEntry;

        [DataMember]
        private QcAttributeOperation operation;

        public SystemEntry ValueSystemEntry
        {
            get { return systemEntry; }
            set { systemEntry = value; }
        }

        public SystemEntry ReplacedValueSystemEntry
        {
            get { return replacedSystemEntry; }
            set { replacedSystemEntry = value; }
        }

        public QcAttributeOperation AttributeOperation
        {
            get { return operation; }
            set { operation = value; }
        }
    }
}
