using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Details of an operation of a workflow step run, or of its result: the operation's source
    /// and target objects, and the error when it failed.
    /// </summary>
    internal class RunHistoryWorkflowStepOperationDialogFactory : IDetailsDialogFactory<IOperation>, IDetailsDialogFactory<IOperationResult>
    {
        private readonly IWorkflowStepRunConfiguration runConfig;
        private readonly OperationsCounterDescriptor counterDescriptor;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryWorkflowStepOperationDialogFactory(IWorkflowStepRunConfiguration runConfig, OperationsCounterDescriptor counterDescriptor, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.runConfig = runConfig;
            this.counterDescriptor = counterDescriptor;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IOperation> selectedItem)
        {
            return CreateDialog(selectedItem.SourceItem, null);
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IOperationResult> selectedItem)
        {
            var result = selectedItem.SourceItem;
            return CreateDialog(result.Operation, result.IsFailed ? result.ErrorMessage ?? string.Empty : null);
        }

        /// <summary>
        /// A null error message gives the plain operation view.
        /// </summary>
        private DialogPage CreateDialog(IOperation op, string errorMessage)
        {
            var sourceView = CreateSideView(op, true);
            var targetView = CreateSideView(op, false);
            var sourceConnection = runConfig.SourceConnection;
            var targetConnection = runConfig.TargetConnection;

            var dialog = errorMessage == null
                ? new RunHistoryOperationDialog(sourceView, targetView, refAttrValuesProvider)
                : new RunHistoryOperationErrorDialog(sourceView, targetView, refAttrValuesProvider) { ErrorMessage = errorMessage };

            dialog.PageTitle = string.Format(errorMessage == null ? "Operation in: {0}" : "Operation Error in: {0}", targetConnection.Name);
            dialog.Description = string.Format("{0} operation of step {1}.", op.Type, runConfig.StepConfig.Name);
            dialog.SourceDescription = string.Format("Source object in: {0}", sourceConnection.Name);
            dialog.SourceConnectionId = op.SourceConnectionId;
            dialog.SourceConnectorId = sourceConnection.ConnectorId;
            dialog.TargetDescription = string.Format("{0} object", targetConnection.Name);
            dialog.TargetConnectionId = op.TargetConnectionId;
            dialog.TargetConnectorId = targetConnection.ConnectorId;
            return dialog;
        }

        private IItemWithView<IOperation> CreateSideView(IOperation op, bool isSourceSide)
        {
            var connectionId = isSourceSide ? op.SourceConnectionId : op.TargetConnectionId;
            var entry = isSourceSide ? op.SourceObject : op.TargetObject;
            var request = isSourceSide ? op.BackSyncRequest : op.OperationRequest;
            var loadedReferenceAttributes = entry != null ? refAttrValuesProvider.GetLoadedReferenceAttributes(connectionId, entry) : null;
            var loadedParent = entry != null ? refAttrValuesProvider.GetLoadedParent(connectionId, entry) : null;
            var descriptors = PropertyDescriptorsFactory.AddNestedOperationsPropertyDescriptor(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(
                    PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(runConfig, isSourceSide),
                    loadedParent),
                request);

            return isSourceSide
                ? ItemWithViewFactory.CreateOperationSourceSideView(descriptors, op, loadedReferenceAttributes, loadedParent)
                : ItemWithViewFactory.CreateOperationTargetSideView(descriptors, op, loadedReferenceAttributes, loadedParent);
        }
    }
}
