using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Details of an object that a workflow step run or a mapping run logged information about:
    /// the object's properties as the run read them.
    /// </summary>
    internal class RunHistoryInfoDetailsDialogFactory : IDetailsDialogFactory<SystemEntry>
    {
        private readonly ObjectsCounterDescriptor counterDescriptor;
        private readonly ISyncRunConfiguration runConfig;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryInfoDetailsDialogFactory(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig, IRefAttrValuesProvider refAttrValuesProvider, IQcSyncHistory syncHistory)
            : this(counterDescriptor, runConfig, refAttrValuesProvider)
        {
        }

        public RunHistoryInfoDetailsDialogFactory(long mappingRunId, ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig, IRefAttrValuesProvider refAttrValuesProvider, IQcSyncHistory syncHistory)
            : this(counterDescriptor, runConfig, refAttrValuesProvider)
        {
        }

        private RunHistoryInfoDetailsDialogFactory(ObjectsCounterDescriptor counterDescriptor, ISyncRunConfiguration runConfig, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.counterDescriptor = counterDescriptor;
            this.runConfig = runConfig;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<SystemEntry> selectedItem)
        {
            var connection = runConfig.Connection(counterDescriptor.ConnectionId);
            var objectType = runConfig.LinkedTypesPairConfiguration.ObjectType[connection.Id];
            var entry = selectedItem.SourceItem;
            var refAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(connection.Id, entry);
            var parent = refAttrValuesProvider.GetLoadedParent(connection.Id, entry);
            var view = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(
                    PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, connection.Id, objectType), parent),
                entry, refAttributes, parent);

            return new RunHistoryObjectPropertiesDialog(view, refAttrValuesProvider)
            {
                PageTitle = string.Format("Object in: {0}", connection.Name),
                Description = "Object properties as the run read them.",
                ObjectDescription = string.Format("{0} object", connection.Name),
                ConnectionId = connection.Id,
                ConnectorId = connection.ConnectorId
            };
        }
    }
}
