/*
 * Builds a read-only details dialog showing both objects of a mapping operation, reachable either
 * from an operation or from an operation result. Both public entry points unwrap to an
 * IMappingOperation and share one private builder. That builder resolves the left connection from
 * the counter descriptor and the right one as the other connection of the linked pair. It builds a
 * view for each side from its entry, its property descriptors plus a parent descriptor, and
 * provider-loaded reference attributes and parent. The page title and description are chosen from
 * the counter type, and the dialog gets no undo or save action.
 */
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Implements the dialog factory for two item types, so the same factory can serve lists of
    /// operations and lists of operation results.
    /// </summary>
    internal class RunHistoryMappingOperationDialogFactory : IDetailsDialogFactory<IMappingOperation>, IDetailsDialogFactory<IMappingOperationResult>
    {
        /// <summary>
        /// A sync run configuration here, so connections and the linked pair come from the sync run
        /// rather than a mapping run.
        /// </summary>
        private readonly ISyncRunConfiguration runConfig;
        private readonly ObjectsCounterDescriptor counterDescriptor;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryMappingOperationDialogFactory(ISyncRunConfiguration runConfig, ObjectsCounterDescriptor counterDescriptor, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.runConfig = runConfig;
            this.counterDescriptor = counterDescriptor;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IMappingOperation> selectedItem)
        {
            return CreateDetailsDialog(selectedItem.SourceItem);
        }

        public ContentControl CreateDetailsDialog(IItemWithView<IMappingOperationResult> selectedItem)
        {
            // A result carries its operation, so the dialog for a result shows the same pair as
            // the operation itself.
            return CreateDetailsDialog(selectedItem.SourceItem.Operation);
        }

        private ContentControl CreateDetailsDialog(IMappingOperation operation)
        {
            var leftConnection = runConfig.Connection(counterDescriptor.ConnectionId);
            var leftObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[leftConnection.Id];
            // Each side's entry is read from the operation by that side's connection id.
            var leftSystemEntry = operation.Object[leftConnection.Id];
            var leftPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, leftConnection.Id, leftObjectType);
            var leftRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(leftConnection.Id, leftSystemEntry);
            var leftParent = refAttrValuesProvider.GetLoadedParent(leftConnection.Id, leftSystemEntry);
            var leftItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(leftPropertyDescriptors, leftParent),
                leftSystemEntry, leftRefAttributes, leftParent);

            // With Connection1Id A and Connection2Id B, a left id of B makes A the right side, and
            // a left id of A makes B the right side.
            var rightConnection = runConfig.LinkedTypesPairConfiguration.Connection1Id == leftConnection.Id ?
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection2Id) :
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection1Id);
            var rightObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[rightConnection.Id];
            var rightSystemEntry = operation.Object[rightConnection.Id];
            var rightPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, rightConnection.Id, rightObjectType);
            var rightRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(rightConnection.Id, rightSystemEntry);
            var rightParent = refAttrValuesProvider.GetLoadedParent(rightConnection.Id, rightSystemEntry);
            var rightItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(rightPropertyDescriptors, rightParent),
                rightSystemEntry, rightRefAttributes, rightParent);

            // Title and description are computed while the dialog is built, so an unsupported
            // counter type throws before any dialog exists.
            var dialog = new RunHistoryMappingOperationDialog(leftItemWithView, rightItemWithView, refAttrValuesProvider)
                             {
                                 PageTitle = GetDialogTitle(), Description = GetDialogDescription(),
                                 LeftDescription = string.Format("{0} object", leftConnection.Name),
                                 LeftConnectionId = leftConnection.Id, LeftConnectorId = leftConnection.ConnectorId,
                                 RightDescription = string.Format("{0} object", rightConnection.Name),
                                 RightConnectionId = rightConnection.Id, RightConnectorId = rightConnection.ConnectorId,
                             };

            return dialog;
        }

        /// <summary>
        /// Only the four mapping counter types have a title; any other counter type throws
        /// InvalidOperationException, which limits this factory to those lists.
        /// </summary>
        private string GetDialogTitle()
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.MappedObjects:
                    return "Mapped Objects Pair";
                case QcCounterType.ObjectsToMap:
                    return "Objects Pair to Map";
                case QcCounterType.ObjectsToUnmap:
                    return "Objects Pair to Unmap";
                case QcCounterType.UnmappedObjects:
                    return "Unmapped Objects";
                default:
                    throw new System.InvalidOperationException();
            }
        }

        private string GetDialogDescription()
        {
            // Three mapping states share one hint about mapping rules, while unmapped objects get
            // a hint about the mapping procedure; the same four types are accepted as in the title
            // switch.
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.MappedObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    return "To change object mapping, update mapping rules.";
                case QcCounterType.UnmappedObjects:
                    return "To change mapping procedure, modify mapping rules.";
                default:
                    throw new System.InvalidOperationException();
            }
        }
    }
}
