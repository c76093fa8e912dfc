/*
 * Carries search criteria as serializable auto-properties: a connection id, a QueryBySourceSide
 * flag, an object type, a from and to date and an array of OperationPropertyFilter entries. The
 * class holds no logic.
 */
using System;
using System.Runtime.Serialization;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.ServiceModel;

namespace JalneBex.SyncHistory
{
    [DataContract]
    public class OperationResultsQueryFilter
    {
        [DataMember]
        public Guid ConnectionId { get; set; }

        [DataMember]
        public bool QueryBySourceSide { get; set; }

        [DataMember]
        public string ObjectType { get; set; }

        [DataMember]
        public DateTime FromDate { get; set; }

        [DataMember]
        public DateTime ToDate { get; set; }

        [DataMember]
        public OperationPropertyFilter[] Filter { get; set; }
    }
}
