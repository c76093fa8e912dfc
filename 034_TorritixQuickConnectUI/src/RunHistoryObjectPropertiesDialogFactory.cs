/*
 * Builds a details dialog for a single object on one connection of a sync run, with a hint text
 * chosen by the counter type. The connection comes from the counter descriptor. The view is built
 * from that connection's property descriptors plus a parent descriptor, with reference attributes
 * and parent loaded through the shared provider.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryObjectPropertiesDialogFactory : IDetailsDialogFactory<SystemEntry>
    {
        private readonly ISyncRunConfiguration runConfig;
        private readonly ObjectsCounterDescriptor counterDescriptor;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryObjectPropertiesDialogFactory(ISyncRunConfiguration runConfig, ObjectsCounterDescriptor counterDescriptor, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.runConfig = runConfig;
            this.counterDescriptor = counterDescriptor;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<SystemEntry> selectedItem)
        {
            var leftConnection = runConfig.Connection(counterDescriptor.ConnectionId);
            var leftObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[leftConnection.Id];
            // Passes the descriptor's connection id (the same id used to look up the connection
            // above) and the object type from the linked pair for that connection.
            var leftPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, counterDescriptor.ConnectionId, leftObjectType);
            var leftRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(leftConnection.Id, selectedItem.SourceItem);
            var leftParent = refAttrValuesProvider.GetLoadedParent(leftConnection.Id, selectedItem.SourceItem);
            var leftItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(leftPropertyDescriptors, leftParent),
                selectedItem.SourceItem, leftRefAttributes, leftParent);
            // The page title, object label and ids all come from the one connection; with a
            // connection named Sales the title reads "Object in: Sales".
            var dialog = new RunHistoryObjectPropertiesDialog(leftItemWithView, refAttrValuesProvider)
                             {
                                 PageTitle = string.Format("Object in: {0}", leftConnection.Name),
                                 Description = GetDialogDescription(),
                                 ObjectDescription = string.Format("{0} object", leftConnection.Name),
                                 ConnectionId = leftConnection.Id, ConnectorId = leftConnection.ConnectorId,
                             };

            return dialog;
        }

        /// <summary>
        /// Covers the four scope and mapping outcome counter types; any other type throws
        /// InvalidOperationException while the dialog is being created.
        /// </summary>
        private string GetDialogDescription()
        {
            switch(counterDescriptor.CounterType)
            {
                case QcCounterType.NotFilteredObjects:
                    return "To exclude this object from synchronization scope, update scope conditions.";
                case QcCounterType.FilteredObjects:
                    return "To include this object into synchronization scope, update scope conditions.";
                case QcCounterType.NotMappedObjects:
                    return "To map this object, change mapping rules.";
                case QcCounterType.AmbiguityObjects:
                    return "To resolve ambiguity, change mapping rules.";
                default:
                    throw new System.InvalidOperationException();
            }
        }
    }
}
