/*
 * Pairs a SystemEntry with the QcAttributeOperation applied to it; both are serialized as data
 * members and freely settable. There is no constructor, so a new instance keeps each field's
 * default until it is set.
 */
using System.Runtime.Serialization;

using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class RefAttributeOperationValueBase : IRefAttributeOperationValue
    {
        [DataMember]
        private SystemEntry systemEntry;

        [DataMember]
        private QcAttributeOperation operation;

        #region IRefAttributeOperationValue Members

        public SystemEntry ValueSystemEntry
        {
            get { return systemEntry; }
            set { systemEntry = value; }
        }

        public QcAttributeOperation AttributeOperation
        {
            get { return operation; }
            set { operation = value; }
        }

        #endregion
    }
}
