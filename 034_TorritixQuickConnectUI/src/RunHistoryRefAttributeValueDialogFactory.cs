/*
 * Builds the properties dialog for a referenced object picked in the run history. It finds the
 * connection for the constructor's id in the run configuration, asks the shared provider for the
 * object's loaded reference attributes and parent, and wraps the entry with parent-aware
 * descriptors into a view. The dialog is captioned with the connection's name.
 */
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryRefAttributeValueDialogFactory : IDetailsDialogFactory<SystemEntry>
    {
        private readonly ISyncRunConfiguration runConfig;
        private readonly Guid connectionId;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryRefAttributeValueDialogFactory(ISyncRunConfiguration runConfig, Guid connectionId, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.runConfig = runConfig;
            this.connectionId = connectionId;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }
        
        public ContentControl CreateDetailsDialog(IItemWithView<SystemEntry> selectedItem)
        {
            // The connection's Id, name and connector id are all read below.
            Connection connection = runConfig.Connection(connectionId);

            IList<QcPropertyDescriptor> propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(selectedItem.SourceItem);
            // The same provider is also handed to the dialog, so further reference values there
            // resolve the same way.
            QcAttributeNameCollection loadedReferenceAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(connection.Id, selectedItem.SourceItem);
            SystemEntry parent = refAttrValuesProvider.GetLoadedParent(connection.Id, selectedItem.SourceItem);
            IItemWithView<SystemEntry> systemEntryView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(propertyDescriptors, parent),
                selectedItem.SourceItem,
                loadedReferenceAttributes, parent);

            var dialog = new RunHistoryObjectPropertiesDialog(systemEntryView, refAttrValuesProvider)
            {
                PageTitle = string.Format("Object in: {0}", connection.Name),
                Description = "Object properties.",
                ObjectDescription = string.Format("{0} object", connection.Name),
                ConnectionId = connection.Id,
                ConnectorId = connection.ConnectorId
            };

            return dialog;
        }
    }
}
