/*
 * Adds a root operation id and an own id to the shared reference-attribute value.
 */
using System.Runtime.Serialization;
using JalneBex.Common.Operations;

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class SyncHistoryRefAttributeOperationValue: RefAttributeOperationValueBase, IRefAttributeOperationValue
    {
        /// <summary>
        /// DataMember sits on the private fields, so the serializer writes them directly.
        /// </summary>
        [DataMember]
        long rootOperationId;

        public long RootOperationId
        {
            get { return rootOperationId; }
            set { rootOperationId = value; }
        }

        [DataMember]
        long id;

        public long Id
        {
            get { return id; }
            set { id = value; }
        }


    }
}
