/*
 * Manager contracts that load and save configuration records: clear-sync-history settings and
 * schedules, connections, linked connection pairs, mapping schedules, workflows and workflow
 * schedules, with delete on the settings, connection, pair and workflow managers. Records are
 * keyed by Guid, and each schedule manager can return every schedule or only the active ones for a
 * given service id.
 */
namespace JalneBex.ConfigurationManagers
{
    using System;
    using JalneBex.Common.Configuration;
    using JalneBex.Scheduling;

    public interface IClearSyncHistoryScheduleManager
    {
        /// <summary>
        /// Looks the schedule up by the id of its clear-sync-history settings, not by an id of the
        /// schedule itself.
        /// </summary>
        ClearSyncHistoryScheduleConfiguration GetClearSyncHistorySchedule(Guid clearSyncHistorySettingsId);

        void SaveClearSyncHistorySchedule(ClearSyncHistoryScheduleConfiguration scheduleConfig);

        ClearSyncHistoryScheduleConfiguration[] GetAllClearSyncHistorySchedules();

        /// <summary>
        /// Unlike GetAllClearSyncHistorySchedules, this narrows the result to active schedules for
        /// the service whose id is forServiceId.
        /// </summary>
        ClearSyncHistoryScheduleConfiguration[] GetActivClearSyncHistorySchedules(Guid forServiceId);
    }

    public interface IClearSyncHistorySettingsManager
    {
        ClearSyncHistorySettings GetClearSyncHistorySettings(Guid id);

        void SaveClearSyncHistorySettings(ClearSyncHistorySettings settings);

        void DeleteClearSyncHistorySettings(Guid id);
    }

    public interface IConnectionConfigManager
    {
        Connection[] EnumerateConnections();

        /// <summary>
        /// Applies a name filter string; EnumerateConnections returns connections without any
        /// filtering.
        /// </summary>
        Connection[] GetConnectionsByNameFilter(string nameFilter);

        Connection GetConnectionById(Guid id);

        void SaveConnection(Connection connection);

        void DeleteConnection(Guid id);
    }

    public interface ILinkedConnectionsPairConfigManager
    {
        LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs();

        LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id);

        void DeleteLinkedConnectionsPair(Guid id);

        void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig);
    }

    public interface IMappingScheduleConfigManager
    {
        /// <summary>
        /// A mapping schedule is keyed by two ids together: the connections pair and the types
        /// pair.
        /// </summary>
        MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId);

        void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig);

        MappingScheduleConfiguration[] GetAllMappingSchedules();

        MappingScheduleConfiguration[] GetActiveMappingSchedules(Guid forServiceId);
    }

    public interface IWorkflowConfigManager
    {
        Workflow[] EnumerateWorkflows();

        Workflow[] GetWorkflowsByNameFilter(string nameFilter);

        Workflow GetWorkflowById(Guid id);

        void SaveWorkflow(Workflow workflow);

        void DeleteWorkflow(Guid id);
    }

    public interface IWorkflowScheduleConfigManager
    {
        /// <summary>
        /// Keyed by the id of the workflow itself rather than by a schedule id.
        /// </summary>
        WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId);

        void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig);

        WorkflowScheduleConfiguration[] GetAllWorkflowSchedules();

        WorkflowScheduleConfiguration[] GetActiveWorkflowSchedules(Guid forServiceId);
    }
}
