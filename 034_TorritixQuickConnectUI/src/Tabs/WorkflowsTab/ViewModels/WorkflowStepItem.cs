using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.Tabs.WorkflowsTab.ViewModels
{
    /// <summary>
    /// Class used to store information on the WorkflowStep and QcConnectorInfo for SourceConnection and TargetConnection 
    /// Following is the bindings created with reference to this property
    /// QcStepDescription
    /// QcConnectorGroups.Connections
    /// QcConnectorGroups.Groups.KeyDescription
    /// </summary>
    public class WorkflowStepItem : Torritix.QuickConnect.UI.UICommon.MVVMCommon.Notifier
    {
        #region Public properties
        /// <summary>
        /// The WorkflowStep object for view
        /// </summary>
        public WorkflowStep WorkflowStep
        {
            // The setter sends a change notice for the new step, but the connection ids and
            // connector info filled in the constructor are not refreshed.
            get
            {
                return _workflowStep;
            }
            set
            {
                _workflowStep = value;
                NotifyWorkflowStep();
            }
        }

        /// <summary>
        /// QuickConnect information for the source connector
        /// </summary>
        public QcConnectorInfo SourceConnInfo
        {
            get { return _sourceConnInfo; }
        }

        /// <summary>
        /// QuickConnect information for the target connector
        /// </summary>
        public QcConnectorInfo TargetConnInfo
        {
            get { return _targetConnInfo; }
        }

        /// <summary>
        /// Source connection id for the workflowStep
        /// </summary>
        public Guid SourceConnectionId
        {
            get { return _sourceConnectionId; }
        }

        /// <summary>
        /// Target connection id for the workflowStep
        /// </summary>
        public Guid TargetConnectionId
        {
            get { return _targetConnectionId; }
        }

        #endregion


        /// <summary>
        /// Constructor for the EntryStep/Runstep item
        /// </summary>
        /// <param name="workflowStep">WorkflowStep in question</param>
        public WorkflowStepItem(WorkflowStep workflowStep)
        {
            _workflowStep = workflowStep;
            // The connector lookup runs once here, so bindings read cached values and do not
            // search the configuration again.
            FillConnectionsInformation();
        }

        /// <summary>
        /// Finds the Connector info base on source and target endpoints of Workflow Step
        /// Need to do for the performance
        /// </summary>
        private void FillConnectionsInformation()
        {
            string connectorId = null;

            //Finds the Source connection information
            if (LocalConfiguration.Connections.Contains(_workflowStep.SourceConnectionId))
            {
                _sourceConnectionId = _workflowStep.SourceConnectionId;
                // Connection id leads to connector id, which leads to connector info: two lookups
                // for each endpoint.
                connectorId = LocalConfiguration.Connections[_sourceConnectionId].ConnectorId;
                _sourceConnInfo = LocalConfiguration.GetConnector(connectorId);
            }

            //Finds the Target connection information
            if (LocalConfiguration.Connections.Contains(_workflowStep.TargetConnectionId))
            {
                _targetConnectionId = _workflowStep.TargetConnectionId;
                connectorId = LocalConfiguration.Connections[_targetConnectionId].ConnectorId;
                _targetConnInfo = LocalConfiguration.GetConnector(connectorId);
            }
        }

        /// <summary>
        /// Notify the WorkflowStep property for binding and view to refresh
        /// </summary>
        public void NotifyWorkflowStep()
        {
            Notify("WorkflowStep");
        }

        /// <summary>
        /// Returns the Name of the WorkflowStep. Required for UI Display logic.
        /// If we do not overwrite the ToString() method it will return a instance name which is not accurate
        /// </summary>
        /// <returns>Name of the WorkflowStep</returns>
        public override string ToString()
        {
            // Throws if WorkflowStep is null, because the list display calls ToString.
            return WorkflowStep.Name;
        }

        #region Members
        private WorkflowStep _workflowStep;
        private QcConnectorInfo _sourceConnInfo;
        private QcConnectorInfo _targetConnInfo;

        private Guid _sourceConnectionId;
        private Guid _targetConnectionId;

        #endregion
    }
}
