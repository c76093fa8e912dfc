// ReSharper disable once CheckNamespace

using System;
using System.Runtime.Serialization;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Carries the schedule for one workflow, identified by its Guid, as a data contract; the
    /// private setters are set by the constructor or during deserialization.
    /// </summary>
    [DataContract]
    public class WorkflowScheduleConfiguration
    {
        public WorkflowScheduleConfiguration(Guid workflowId, ScheduleSettings scheduleSettings)
        {
            WorkflowId = workflowId;
            Settings = scheduleSettings;
        }


        [DataMember]
        public Guid WorkflowId { get; private set; }

        [DataMember]
        public ScheduleSettings Settings { get; private set; }
    }
}
