using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// Workflow item
    /// </summary>
    public class WorkflowItem : Notifier
    {
        /// <summary>
        /// One workflow in the list with its current run state and last run date.
        /// </summary>
        private Workflow _workflow;
        private WorkflowState _workflowRunState;
        private readonly WorkflowPageViewModel _workflowPageViewModel;
        private DateTime? _lastRunDate = null;

        // Constructor
        public WorkflowItem(Workflow workflow)
        {
            _workflow = workflow;
            // The page view model is created once and keeps a reference back to this item, so it
            // lives as long as the item.
            _workflowPageViewModel = new WorkflowPageViewModel(this);
        }

        /// <summary>
        /// workflow
        /// </summary>
        public Workflow Workflow
        {
            get { return _workflow; }
            set
            {
                // The setter notifies even when the same object is assigned again, so the page
                // refreshes too.
                _workflow = value;
                NotifyWorkflow();
            }
        }

        /// <summary>
        /// WorkflowRunState
        /// </summary>
        public WorkflowState WorkflowRunState
        {
            get { return _workflowRunState; }
            set
            {
                _workflowRunState = value;
                Notify("WorkflowRunState");
            }
        }

        /// <summary>
        /// LastRunDate
        /// </summary>
        public DateTime? LastRunDate
        {
            get { return _lastRunDate; }
            set
            {
                _lastRunDate = value;
                Notify("LastRunDate");
            }
        }

        /// <summary>
        /// PageView
        /// </summary>
        public WorkflowPageViewModel PageViewModel
        {
            get { return _workflowPageViewModel; }
        }

        /// <summary>
        /// Called when workflow changed. called from Workflow viewmodel
        /// </summary>
        public void NotifyWorkflow()
        {
            // Both notifications are needed: the list binding sees the new object and the page
            // view model refreshes its own view of it.
            Notify("Workflow");                 // might be new object
            _workflowPageViewModel.NotifyWorkflow();      // might have a new workflow object
        }

        /// <summary>
        /// Called if the status pushed for workflow item from web service
        /// </summary>
        /// <param name="args">Status event arguments with desired parameters</param>
        public void OnWorkflowStatusChanged(WorkflowStatusEventArgs args)
        {
            // Status updates are handed to the page view model; this item's run state and last run
            // date are not changed here.
            _workflowPageViewModel.OnWorklowStatusChanged(args);
        }
        /// <summary>
        /// String representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns null when there is no workflow, so the list shows an empty entry.
            return _workflow == null ? null : _workflow.Name;
        }
    }
}
