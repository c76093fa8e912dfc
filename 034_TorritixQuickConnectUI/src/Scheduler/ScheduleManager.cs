/*
 * Keeps the service's scheduling settings in memory: workflow schedules keyed by workflow id,
 * mapping schedules keyed by object types pair id, and the single clear-sync-history
 * configuration. LoadItems must run first, and LocalConfiguration.InitializeClients does this.
 * Each dialog method fills an edit data object from the cache, shows a dialog through CommonDialog
 * and saves only when it returns true. Saving turns the edited frequency and period into a
 * timetable, sends the configuration to the service and then updates the matching cache entry.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI.Scheduler
{
    public class ScheduleManager
    {
        private static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
        private readonly IQcService _qcServiceClient;
        private ClearSyncHistoryConfiguration _clearSyncHistoryConfiguration;
        private readonly IDictionary<Guid, WorkflowScheduleConfiguration> _workflowScheduleConfigs = new Dictionary<Guid, WorkflowScheduleConfiguration>();
        private readonly IDictionary<Guid, MappingScheduleConfiguration> _mappingScheduleConfigs = new Dictionary<Guid, MappingScheduleConfiguration>();

        public ScheduleManager(IQcService qcServiceClient)
        {
            _qcServiceClient = qcServiceClient;
        }

        public void LoadItems()
        {
            _workflowScheduleConfigs.Clear();
            foreach (var config in _qcServiceClient.GetAllWorkflowSchedules())
            {
                // Add throws if the service returns two schedules for the same workflow, which
                // ends the load partway through.
                _workflowScheduleConfigs.Add(config.WorkflowId, config);
            }

            _mappingScheduleConfigs.Clear();
            foreach (var config in _qcServiceClient.GetAllMappingSchedules())
            {
                _mappingScheduleConfigs.Add(config.LinkedObjectTypesPairId, config);
            }

            // Stays null until LoadItems runs. FillClearSyncHistoryScheduleEditData reads it
            // without a check.
            _clearSyncHistoryConfiguration = _qcServiceClient.GetScheduleClearSyncHistoryConfig();
        }

        public void ShowWorkflowScheduleDialog(Guid workflowId)
        {
            var data = new SchedulerWorkflowEditData();
            FillWorkflowScheduleEditData(data, workflowId);

            var pageManager = new EditWorkflowSchedule();
            var result = CommonDialog.ShowDialog(pageManager, data);
            // ShowDialog returns a nullable bool, so both false and null count as cancel and
            // nothing is saved.
            if (result == true)
            {
                SaveWorkflowSchedule(data);
            }
        }

        public void ShowMappingScheduleDialog(Guid connectionsPairId, Guid typesPairId)
        {
            var data = new SchedulerMappingEditData();
            FillMappingScheduleEditData(data, connectionsPairId, typesPairId);

            var pageManager = new EditMappingSchedule();
            var result = CommonDialog.ShowDialog(pageManager, data);
            if (result == true)
            {
                SaveMappingSchedule(data);
            }
        }

        public void ShowClearSyncHistoryScheduleDialog()
        {
            var data = new SchedulerClearSyncHistoryEditData();
            FillClearSyncHistoryScheduleEditData(data);

            var pageManager = new EditClearSyncHistorySchedule();
            var result = CommonDialog.ShowDialog(pageManager, data);
            if (result == true)
            {
                SaveClearSyncHistorySchedule(data);
            }
        }

        private void FillWorkflowScheduleEditData(SchedulerWorkflowEditData data, Guid workflowId)
        {
            data.WorkflowId = workflowId;

            ScheduleSettings existingSettings = null;
            WorkflowScheduleConfiguration existingConfig;
            if (_workflowScheduleConfigs.TryGetValue(workflowId, out existingConfig))
            {
                existingSettings = existingConfig.Settings;
            }

            FillScheduleEditData(data, existingSettings);

            // The step list comes from the cached workflow in LocalConfiguration.Workflows, not
            // from the schedule. Each step's RunByScheduler flag sets the initial check state.
            foreach (var workflowStep in LocalConfiguration.Workflows[workflowId].Steps)
            {
                data.SchedulerWorkflowSteps.Add(new SchedulerWorkflowStep {
                    Id = workflowStep.Id,
                    Name = workflowStep.DisplayName, 
                    IsScheduled = workflowStep.RunByScheduler
                });
            }
        }

        private void SaveWorkflowSchedule(SchedulerWorkflowEditData data)
        {
            // A failed schedule save is logged and rethrown. The step flags below are then not
            // applied, and the local cache keeps the old schedule.
            try
            {
            var settings = CreateScheduleSettings(data);

            var config = new WorkflowScheduleConfiguration(data.WorkflowId, settings);
            _qcServiceClient.SaveWorkflowSchedule(config);
                _workflowScheduleConfigs[data.WorkflowId] = config;
            }
            catch(Exception ex)
            {
                _log.DebugException("Error while save workflow scheduling timetable", ex);
                throw;
            }

            // The schedule itself is already saved at this point. The step flags are then written
            // to the locally cached workflow, and SetItemData pushes the updated workflow.
            var workflow = LocalConfiguration.Workflows[data.WorkflowId];
            Guid stepId;
            foreach (var schedulerStep in data.SchedulerWorkflowSteps)
            {
                stepId = schedulerStep.Id;
                workflow.Steps[stepId].RunByScheduler = schedulerStep.IsScheduled;
            }
            
            LocalConfiguration.Workflows.SetItemData(workflow, true);
        }

        private void FillMappingScheduleEditData(SchedulerMappingEditData data, Guid connectionsPairId, Guid typesPairId)
        {
            data.ConnectionsPairId = connectionsPairId;
            data.ConnectionTypesPairId = typesPairId;

            ScheduleSettings existingSettings = null;
            MappingScheduleConfiguration existingConfig;
            // Lookup and caching use only the types pair id. The connections pair id is stored in
            // the configuration but plays no part in the key.
            if (_mappingScheduleConfigs.TryGetValue(typesPairId, out existingConfig))
            {
                existingSettings = existingConfig.Settings;
            }

            FillScheduleEditData(data, existingSettings);
        }

        private void SaveMappingSchedule(SchedulerMappingEditData data)
        {
            var settings = CreateScheduleSettings(data);
            var config = new MappingScheduleConfiguration(data.ConnectionsPairId, data.ConnectionTypesPairId, settings);
            _qcServiceClient.SaveMappingSchedule(config);
            _mappingScheduleConfigs[data.ConnectionTypesPairId] = config;
        }

        private void FillClearSyncHistoryScheduleEditData(SchedulerClearSyncHistoryEditData data)
        {
            // The settings are cloned so that edits made in the dialog do not touch the cached
            // configuration when the user cancels. The cache is replaced only in
            // SaveClearSyncHistorySchedule.
            data.ClearSettings = _clearSyncHistoryConfiguration.ClearSettings.Clone();

            FillScheduleEditData(data, _clearSyncHistoryConfiguration.ScheduleSettings);
        }

        private void SaveClearSyncHistorySchedule(SchedulerClearSyncHistoryEditData data)
        {
            var settings = CreateScheduleSettings(data);
            var config = new ClearSyncHistoryConfiguration(settings, data.ClearSettings);
            _qcServiceClient.SaveScheduleClearSyncHistoryConfig(config);
            _clearSyncHistoryConfiguration = config;
        }

        private ScheduleSettings CreateScheduleSettings(SchedulerEditData data)
        {
            ITimetable timeTable = null;

            switch (data.TaskFrequency)
            {
                case ScheduleType.Weekly:
                    // Only the Days component of the period is used, divided with integer
                    // division: 14 days gives 2, 10 days gives 1, and 6 days gives 0. Hours and
                    // minutes are ignored.
                    timeTable = new WeeklyTimetable(data.TaskStartDateTime, data.TaskPeriod.Days / 7);
                    break;
                case ScheduleType.Daily:
                    // Uses the Days component only. A period of 1 day 6 hours gives 1.
                    timeTable = new DailyTimetable(data.TaskStartDateTime, data.TaskPeriod.Days);
                    break;
                case ScheduleType.Hourly:
                    // Uses the Hours and Minutes components and ignores Days. A period of 1 day
                    // 2:30 gives 2 and 30.
                    timeTable = new HourlyTimetable(data.TaskStartDateTime, data.TaskPeriod.Hours, data.TaskPeriod.Minutes);
                    break;
                default:
                    // Any frequency other than Weekly, Daily or Hourly throws here, before
                    // anything is sent to the service.
                    throw new ArgumentOutOfRangeException();
            }

            return new ScheduleSettings
            {
                IsActive = data.IsSchedulerEnabled,
                Timetable = timeTable,
                ServiceIdToRun = data.ServiceIdToRun
            };
        }

        private void FillScheduleEditData(SchedulerEditData data, ScheduleSettings existingSettings)
        {
            if (existingSettings != null)
            {
                // The timetable fields are only filled from timetables that derive from
                // BaseTimetable. Any other timetable leaves them at the edit data's defaults,
                // while the active flag and service id below are still copied.
                var timeTable = existingSettings.Timetable as BaseTimetable;
                if (timeTable != null)
                {
                    data.TimeTable = timeTable;
                    data.TaskFrequency = timeTable.ScheduleType;
                    data.TaskPeriod = timeTable.Period;
                    data.TaskStartDateTime = timeTable.StartDateTime;
                }

                data.IsSchedulerEnabled = existingSettings.IsActive;
                data.ServiceIdToRun = existingSettings.ServiceIdToRun;
            }
            else
            {
                // With no saved schedule, the target service defaults to the instance reported by
                // the configuration client. Each call to this branch goes back to the service.
                data.ServiceIdToRun = LocalConfiguration.QcServiceConfigClient.GetServiceInstanceInfo().ServiceId;
            }

            // The list of service instances is fetched from the service every time a dialog is
            // filled, whether or not settings already exist.
            data.ServiceInstances = LocalConfiguration.GetServiceInstances();
        }
    }
}
