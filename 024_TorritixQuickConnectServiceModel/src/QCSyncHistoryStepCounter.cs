/*
 * Holds one counter value together with the run and step it belongs to. Instances come from
 * GetWorkflowSyncHistoryStepCountersPage and are passed back to open an operations channel for
 * that counter.
 */
using System;
using System.Runtime.Serialization;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class QCSyncHistoryStepCounter
    {
        // Counter parameters
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Name together with CounterType identifies the counter within a step run.
        /// </summary>
        [DataMember]
        public QcCounterType CounterType { get; set; }

        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        // step parameters
        [DataMember]
        public long RunId { get; set; }

        [DataMember]
        public string WorkflowName { get; set; }

        [DataMember]
        public string ConnectionName { get; set; }

        /// <summary>
        /// StepRunId identifies the step run, and RunId identifies the enclosing workflow run.
        /// </summary>
        [DataMember]
        public long StepRunId { get; set; }

        [DataMember]
        public string StepName { get; set; }

        [DataMember]
        public SyncSettingsType StepType { get; set; }

        [DataMember]
        public int StepNumber { get; set; }

        /// <summary>
        /// Reports whether counter results are present for this step.
        /// </summary>
        [DataMember]
        public bool IsCounterResultsAvailable { get; set; }
    }
}
