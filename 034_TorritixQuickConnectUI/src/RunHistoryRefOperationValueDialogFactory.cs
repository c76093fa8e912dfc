/*
 * Builds a details dialog for the value of a reference attribute operation, showing the connected
 * system object with a fixed title and fixed texts. Property descriptors come from the operation
 * value itself, while reference attributes and parent are loaded for the value's system entry on
 * the target connection.
 */
using System;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryRefOperationValueDialogFactory : IDetailsDialogFactory<IRefAttributeOperationValue>
    {
        private readonly Guid targetConnectionId;
        private readonly QcConnectorInfo targetConnectorConfig;
        /// <summary>
        /// May be null; the dialog then gets a null connector id while still receiving the target
        /// connection id.
        /// </summary>
        private readonly Connection targetConnection;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryRefOperationValueDialogFactory(Guid targetConnectionId, QcConnectorInfo targetConnectorConfig, Connection targetConnection, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.targetConnectionId = targetConnectionId;
            this.targetConnectorConfig = targetConnectorConfig;
            this.targetConnection = targetConnection;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IRefAttributeOperationValue> selectedItem)
        {
            // Unlike the other dialogs, descriptors here are built from the operation value, not
            // from a run configuration and object type.
            var propertyDescriptors = PropertyDescriptorsFactory.CreateReferenceOperationValuePropertyDescriptors(selectedItem.SourceItem);
            var refAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(targetConnectionId, selectedItem.SourceItem.ValueSystemEntry);
            var parent = refAttrValuesProvider.GetLoadedParent(targetConnectionId, selectedItem.SourceItem.ValueSystemEntry);
            var itemWithView = ItemWithViewFactory.CreateRefAttrOperationValueView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(propertyDescriptors, parent), selectedItem.SourceItem, refAttributes, parent);

            var dialog = new RunHistoryRefOperationValueDialog(itemWithView, refAttrValuesProvider)
            {
                PageTitle = "Object Properties",
                Description = "Object properties.",
                ValueDescription = "Connected system object",
                ConnectionId = targetConnectionId, ConnectorId = targetConnection == null ? null : targetConnection.ConnectorId,
            };

            return dialog;
        }
    }
}
