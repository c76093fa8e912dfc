using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using IQcService = Torritix.QuickConnect.ServiceModel.Internal.IQcService;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    /// <summary>
    /// Implements configuration storage manager for configuration storage object of type <see cref="Workflow"/>.
    /// </summary>
    public class WorkflowsManager : ConfigurationManagerBase<Workflow, Guid>
    {
       
        /// <summary>
        /// Initializes a new instance of the WorkflowsManager class.
        /// </summary>
        /// <param name="client">Workflows service client.</param>
        public WorkflowsManager(IQcService client)
            : base(client)
        {
        }

        /// <summary>
        /// Overwrites Workflowstep of workflow that contains it.
        /// </summary>
        /// <param name="stepId">Id of workflowstep.</param>
        /// <param name="step">New value of step.</param>
        public void OverwriteWorkflowStep(Guid stepId, WorkflowStep step)
        {
            // The workflow is found through the new step's WorkflowId, so the replacement must
            // carry the same workflow id as the step it replaces.
            Guid workflowId = step.WorkflowId;
            WorkflowStep oldStep = base[workflowId].Steps[stepId];
            // Remove followed by Insert at the captured index keeps the step in place; a step at
            // index 2 of 5 stays at index 2.
            int index = base[workflowId].Steps.IndexOf(oldStep);
            base[workflowId].Steps.Remove(oldStep);
            base[workflowId].Steps.Insert(index, step);

            // Only the UI is refreshed here; SetItemData is not called, unlike SaveWorkflowStep.
            RefreshUI();
        }

        /// <summary>
        /// Saves WorkflowStep incapsulated workflow.
        /// </summary>
        /// <param name="step"><see cref="WorkflowStep"/> to be saved.</param>
        public void SaveWorkflowStep(WorkflowStep step)
        {
            Workflow workflow;
            // A step whose workflow is not in storage is ignored without error.
            if (TryGetValue(step.WorkflowId, out workflow))
            {
                // Steps is indexed by position here, so OrderInWorkflow must be a valid index
                // among the existing steps.
                workflow.Steps[step.OrderInWorkflow] = step;
                SetItemData(workflow);
            }
        }

        /// <summary>
        /// Deletes workflow.
        /// </summary>
        /// <param name="worflow">Workflow to delete.</param>
        /// <param name="toNotifyChange">Determines if data changed notification is required.</param>
        /// <exception cref="InvalidOperationException">Client is not set or Workflow is missing in storage.</exception>
        public override void DeleteItem(Workflow worflow, bool toNotifyChange = true)
        {
            DeleteItem(worflow.Id, toNotifyChange);
        }

        /// <summary>
        /// Deletes workflow object.
        /// </summary>
        /// <param name="worflowId">Id of workflow to delete.</param>
        /// <param name="toNotifyChange">Determines if data changed notification is required.</param>
        /// <exception cref="InvalidOperationException">Client is not set or Workflow is missing in storage.</exception> 
        public override void DeleteItem(Guid worflowId, bool toNotifyChange = true)
        {
            // Nothing happens when the manager is not initialized.
            if (IsInitialized)
            {
                // The service delete runs first. If it throws, the workflow stays in local storage
                // and no refresh happens.
                Client.DeleteWorkflow(worflowId);

                Remove(worflowId);

                if (toNotifyChange)
                {
                    RefreshUI();
                }
            }
        }

        /// <summary>
        /// Loads all Workflows stored to object collection of this storage.
        /// </summary>
        /// <exception cref="InvalidOperationException">Client is not set or API call failed.</exception>
        public override void LoadItems()
        {
            if (IsInitialized)
            {
                // Storage is cleared before the service call, so a failing EnumerateWorkflows
                // leaves it empty.
                Clear();

                Workflow[] workflows = Client.EnumerateWorkflows();
                foreach (Workflow workflow in workflows)
                {
                    Add(workflow);
                }

                RefreshUI();
            }
        }

        /// <summary>
        /// Saves the Workflow via service client.
        /// </summary>
        /// <param name="worflow">Workflow to save.</param>
        /// <exception cref="InvalidOperationException">Client is not set.</exception>
        /// <exception cref="ConfigurationManagerException">Service client reported failure.</exception>
        protected override void SaveItem(Workflow worflow)
        {
            try
            {
                Client.SaveWorkflow(worflow);
            }
            catch (System.ServiceModel.CommunicationException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.ErrorException("Error saving workflow", e);
                throw;
            }
        }

        /// <summary>
        /// Gets key value for workflow.
        /// </summary>
        /// <param name="item">One of storage objects.</param>
        /// <returns>Key value from property <see cref="Workflow.Id"/>.</returns>
        protected override Guid GetKeyForItem(Workflow item)
        {
            return item.Id;
        }
    }
}
