/*
 * Starts workflow runs by name and reports a workflow's status from its latest sync history run.
 * StartWorkflowRun resolves the name through the configuration manager, collects the ids of all
 * the workflow's steps and hands them to the execution manager. GetWorkflowStatus reduces the last
 * run to one of the RunProfileStatuses strings.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.ServiceModel;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ServiceModelPublic;
using NLog;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// These are the only three strings GetWorkflowStatus returns.
    /// </summary>
    public static class RunProfileStatuses
    {
        public static readonly string Unknown = "Unknown";
        public static readonly string Started = "Started";
        public static readonly string Suspended = "Suspended";
    }

    /// <summary>
    /// One instance serves every client and calls can run concurrently; the class holds no instance
    /// state, only the static logger.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class QCWorkflowService : IQCWorkflowServiceContract
    {
        private static readonly Logger log = NLog.LogManager.GetCurrentClassLogger();

        public long StartWorkflowRun(string workflowName)
        {
            log.Debug("{");
            try
            {
                Workflow workflow = GetWorkflow(workflowName);
                if (workflow == null)
                {
                    // Thrown inside the try, so the finally still logs the exit line.
                    throw new System.ApplicationException("Specified workflow is not found!");
                }

                //We should provide intializer with list of steps to initialize, but we know which steps should be started anyway.
                var workflowStepsToInitialize = new List<System.Guid>();
                // Every step is added, so the run starts with the workflow's full step list.
                foreach (var step in workflow.Steps)
                {
                    var stepId = step.Id;
                    workflowStepsToInitialize.Add(stepId);
                }

                // The long returned by the execution manager is passed back to the caller
                // unchanged.
                return Managers.ExecutionManager.StartWorkflow(workflow.Id, workflowStepsToInitialize, true);
            }
            finally
            {
                log.Debug("}");
            }
        }

        /// <summary>
        /// No run recorded gives Unknown, a finished last run gives Suspended, and an unfinished
        /// one gives Started.
        /// </summary>
        public string GetWorkflowStatus(string workflowName)
        {
            var lastWorkflowRun = Managers.QcSyncHistoryReader.GetLastSyncHistoryWorkflowRun(workflowName);
            if (lastWorkflowRun == null)
            {
                return RunProfileStatuses.Unknown;
            }

            if (lastWorkflowRun.IsFinished)
            {
                return RunProfileStatuses.Suspended;
            }

            return RunProfileStatuses.Started;
        }

        private Workflow GetWorkflow(string workflowNameFilter)
        {
            log.Debug("{");
            try
            {
                Workflow[] result = ConfigManagers.WorkflowConfigManager.GetWorkflowsByNameFilter(workflowNameFilter);
                // The name acts as a filter: no match gives null, and with several matches the
                // first array element is used.
                return  result.Length > 0 ? result[0] : null;
            }
            finally
            {
                log.Debug("}");
            }
        }
    }
}
