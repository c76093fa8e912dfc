/*
 * Keeps the scheduler's jobs in step with the active schedule configurations of the current
 * service, for three kinds of schedule: workflow, mapping and clear-sync-history. A versioning
 * change event selects one kind. Its restart method reads the active configurations under a shared
 * lock and stops jobs for entries tracked last time but no longer active. It then starts new jobs,
 * restarts those whose timetable changed, and replaces its tracked set of entries. Helpers create,
 * run, stop and delete scheduler jobs, catching and logging exceptions thrown while running or
 * stopping a job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.Scheduling;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects.ConfigurationVersioning;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Scheduling
{
    internal class SchedulerManager : ISchedulerManager
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The single scheduler owned by this manager; every lookup, creation, run, stop and
        /// deletion of a job goes through it.
        /// </summary>
        private readonly IScheduler scheduler = new Scheduler();

        /// <summary>
        /// One lock shared by all three restart methods, so two restarts never work on the
        /// scheduler or the tracked collections at the same time.
        /// </summary>
        private readonly object syncObject = new object();

        /// <summary>
        /// Workflow ids scheduled by the last workflow restart; compared with the newly active set
        /// to find jobs to stop. It starts empty, so the first restart stops nothing.
        /// </summary>
        private Guid[] nowScheduledWorkflows = EmptyArray<Guid>.Instance;

        /// <summary>
        /// Maps LinkedObjectTypesPairId to LinkedConnectionsPairId for each mapping schedule set up
        /// by the last mapping restart.
        /// </summary>
        private IDictionary<Guid, Guid> nowScheduledMappings = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Clear-sync-history settings ids scheduled by the last restart of that kind.
        /// </summary>
        private Guid[] nowScheduledClearSyncHistories = EmptyArray<Guid>.Instance;

        public SchedulerManager()
        {

        }

        /// <summary>
        /// Only the schedule kind named in the event is reconciled; an unrecognised item type is
        /// logged and nothing else happens.
        /// </summary>
        public void OnScheduleConfigurationChanged(object sender, VersioningManagerEventArgs args)
        {
            log.Debug("OnScheduleConfigurationChanged. Version: {0}. VersioningItemType: {1}", args.Version, args.ItemType);

            Guid currentServiceId = ServiceEnvironment.Instance.ServiceId;
            switch (args.ItemType)
            {
                case VersioningItemType.WorkflowSchedule:
                    RestartWorkflowsScheduling(currentServiceId);
                    break;
                case VersioningItemType.MappingSchedule:
                    RestartMappingScheduling(currentServiceId);
                    break;
                case VersioningItemType.ClearSyncHistorySchedule:
                    RestartClearSyncHistoryScheduling(currentServiceId);
                    break;
                default:
                    log.Debug("Unknoun VersioningItemType: {0}", args.ItemType);
                    break;
            }
        }

        /// <summary>
        /// Example: tracked {A, B}, active now {B, C}. A is stopped, B is restarted only if its
        /// timetable changed, C is started, and the tracked set becomes {B, C}.
        /// </summary>
        private void RestartWorkflowsScheduling(Guid currentServiceId)
        {
            log.Debug("RestartWorkflowsScheduling()");

            lock (syncObject)
            {
                WorkflowScheduleConfiguration[] configs =
                    ConfigManagers.WorkflowScheduleConfigManager.GetActiveWorkflowSchedules(currentServiceId);

                // Any is checked against the whole config array for each tracked id, so this pass
                // costs tracked count times active count.
                foreach (var workflowId in nowScheduledWorkflows)
                {
                    if (!configs.Any(config => config.WorkflowId == workflowId))
                    {
                        IScheduleEntry scheduleEntry = new WorkflowScheduleEntry(workflowId);
                        StopSchedule(scheduleEntry);
                    }
                }

                foreach (var config in configs)
                {
                    IScheduleEntry scheduleEntry = new WorkflowScheduleEntry(config.WorkflowId);
                    ITimetable timetable = config.Settings.Timetable;
                    RestartOrStartNewSchedulerIfNeeded(scheduleEntry, timetable);
                }

                // Holds every active id, including one whose job failed to run and was deleted;
                // the next restart finds it missing from the scheduler and tries to start it
                // again.
                nowScheduledWorkflows = configs.Select(config => config.WorkflowId).ToArray();
            }
        }

        /// <summary>
        /// A mapping schedule is identified by both its types pair id and its connections pair id;
        /// a tracked pair is stopped unless some active config matches both.
        /// </summary>
        private void RestartMappingScheduling(Guid currentServiceId)
        {
            log.Debug("RestartMappingScheduling()");

            lock (syncObject)
            {
                MappingScheduleConfiguration[] configs =
                    ConfigManagers.MappingScheduleConfigManager.GetActiveMappingSchedules(currentServiceId);

                foreach (var nowScheduledMapping in nowScheduledMappings)
                {
                    if (!configs.Any(config => config.LinkedObjectTypesPairId == nowScheduledMapping.Key
                        && config.LinkedConnectionsPairId == nowScheduledMapping.Value))
                    {
                        // The entry constructor takes the connections pair id first and the types
                        // pair id second, the reverse of the dictionary's key/value order.
                        IScheduleEntry scheduleEntry =
                            new MappingScheduleEntry(nowScheduledMapping.Value, nowScheduledMapping.Key);
                        StopSchedule(scheduleEntry);
                    }
                }

                // A fresh dictionary is built, so mappings that are no longer active drop out when
                // it replaces the tracked one.
                var newScheduledMappings = new Dictionary<Guid, Guid>(configs.Length);
                foreach (var config in configs)
                {
                    IScheduleEntry scheduleEntry = new MappingScheduleEntry(
                        config.LinkedConnectionsPairId, config.LinkedObjectTypesPairId);
                    ITimetable timetable = config.Settings.Timetable;
                    RestartOrStartNewSchedulerIfNeeded(scheduleEntry, timetable);

                    // Add throws ArgumentException if two active configs share a
                    // LinkedObjectTypesPairId; that exception leaves this method before the
                    // tracked dictionary is replaced, with the earlier jobs already started.
                    newScheduledMappings.Add(config.LinkedObjectTypesPairId, config.LinkedConnectionsPairId);
                }

                nowScheduledMappings = newScheduledMappings;
            }
        }

        private void RestartClearSyncHistoryScheduling(Guid currentServiceId)
        {
            log.Debug("RestartClearSyncHistoryScheduling()");

            lock (syncObject)
            {
                ClearSyncHistoryScheduleConfiguration[] configs =
                    ConfigManagers.ClearSyncHistoryScheduleManager.GetActivClearSyncHistorySchedules(currentServiceId);

                foreach (var clearSyncHistorySettingsId in nowScheduledClearSyncHistories)
                {
                    if (!configs.Any(config => config.ClearSyncHistorySettingsId == clearSyncHistorySettingsId))
                    {
                        IScheduleEntry scheduleEntry = 
                            new ClearSyncHistoryScheduleEntry(clearSyncHistorySettingsId);
                        StopSchedule(scheduleEntry);
                    }
                }

                foreach (var config in configs)
                {
                    IScheduleEntry scheduleEntry =
                        new ClearSyncHistoryScheduleEntry(config.ClearSyncHistorySettingsId);
                    ITimetable timetable = config.Settings.Timetable;
                    RestartOrStartNewSchedulerIfNeeded(scheduleEntry, timetable);
                }

                nowScheduledClearSyncHistories =
                    configs.Select(config => config.ClearSyncHistorySettingsId).ToArray();
            }
        }

        /// <summary>
        /// An entry with no job in the scheduler, for example one whose job failed to run and was
        /// deleted, only logs a warning.
        /// </summary>
        private void StopSchedule(IScheduleEntry scheduleEntry)
        {
            log.Debug("Stop schedule: {0}", scheduleEntry);

            if (!scheduler.IsEntryUnderScheduler(scheduleEntry))
            {
                log.Warn("WARNING! The schedule entry is not under scheduler!");
                return;
            }

            ISchedulerJob schedulerJob = scheduler.GetSchedulerJobByEntry(scheduleEntry);
            StopSchedulerJob(schedulerJob);
        }

        /// <summary>
        /// Unknown entries are started. For a known entry the running job's timetable is compared
        /// with Equals and the job is replaced only on a difference, so unchanged schedules keep
        /// their job.
        /// </summary>
        private void RestartOrStartNewSchedulerIfNeeded(IScheduleEntry scheduleEntry, ITimetable timetable)
        {
            if (!scheduler.IsEntryUnderScheduler(scheduleEntry))
            {
                log.Debug("Start schedule: {0}", scheduleEntry);
                StartSchedule(scheduleEntry, timetable);
            }
            else
            {
                ISchedulerJob schedulerJob = scheduler.GetSchedulerJobByEntry(scheduleEntry);
                ITimetable activeTimetable = schedulerJob.Timetable;
                if (!activeTimetable.Equals(timetable))
                {
                    log.Debug("Restart schedule: {0}", scheduleEntry);
                    StopSchedulerJob(schedulerJob);
                    StartSchedule(scheduleEntry, timetable);
                }
            }
        }

        /// <summary>
        /// If Run throws, the new job is deleted again and the exception is logged, not rethrown,
        /// so the caller goes on with the remaining configurations.
        /// </summary>
        private void StartSchedule(IScheduleEntry scheduleEntry, ITimetable timetable)
        {
            ISchedulerJob schedulerJob = scheduler.CreateSchedulerJob(scheduleEntry, timetable);
            try
            {
                scheduler.Run(schedulerJob);
            }
            catch (Exception ex)
            {
                log.ErrorException("WARNING!", ex);
                scheduler.DeleteSchedulerJob(schedulerJob);
            }
        }

        private void StopSchedulerJob(ISchedulerJob schedulerJob)
        {
            try
            {
                scheduler.Stop(schedulerJob);
            }
            catch (Exception ex)
            {
                log.WarnException("WARNING!", ex);
            }

            // Deletion runs even when Stop threw, so a job that failed to stop is still removed
            // from the scheduler.
            scheduler.DeleteSchedulerJob(schedulerJob);
        }
    }
}
