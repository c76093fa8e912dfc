using System;
using System.Runtime.Serialization;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Conditions of a sync history query for finished runs. A null value puts no condition.
    /// </summary>
    [DataContract]
    public class SyncHistoryQueryFilter
    {
        [DataMember]
        public DateTime? FromDate { get; set; }

        [DataMember]
        public DateTime? ToDate { get; set; }

        [DataMember]
        public string ServiceNameFilter { get; set; }
    }

    [DataContract]
    public class WorkflowSyncHistoryQueryFilter : SyncHistoryQueryFilter
    {
        [DataMember]
        public string WorkflowNameFilter { get; set; }
    }

    [DataContract]
    public class MappingSyncHistoryQueryFilter : SyncHistoryQueryFilter
    {
        [DataMember]
        public string Connection1 { get; set; }

        [DataMember]
        public string Connection2 { get; set; }

        [DataMember]
        public string ObjectType1 { get; set; }

        [DataMember]
        public string ObjectType2 { get; set; }

        [DataMember]
        public string MappingType { get; set; }
    }
}
