/*
 * Enforces retention for workflow step execution storages. Storages are grouped by workflow id and
 * then by workflow run, and the runs are walked from highest to lowest run id. All step storages
 * of a run are removed together, either when the run has no history entry or when it is a finished
 * run beyond the newest keepCount. Unfinished runs are kept and do not use up the quota.
 */
#region using ...

using System.Collections.Generic;
using System.Linq;

using Managers = Torritix.QuickConnect.Server.Managers;

using Torritix.QuickConnect.Common.Tools;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.ServiceModel.Internal;

using NLog;
using Torritix.QuickConnect.ExecutionStorage;

#endregion

namespace Torritix.QuickConnect.Server.StorageCollector
{
    internal class WorkflowExecutionStorageCollectorItem : CollectorItem
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
 
        public override void Execute()
        {
            log.Debug("{");
            try
            {

                var keepCount = Managers.RegistrySettingsManager.ReadKeepFinishedExecutionStorageCount();

                var storages = DbManagers.ExecutionStorageManager.EnumerateAllWorkflowStepExecutionStorages().ToArray();
                // Grouping is by the workflow id in each storage's step configuration, so all
                // steps of one workflow share one quota.
                var groupsByWorkflow = storages.GroupBy(s => s.RunConfiguration.StepConfig.WorkflowId);

                foreach (var groupsByWorkflow1 in groupsByWorkflow)
                {
                    // The quota counts workflow runs, not step storages. With keepCount 1 and
                    // finished runs 12 and 8, each with three steps, all three steps of run 8 are
                    // removed.
                    int rest = keepCount;

                    // Runs are ordered by their id, highest first, so the quota keeps the highest
                    // workflow run ids.
                    var groupsByWorkflowRun = groupsByWorkflow1
                        .GroupBy(s => s.WorkflowRunId)
                        .OrderByDescending(g => g.Key);

                    foreach (var storagesByMappingRun in groupsByWorkflowRun)
                    {
                        // History is looked up once per workflow run, and the answer applies to
                        // every step storage of that run.
                        var workflowHistoryRun = Managers.SyncHistoryManager.GetWorkflowRun(storagesByMappingRun.Key);
                        if (workflowHistoryRun == null)
                        {
                            log.Debug("Remove workflow step storages without workflow history entry");
                            RemoveStepStorages(storagesByMappingRun);
                        }
                        else if (workflowHistoryRun.IsFinished)
                        {
                            // When keepCount is zero or negative, the storages of every finished
                            // run are removed.
                            if (rest <= 0)
                            {
                                log.Debug("Remove workflow step storages by keepCount({0})", keepCount);
                                RemoveStepStorages(storagesByMappingRun);
                            }
                            else
                            {
                                rest--;
                            }
                        }
                    }
                }
            }
            finally
            {
                log.Debug("}");
            }
        }
 
        /// <summary>
        /// Removes the storages one at a time, in the order of the group.
        /// </summary>
        private void RemoveStepStorages(IEnumerable<IWorkflowStepExecutionStorage> stepStorages)
        {
            log.Debug("{");
            try
            {
                foreach (var stepStorage in stepStorages)
                {
                    RemoveStepStorage(stepStorage);
                }
            }
            finally
            {
                log.Debug("}");
            }
        }
 
        private void RemoveStepStorage(IWorkflowStepExecutionStorage stepStorage)
        {
            log.Debug("{");
            try
            {
                log.Debug("Remove storage WorkflowRunId={0}, StepRunId={1}", stepStorage.WorkflowRunId, stepStorage.StepRunId);
                // Each storage is identified by the pair of its workflow run id and step run id.
                DbManagers.ExecutionStorageManager.RemoveWorkflowStepExecutionStorage(stepStorage.WorkflowRunId, stepStorage.StepRunId);
            }
            finally
            {
                log.Debug("}");
            }
        }
    } // class WorkflowExecutionStorageCollectorItem : CollectorItem
} // namespace Torritix.QuickConnect.Server.StorageCollector
