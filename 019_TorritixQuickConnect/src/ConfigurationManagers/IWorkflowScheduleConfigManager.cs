/*
 * Declares the contract for workflow schedules, one fetched per workflow Guid; schedules can also
 * be saved, listed in full, or listed as active for a given service Guid.
 */
namespace Torritix.QuickConnect.ConfigurationManagers
{
    using System;
    using Torritix.QuickConnect.ServiceModel.Internal;

    public interface IWorkflowScheduleConfigManager
    {
        WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId);

        void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig);

        WorkflowScheduleConfiguration[] GetAllWorkflowSchedules();

        WorkflowScheduleConfiguration[] GetActiveWorkflowSchedules(Guid forServiceId);
    }
}
