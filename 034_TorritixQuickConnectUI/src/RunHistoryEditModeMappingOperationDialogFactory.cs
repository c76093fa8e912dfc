/*
 * Builds the edit-mode details dialog for one mapping operation in a run's history, showing the
 * two mapped objects side by side with an undo action. The left side is the connection named by
 * the counter descriptor, and the right side is the other connection of the linked types pair.
 * Each side gets a view built from its property descriptors plus a parent descriptor, with
 * reference attributes and parent loaded through the shared provider. The undo handler is only
 * built here and runs when the dialog invokes it, sending the selected operation and the stored
 * run id to the service client.
 */
using System;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryEditModeMappingOperationDialogFactory : IDetailsDialogFactory<IMappingOperation>
    {
        /// <summary>
        /// Run id sent along with the operation when undo is passed to the service client.
        /// </summary>
        private readonly long mappingRunId;
        private readonly IMappingRunConfiguration runConfig;
        /// <summary>
        /// Its ConnectionId picks which connection of the pair is shown on the left.
        /// </summary>
        private readonly ObjectsCounterDescriptor counterDescriptor;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryEditModeMappingOperationDialogFactory(long mappingRunId, IMappingRunConfiguration runConfig, ObjectsCounterDescriptor counterDescriptor, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.mappingRunId = mappingRunId;
            this.runConfig = runConfig;
            this.counterDescriptor = counterDescriptor;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IMappingOperation> selectedItem)
        {
            var leftConnection = runConfig.Connection(counterDescriptor.ConnectionId);
            var leftObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[leftConnection.Id];
            // The operation's Object is indexed by connection id, so each side reads its own entry
            // from the same selected operation.
            var leftSystemEntry = selectedItem.SourceItem.Object[leftConnection.Id];
            var leftPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, leftConnection.Id, leftObjectType);
            var leftRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(leftConnection.Id, leftSystemEntry);
            var leftParent = refAttrValuesProvider.GetLoadedParent(leftConnection.Id, leftSystemEntry);
            var leftItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(leftPropertyDescriptors, leftParent),
                leftSystemEntry, leftRefAttributes, leftParent);

            // Picks the other connection of the pair: with Connection1Id A and Connection2Id B, a
            // left id of A gives B and a left id of B gives A; any other left id also gives A.
            var rightConnection = runConfig.LinkedTypesPairConfiguration.Connection1Id == leftConnection.Id ?
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection2Id) :
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection1Id);
            var rightObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[rightConnection.Id];
            var rightSystemEntry = selectedItem.SourceItem.Object[rightConnection.Id];
            var rightPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, rightConnection.Id, rightObjectType);
            var rightRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(rightConnection.Id, rightSystemEntry);
            var rightParent = refAttrValuesProvider.GetLoadedParent(rightConnection.Id, rightSystemEntry);
            var rightItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(rightPropertyDescriptors, rightParent),
                rightSystemEntry, rightRefAttributes, rightParent);

            // define undo execute handler
            Action OnUndoExecute = () =>
                {
                    // Read when the handler runs, not when the dialog is built, so the operation
                    // sent is the selected item's source at that moment.
                    IMappingOperation mappingOperation = selectedItem.SourceItem;
                    LocalConfiguration.QcServiceClient.UndoMappingOperation(mappingRunId, mappingOperation);
                };

            // Descriptions append " object" to each connection name, so a connection named Sales
            // shows "Sales object".
            var dialog = new RunHistoryEditModeMappingOperationDialog(leftItemWithView, rightItemWithView, refAttrValuesProvider, OnUndoExecute)
            {
                LeftDescription = string.Format("{0} object", leftConnection.Name),
                LeftConnectionId = leftConnection.Id, LeftConnectorId = leftConnection.ConnectorId,
                RightDescription = string.Format("{0} object", rightConnection.Name),
                RightConnectionId = rightConnection.Id, RightConnectorId = rightConnection.ConnectorId,
            };

            return dialog;
        }
    }
}
