/*
 * Edits one workflow definition held in memory and starts its runs through the service client
 * reached via QcService. Step objects are thin wrappers made on demand. The Create…WorkflowStep
 * methods append a new step configuration and wrap it, while Steps and GetStep wrap existing ones
 * through CreateWorkflowStep, which picks the wrapper class by sync-settings type. Name changes,
 * deletions and moves alter only workflowConfig until SaveConfiguration validates each step, fills
 * in missing linked-pair ids, sends the workflow and then, if the schedule was ever read, sends
 * the schedule. Run, TestRun, StopRun and CommitRun call the client directly with the workflow id
 * or a run id.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcWorkflow : IQcWorkflow
    {

        /// <summary>
        /// Holds the name, id and step list; every editing method in this class changes this object
        /// directly.
        /// </summary>
        private readonly Workflow workflowConfig;
        private readonly QcService qcService;
        /// <summary>
        /// Stays null until ScheduleSettings is first read, and SaveConfiguration uses that null to
        /// skip saving the schedule.
        /// </summary>
        private QcScheduleSettings qcScheduleSettings;

        internal QcWorkflow(QcService qcService, Workflow workflowConfig)
        {
            this.qcService = qcService;

            this.workflowConfig = workflowConfig;
        }

        public string Name
        {
            get { return workflowConfig.Name; }
            set { workflowConfig.Name = value; }
        }

        public Guid Id
        {
            get { return workflowConfig.Id; }
        }

        /// <summary>
        /// A lazy iterator: each enumeration wraps the current step configurations anew, so two
        /// passes yield different wrapper objects over the same configurations. A step with null or
        /// unknown settings throws only when the enumeration reaches it.
        /// </summary>
        public IEnumerable<QcWorkflowStep> Steps
        {
            get
            {
                foreach (WorkflowStep stepConfig in workflowConfig.Steps)
                {
                    yield return CreateWorkflowStep(stepConfig);
                }
            }
        }

        IEnumerable<IQcWorkflowStep> IQcWorkflow.Steps
        {
            get
            {
                return Steps;
            }
        }

        public QcScheduleSettings ScheduleSettings
        {
            get
            {
                // Created on first read and cached, so later reads return the same object, and its
                // edits are what SaveConfiguration sends.
                if (qcScheduleSettings == null)
                {
                    qcScheduleSettings = new QcScheduleSettings(qcService, workflowConfig.Id);
                }
                return qcScheduleSettings;
            }
        }

        IQcScheduleSettings IQcWorkflow.ScheduleSettings
        {
            get
            {
                return ScheduleSettings;
            }
        }

        /// <summary>
        /// Appends the new step at the end of the in-memory list and returns a wrapper over that
        /// same configuration; SaveConfiguration still requires connections and object types to be
        /// set on it.
        /// </summary>
        public QcProvisionWorkflowStep CreateProvisionWorkflowStep()
        {
            WorkflowStep workflowStepConfig = new WorkflowStep();
            workflowStepConfig.StepSyncSettings = SyncSettingsFactory.CreateProvisionSyncSettings();

            workflowConfig.Steps.Add(workflowStepConfig);

            return new QcProvisionWorkflowStep(qcService, workflowStepConfig);
        }

        IQcProvisionWorkflowStep IQcWorkflow.CreateProvisionWorkflowStep()
        {
            return CreateProvisionWorkflowStep();
        }

        /// <summary>
        /// Same pattern as CreateProvisionWorkflowStep, using update sync settings.
        /// </summary>
        public QcUpdateWorkflowStep CreateUpdateWorkflowStep()
        {
            WorkflowStep workflowStepConfig = new WorkflowStep();
            workflowStepConfig.StepSyncSettings = SyncSettingsFactory.CreateUpdateSyncSettings();

            workflowConfig.Steps.Add(workflowStepConfig);

            return new QcUpdateWorkflowStep(qcService, workflowStepConfig);
        }

        IQcUpdateWorkflowStep IQcWorkflow.CreateUpdateWorkflowStep()
        {
            return CreateUpdateWorkflowStep();
        }

        public QcDeprovisionWorkflowStep CreateDeprovisionWorkflowStep()
        {
            WorkflowStep workflowStepConfig = new WorkflowStep();
            workflowStepConfig.StepSyncSettings = SyncSettingsFactory.CreateDeprovisionSyncSettings();

            workflowConfig.Steps.Add(workflowStepConfig);

            return new QcDeprovisionWorkflowStep(qcService, workflowStepConfig);
        }

        IQcDeprovisionWorkflowStep IQcWorkflow.CreateDeprovisionWorkflowStep()
        {
            return CreateDeprovisionWorkflowStep();
        }

        /// <summary>
        /// Removes by position in the list; the overload below removes by step id. Both change only
        /// the in-memory list.
        /// </summary>
        public void DeleteWorkflowStep(int stepIndex)
        {
            workflowConfig.Steps.RemoveAt(stepIndex);
        }

        public void DeleteWorkflowStep(Guid stepId)
        {
            workflowConfig.Steps.Remove(stepId);
        }

        /// <summary>
        /// Reordering is delegated to the step collection, and the indexes refer to the current
        /// order of workflowConfig.Steps.
        /// </summary>
        public void MoveStep(int stepIndex, int newStepIndex)
        {
            workflowConfig.Steps.MoveStep(stepIndex, newStepIndex);
        }

        public void MoveStepDown(int stepIndex)
        {
            workflowConfig.Steps.MoveStepDown(stepIndex);
        }

        public void MoveStepUp(int stepIndex)
        {
            workflowConfig.Steps.MoveStepUp(stepIndex);
        }

        /// <summary>
        /// Each call wraps the configuration afresh, so the result is never the same object as an
        /// earlier wrapper for that step.
        /// </summary>
        public QcWorkflowStep GetStep(Guid stepId)
        {
            return CreateWorkflowStep(workflowConfig.Steps[stepId]);
        }

        IQcWorkflowStep IQcWorkflow.GetStep(Guid stepId)
        {
            return GetStep(stepId);
        }

        public QcWorkflowStep GetStep(int stepIndex)
        {
            return CreateWorkflowStep(workflowConfig.Steps[stepIndex]);
        }

        IQcWorkflowStep IQcWorkflow.GetStep(int stepIndex)
        {
            return GetStep(stepIndex);
        }

        /// <summary>
        /// The true flag is the only difference from TestRun, and null is passed when no filter
        /// list is given. The returned run id is what StopRun and CommitRun take.
        /// </summary>
        public long Run()
        {
            return qcService.QcServiceClient.StartWorkflowRun(workflowConfig.Id, null, true);
        }

        public long Run(IList<Guid> filter)
        {
            return qcService.QcServiceClient.StartWorkflowRun(workflowConfig.Id, filter, true);
        }

        /// <summary>
        /// The same call as Run, with false as the last argument.
        /// </summary>
        public long TestRun()
        {
            return qcService.QcServiceClient.StartWorkflowRun(workflowConfig.Id, null, false);
        }

        public long TestRun(IList<Guid> filter)
        {
            return qcService.QcServiceClient.StartWorkflowRun(workflowConfig.Id, filter, false);
        }

        public void StopRun(long runId)
        {
            qcService.QcServiceClient.StopWorkflowRun(runId);
        }

        /// <summary>
        /// Takes a run id returned by Run or TestRun. QcWorkflowEventArgs reports
        /// ReadyToCommitChanges for a finished run in test mode.
        /// </summary>
        public void CommitRun(long runId)
        {
            qcService.QcServiceClient.CommitWorkflowRun(runId);
        }

        /// <summary>
        /// Steps are checked in list order. The first missing value throws before SaveWorkflow
        /// runs, but linked pairs already saved for earlier steps in the loop stay saved.
        /// </summary>
        public void SaveConfiguration()
        {
            foreach (WorkflowStep step in workflowConfig.Steps)
            {
                if (step.SourceConnectionId == Guid.Empty)
                {
                    // The messages report step.OrderInWorkflow, not the loop position.
                    throw new InvalidOperationException(string.Format("SourceConnectionId is not specified. Step index: {0}",
                        step.OrderInWorkflow));
                }
                if (step.TargetConnectionId == Guid.Empty)
                {
                    throw new InvalidOperationException(string.Format("TargetConnectionId is not specified. Step index: {0}",
                        step.OrderInWorkflow));
                }
                if (string.IsNullOrEmpty(step.SourceObjectType))
                {
                    throw new InvalidOperationException(string.Format("SourceObjectType is not specified. Step index: {0}",
                        step.OrderInWorkflow));
                }
                if (string.IsNullOrEmpty(step.TargetObjectType))
                {
                    throw new InvalidOperationException(string.Format("TargetObjectType is not specified. Step index: {0}",
                        step.OrderInWorkflow));
                }
                // Only steps without a linked object-types pair get one; a step that already has
                // an id keeps it and causes no service calls here.
                if (step.LinkedObjectTypesPairId == Guid.Empty)
                {
                    // Fetched again for each step that needs a pair, so each lookup sees the pair
                    // list as the service returns it at that point.
                    LinkedConnectionsPair[] existingPairs = qcService.QcServiceClient.EnumerateLinkedConnectionsPairs();
                    bool result;
                    LinkedConnectionsPair linkedConnectionsPair = LinkedConnectionsPairUtils.GetExistingOrCreateNewItem(existingPairs,
                        step.SourceConnectionId, step.TargetConnectionId, out result);
                    // The same result variable is overwritten here, so only this lookup's flag
                    // decides whether the connections pair is saved below.
                    LinkedObjectTypesPair objectTypesPair = linkedConnectionsPair.LinkedObjectTypePairs.GetExistingOrCreateNewItem(step.SourceConnectionId,
                        step.TargetConnectionId, step.SourceObjectType, step.TargetObjectType, out result);
                    if (result)
                    {
                        qcService.QcServiceClient.SaveLinkedConnectionsPair(linkedConnectionsPair);
                    }
                    // Both ids are set on the step before SaveWorkflow sends the whole
                    // configuration.
                    step.LinkedConnectionsPairId = objectTypesPair.LinkedConnectionsPairId;
                    step.LinkedObjectTypesPairId = objectTypesPair.Id;
                }
            }

            qcService.QcServiceClient.SaveWorkflow(workflowConfig);

            // Skipped when ScheduleSettings was never read; otherwise the schedule is built for
            // this workflow's Id and saved after the workflow.
            if (qcScheduleSettings != null)
            {
                qcService.QcServiceClient.SaveWorkflowSchedule(qcScheduleSettings.GetWorkflowScheduleConfiguration(Id));
            }
        }

        /// <summary>
        /// Dispatches on the step's sync-settings type; null settings, or any type other than
        /// Provision, Update or Deprovision, throws InvalidOperationException without a message.
        /// </summary>
        private QcWorkflowStep CreateWorkflowStep(WorkflowStep workflowStepConfig)
        {
            if (workflowStepConfig.StepSyncSettings == null)
            {
                throw new InvalidOperationException();
            }

            switch (workflowStepConfig.StepSyncSettings.Type)
            {

                case SyncSettingsType.Provision:
                    {
                        return new QcProvisionWorkflowStep(qcService, workflowStepConfig);
                    }

                case SyncSettingsType.Update:
                    {
                        return new QcUpdateWorkflowStep(qcService, workflowStepConfig);
                    }

                case SyncSettingsType.Deprovision:
                    {
                        return new QcDeprovisionWorkflowStep(qcService, workflowStepConfig);
                    }

                default:
                    {
                        throw new InvalidOperationException();
                    }
            }
        }
    }
}
