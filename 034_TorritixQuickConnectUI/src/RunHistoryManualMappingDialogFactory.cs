/*
 * Builds the manual mapping dialog for one object from a run's history: the selected entry is
 * shown on the left, and the user searches the other connection of the linked pair for an object
 * to map it with. Two callbacks given to the dialog share one captured local. The search callback
 * opens a search list over that connection's objects-to-map counter and, on a confirmed pick,
 * stores the picked entry and returns its view. The save callback builds a manual mapping
 * operation from the left entry and that stored entry and sends it with the run id to the service
 * client, so save needs a successful search first.
 */
using System;
using System.Windows.Controls;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;

namespace Torritix.QuickConnect.UI
{
    internal class RunHistoryManualMappingDialogFactory : IDetailsDialogFactory<SystemEntry>
    {
        /// <summary>
        /// Used both to build the search list and when saving the manual mapping.
        /// </summary>
        private readonly long mappingRunId;
        private readonly IMappingRunConfiguration runConfig;
        private readonly ObjectsCounterDescriptor counterDescriptor;
        private readonly IRefAttrValuesProvider refAttrValuesProvider;

        public RunHistoryManualMappingDialogFactory(long mappingRunId, IMappingRunConfiguration runConfig, ObjectsCounterDescriptor counterDescriptor, IRefAttrValuesProvider refAttrValuesProvider)
        {
            this.mappingRunId = mappingRunId;
            this.runConfig = runConfig;
            this.counterDescriptor = counterDescriptor;
            this.refAttrValuesProvider = refAttrValuesProvider;
        }

        public ContentControl CreateDetailsDialog(IItemWithView<SystemEntry> selectedItem)
        {
            var leftConnection = runConfig.Connection(counterDescriptor.ConnectionId);
            var leftObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[leftConnection.Id];
            var leftPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, leftConnection.Id, leftObjectType);
            // Here the selected item is itself the left entry, so reference attributes and parent
            // are loaded for it directly.
            var leftRefAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(leftConnection.Id, selectedItem.SourceItem);
            var leftParent = refAttrValuesProvider.GetLoadedParent(leftConnection.Id, selectedItem.SourceItem);
            var leftItemWithView = ItemWithViewFactory.CreateSystemEntryView(
                PropertyDescriptorsFactory.AddParentPropertyDescriptor(leftPropertyDescriptors, leftParent),
                selectedItem.SourceItem, leftRefAttributes, leftParent);

            // The right side is whichever of Connection1Id and Connection2Id the left connection
            // is not, falling back to Connection1 when the left id matches neither.
            var rightConnection = runConfig.LinkedTypesPairConfiguration.Connection1Id == leftConnection.Id ?
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection2Id) :
                runConfig.Connection(runConfig.LinkedTypesPairConfiguration.Connection1Id);
            var rightObjectType = runConfig.LinkedTypesPairConfiguration.ObjectType[rightConnection.Id];
            var rightPropertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, rightConnection.Id, rightObjectType);
            // The search covers the right connection's objects-to-map counter, built fresh rather
            // than reusing the left counter descriptor.
            var counterDescriptorToSearch = new ObjectsCounterDescriptor(QcCounterType.ObjectsToMap, rightConnection.Id);
            // Shared by both callbacks below; null until a search ends with a selected object, and
            // it keeps the last pick when a later search is cancelled.
            SystemEntry rightSystemEntryToMapWith = null;

            var dialog = new RunHistoryManualMappingDialog(leftItemWithView, refAttrValuesProvider,
                sender =>
                    {
                        // A new search list is created on each search, and the cast requires the
                        // search list factory to return a SelectObjectSearchList for these
                        // arguments.
                        var searchList = (SelectObjectSearchList)SearchListFactory.CreateSearchList(mappingRunId, runConfig, counterDescriptorToSearch, false);
                        searchList.Description = "To choose object, select it and click Select.";
                        QcAttributeNameCollection refAttributes;
                        SystemEntry parent;
                        // ShowDialog yields a nullable bool, so only an explicit true counts; a
                        // true result with nothing selected is treated like a cancel.
                        if (CommonDialog.ShowDialog(searchList, null) == true && searchList.SelectedObject != null)
                        {
                            rightSystemEntryToMapWith = searchList.SelectedObject.SourceItem;
                            refAttributes = refAttrValuesProvider.GetLoadedReferenceAttributes(rightConnection.Id, rightSystemEntryToMapWith);
                            parent = refAttrValuesProvider.GetLoadedParent(rightConnection.Id, rightSystemEntryToMapWith);
                            return ItemWithViewFactory.CreateSystemEntryView(
                                PropertyDescriptorsFactory.AddParentPropertyDescriptor(rightPropertyDescriptors, parent),
                                rightSystemEntryToMapWith, refAttributes, parent);
                        }
                        // Returning null reports no new choice; the stored entry from an earlier
                        // search is not cleared.
                        return null;
                    },
                () =>
                {
                    // Saving before any successful search fails here rather than sending an
                    // operation with no target.
                    if (rightSystemEntryToMapWith == null)
                    {
                        throw new InvalidOperationException();
                    }
                    // The left connection and entry become the source, and the picked right entry
                    // becomes the target.
                    ManualMappingOperation mappingOperation = new ManualMappingOperation(leftConnection.Id, rightConnection.Id)
                        {
                            SourceObject = selectedItem.SourceItem,
                            TargetObject = rightSystemEntryToMapWith
                        };
                    LocalConfiguration.QcServiceClient.SaveManualMappingOperation(mappingRunId, mappingOperation);
                })
            {
                LeftDescription = string.Format("{0} object", leftConnection.Name),
                LeftConnectionId = leftConnection.Id, LeftConnectorId = leftConnection.ConnectorId,
                RightDescription = string.Format("{0} object", rightConnection.Name),
                RightConnectionId = rightConnection.Id, RightConnectorId = rightConnection.ConnectorId,
                SearchCaption = string.Format("Locate {0} object to map", rightConnection.Name),
            };

            return dialog;
        }
    }
}
