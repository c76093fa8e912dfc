/*
 * Attaches one ScheduleSettings instance to a workflow id, matching the shape of the other
 * schedule configurations.
 */
using System;
using System.Runtime.Serialization;

namespace JalneBex.Scheduling
{
    [DataContract]
    public class WorkflowScheduleConfiguration
    {
        /// <summary>
        /// No argument is validated; an empty Guid or null settings are stored unchanged.
        /// </summary>
        public WorkflowScheduleConfiguration(Guid workflowId, ScheduleSettings scheduleSettings)
        {
            WorkflowId  = workflowId;
            Settings = scheduleSettings;
        }

        [DataMember]
        public Guid WorkflowId { get; private set; }

        [DataMember]
        public ScheduleSettings Settings { get; private set; }
    }
}
