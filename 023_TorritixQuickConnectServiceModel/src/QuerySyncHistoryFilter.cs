/*
 * Holds optional query criteria for sync history: a date range and a service name, with subclasses
 * that add a workflow name or two connection and object type pairs. The classes only carry these
 * values and do no checking.
 */
using System;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcSyncHistoryQueryFilter
    {
        /// <summary>
        /// Nullable, so each bound of the date range can be left without a value.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public string ServiceNameFilter { get; set; }
    }
    
    public class QcWorkflowSyncHistoryQueryFilter : QcSyncHistoryQueryFilter
    {
        public string WorkflowNameFilter { get; set; }        
    }

    public class QcMappingSyncHistoryQueryFilter : QcSyncHistoryQueryFilter
    {
        public string ConnectionName1 { get; set; }
        public string ConnectionName2 { get; set; }
        public string ObjectType1 { get; set; }
        public string ObjectType2 { get; set; }
    }
}
