/*
 * Builds the details dialog for an operation result selected in the run history. For a
 * workflow-step operation it loads the step-run configuration from sync history and takes the
 * reference-attribute provider, property descriptors and both connections from it. For other
 * operations it resolves the source connection from local configuration and uses the constructor's
 * connection and connector info for the target side. Both paths then build a source-side and a
 * target-side view, and the result's failure flag picks a success or error dialog whose title and
 * description depend on the operation type.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UI.UICommon;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryByQueryOperationDialogFactory : IDetailsDialogFactory<IOperationResult>
    {
        /// <summary>
        /// The target connection and its connector info serve only operations outside a workflow
        /// step; the history is also queried for step-run configurations.
        /// </summary>
        private readonly IQcSyncHistory syncHistoryReader;
        private readonly Connection targetConnection;
        private readonly QcConnectorInfo targetConnectorConfig;

        public RunHistoryByQueryOperationDialogFactory(IQcSyncHistory syncHistoryReader, Connection targetConnection, QcConnectorInfo targetConnectorConfig)
        {
            this.syncHistoryReader = syncHistoryReader;
            this.targetConnection = targetConnection;
            this.targetConnectorConfig = targetConnectorConfig;
        }

        /// <summary>
        /// Returns null when a workflow-step operation has no stored step-run configuration, so
        /// callers must handle getting no dialog.
        /// </summary>
        public System.Windows.Controls.ContentControl CreateDetailsDialog(IItemWithView<IOperationResult> selectedItem)
        {
            IOperationResult opResult = selectedItem.SourceItem;
            IOperation op = opResult.Operation;
            SystemEntry sourceEntry = op.SourceObject;
            SystemEntry targetEntry = op.TargetObject;
            // we need to respect connection context in case of cross connector sync workflow
            IRefAttrValuesProvider refAttrValuesProvider = null;
            IList<QcPropertyDescriptor> sourcePropertyDescriptors = null;
            IList<QcPropertyDescriptor> targetPropertyDescriptors = null;
            Connection sourceConnection = null;
            // Begins as the constructor's connection and is replaced by the step-run
            // configuration's target on the workflow path; the dialogs use this local, not the
            // field.
            Connection temporaryTargetConnection = targetConnection;

            // The as-cast gives null for other result types, so only SyncHistoryOperation
            // instances flagged as workflow-step operations take this branch.
            if (opResult is SyncHistoryOperation && (opResult as SyncHistoryOperation).IsWorkflowStepOperation)
            {
                SyncHistoryOperation op2 = opResult as SyncHistoryOperation;
                long rid, sid;
                rid = op2.WorkflowRunId;
                sid = op2.WorkflowStepRunId;
                IWorkflowStepRunConfiguration workflowStepRunConfig = syncHistoryReader.GetWorkflowStepRunConfiguration(rid, sid);
                if (workflowStepRunConfig != null)
                {
                    refAttrValuesProvider = new WorkflowStepRunRefAttrValuesProvider(rid, sid, workflowStepRunConfig, syncHistoryReader);
                    // Both lists come from the same configuration; only the flag differs, true
                    // feeding the source side and false the target side.
                    sourcePropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(workflowStepRunConfig, true);
                    targetPropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(workflowStepRunConfig, false);
                    sourceConnection = workflowStepRunConfig.SourceConnection;
                    temporaryTargetConnection = workflowStepRunConfig.TargetConnection;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // TryGetValue leaves sourceConnection null for an unknown id; then no connector
                // info is fetched and the dialogs fall back to generic source captions and an
                // empty connector id.
                LocalConfiguration.Connections.TryGetValue(op.SourceConnectionId, out sourceConnection);
                QcConnectorInfo sourceConnectorInfo = null;
                if (sourceConnection != null)
                {
                    sourceConnectorInfo = LocalConfiguration.GetConnector(sourceConnection.ConnectorId);
                }
                refAttrValuesProvider = new SingleObjectOperationRefAttrValuesProvider(syncHistoryReader, sourceConnection, targetConnection, sourceConnectorInfo, targetConnectorConfig);
                // Source descriptors pair the source entry with the back-sync request and target
                // descriptors pair the target entry with the operation request, matching the
                // request each side's nested-operations descriptor uses below.
                sourcePropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(sourceEntry, op.BackSyncRequest);
                targetPropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(targetEntry, op.OperationRequest);
            }

            // Either entry may be null; then no loaded attributes or parent are fetched and null
            // is passed to the view.
            QcAttributeNameCollection sourceEntryLoadedReferenceAttributes = sourceEntry != null ? refAttrValuesProvider.GetLoadedReferenceAttributes(op.SourceConnectionId, sourceEntry) : null;
            SystemEntry sourceEntryLoadedParent = sourceEntry != null ? refAttrValuesProvider.GetLoadedParent(op.SourceConnectionId, sourceEntry) : null;
            // Descriptors are layered: the parent descriptor is added from the loaded parent, then
            // the nested-operations descriptor from this side's request, and the result is wrapped
            // with the operation into the view.
            IItemWithView<IOperation> sourceSideView = ItemWithViewFactory.CreateOperationSourceSideView(
                PropertyDescriptorsFactory.AddNestedOperationsPropertyDescriptor(
                    PropertyDescriptorsFactory.AddParentPropertyDescriptor(
                        sourcePropertyDescriptors,
                        sourceEntryLoadedParent),
                    op.BackSyncRequest),
                op,
                sourceEntryLoadedReferenceAttributes,
                sourceEntryLoadedParent);

            QcAttributeNameCollection targetEntryLoadedReferenceAttributes = targetEntry != null ? refAttrValuesProvider.GetLoadedReferenceAttributes(op.TargetConnectionId, targetEntry) : null;
            SystemEntry targetEntryLoadedParent = targetEntry != null ? refAttrValuesProvider.GetLoadedParent(op.TargetConnectionId, targetEntry) : null;
            IItemWithView<IOperation> targetSideView = ItemWithViewFactory.CreateOperationTargetSideView(
                PropertyDescriptorsFactory.AddNestedOperationsPropertyDescriptor(
                    PropertyDescriptorsFactory.AddParentPropertyDescriptor(
                        targetPropertyDescriptors,
                        targetEntryLoadedParent),
                    op.OperationRequest),
                op,
                targetEntryLoadedReferenceAttributes,
                targetEntryLoadedParent);

            // Both dialogs receive the same views, provider and connections; only the failure
            // dialog also carries the error message.
            if (!opResult.IsFailed)
            {
                return CreateSuccessOperationDialog(sourceSideView, targetSideView, refAttrValuesProvider, sourceConnection, temporaryTargetConnection);
            }

            return CreateFailedOperationDialog(sourceSideView, targetSideView, refAttrValuesProvider, sourceConnection, temporaryTargetConnection, opResult.ErrorMessage);
        }

        /// <summary>
        /// A null source connection gives "Source object" and a null target gives "Connected system
        /// object". Example: a target named "Directory" gives "Directory object" and, for
        /// provisioning, the title "Object Provisioned into: Directory".
        /// </summary>
        private DialogPage CreateSuccessOperationDialog(IItemWithView<IOperation> sourceView, IItemWithView<IOperation> targetView, IRefAttrValuesProvider refAttrValuesProvider, Connection sourceConnection, Connection targetConnection)
        {
            IOperation op = sourceView.SourceItem;
            var dialog = new RunHistoryOperationDialog(sourceView, targetView, refAttrValuesProvider)
            {
                PageTitle = GetDialogTitle(op.Type, targetConnection, false),
                Description = GetDialogDescription(op.Type),

                SourceDescription = sourceConnection != null ? string.Format("Source object in: {0}", sourceConnection.Name) : "Source object",
                SourceConnectionId = op.SourceConnectionId,
                SourceConnectorId = sourceConnection != null ? sourceConnection.ConnectorId : string.Empty,

                TargetDescription = targetConnection != null ? string.Format("{0} object", targetConnection.Name) : "Connected system object",
                TargetConnectionId = op.TargetConnectionId,
                TargetConnectorId = targetConnection != null ? targetConnection.ConnectorId : string.Empty
            };

            return dialog;
        }

        /// <summary>
        /// Captions match the success dialog, with titles in their error form and the error message
        /// added.
        /// </summary>
        private DialogPage CreateFailedOperationDialog(IItemWithView<IOperation> sourceView, IItemWithView<IOperation> targetView, IRefAttrValuesProvider refAttrValuesProvider, Connection sourceConnection, Connection targetConnection, string errorMessage)
        {
            IOperation op = sourceView.SourceItem;

            var dialog = new RunHistoryOperationErrorDialog(sourceView, targetView, refAttrValuesProvider)
            {
                ErrorMessage = errorMessage,
                PageTitle = GetDialogTitle(op.Type, targetConnection, true),
                Description = GetDialogDescription(op.Type),

                SourceDescription = sourceConnection != null ? string.Format("Source object in: {0}", sourceConnection.Name) : "Source object",
                SourceConnectionId = op.SourceConnectionId,
                SourceConnectorId = sourceConnection != null ? sourceConnection.ConnectorId : string.Empty,

                TargetDescription = targetConnection != null ? string.Format("{0} object", targetConnection.Name) : "Connected system object",
                TargetConnectionId = op.TargetConnectionId,
                TargetConnectorId = targetConnection != null ? targetConnection.ConnectorId : string.Empty
            };

            return dialog;
        }

        /// <summary>
        /// The target name appears only in provisioning, update and deprovisioning titles; password
        /// synchronization ignores it. Any other type throws ArgumentOutOfRangeException out of
        /// CreateDetailsDialog.
        /// </summary>
        private string GetDialogTitle(OperationType opType, Connection targetConnection, bool isFailed)
        {
            switch (opType)
            {
                case OperationType.Provisioning:
                    if (!isFailed)
                    {
                        return targetConnection == null ? "Provisioned Object" : string.Format("Object Provisioned into: {0}", targetConnection.Name);
                    }

                    return targetConnection == null ? "Provisioning Error" : string.Format("Provisioning Error in: {0}", targetConnection.Name);
                case OperationType.Updating:
                    if (!isFailed)
                    {
                        return targetConnection == null ? "Updated Object" : string.Format("Object Updated into: {0}", targetConnection.Name);
                    }

                    return targetConnection == null ? "Update Error" : string.Format("Update Error in: {0}", targetConnection.Name);
                case OperationType.Deprovisioning:
                    if (!isFailed)
                    {
                        return targetConnection == null ? "Deprovisioned Object" : string.Format("Deprovisioned Object in: {0}", targetConnection.Name);
                    }

                    return targetConnection == null ? "Deprovisioning Error" : string.Format("Deprovisioning Error in: {0}", targetConnection.Name);
                case OperationType.PasswordSynchronization:
                    return isFailed ? "Password Synchronization Error" : "Password Synchronization";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Depends only on the operation type and throws for any type beyond the four handled.
        /// </summary>
        private string GetDialogDescription(OperationType opType)
        {
            switch (opType)
            {
                case OperationType.Provisioning:
                    return "To change provisioning procedure, modify provisioning rules.";
                case OperationType.Updating:
                    return "To change update procedure, modify update rules.";
                case OperationType.Deprovisioning:
                    return "To change deprovisioning procedure, modify deprovisioning rules.";
                case OperationType.PasswordSynchronization:
                    return "To change password synchronization procedure, modify password synchronization rules.";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
