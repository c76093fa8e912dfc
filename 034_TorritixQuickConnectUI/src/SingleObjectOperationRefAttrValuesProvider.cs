/*
 * Supplies reference-attribute search lists and nested-operation dialogs for a view of one sync
 * operation between a source and a target connection. Lookups keyed by a system object return
 * empty or null results; only lookups keyed by an operation build anything. A connection id picks
 * which side's connector config and connection are used, and the provider passes itself along so
 * that the lists and dialogs it creates can call back into it. Nested operations open either
 * straight into a details dialog or into a search list whose rows open the same kind of dialog
 * through the nested factory.
 */
#region

using System;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

#endregion

namespace Torritix.QuickConnect.UI
{
    internal class SingleObjectOperationRefAttrValuesProvider : IRefAttrValuesProvider
    {
        /// <summary>
        /// Kept from construction; no member shown here reads it.
        /// </summary>
        readonly IQcSyncHistory syncHistoryReader;
        /// <summary>
        /// Either connection may be null; the dialog labels check for this and fall back to generic
        /// text.
        /// </summary>
        readonly Connection sourceConnection;
        readonly Connection targetConnection;
        readonly QcConnectorInfo sourceConnectorConfig;
        readonly QcConnectorInfo targetConnectorConfig;


        /// <summary>
        /// Stores its arguments as given, with no null checks.
        /// </summary>
        public SingleObjectOperationRefAttrValuesProvider(IQcSyncHistory syncHistoryReader,
            Connection sourceConnection, Connection targetConnection, QcConnectorInfo sourceConnectorConfig,
            QcConnectorInfo targetConnectorConfig)
        {
            this.syncHistoryReader = syncHistoryReader;
            this.sourceConnection = sourceConnection;
            this.targetConnection = targetConnection;
            this.sourceConnectorConfig = sourceConnectorConfig;
            this.targetConnectorConfig = targetConnectorConfig;
        }

        /// <summary>
        /// Returns a new empty collection on each call, so no object ever reports loaded reference
        /// attributes from this provider.
        /// </summary>
        public QcAttributeNameCollection GetLoadedReferenceAttributes(Guid connectionId,
            SystemEntry forObject)
        {
            return new QcAttributeNameCollection();
        }

        /// <summary>
        /// Returns null for every input, so callers never get a loaded parent from here.
        /// </summary>
        public SystemEntry GetLoadedParent(Guid connectionId, SystemEntry forObject)
        {
            return null;
        }

        /// <summary>
        /// Returns null whatever entry or attribute is asked for.
        /// </summary>
        public SearchList CreateReferenceAttributeValuesSearchList(Guid connectionId,
            SystemEntry entry, string refAttrName)
        {
            return null;
        }

        public SearchList CreateReferenceOperationValuesSearchList(Guid targetConnectionId,
            IOperation rootOperation, string refAttrName)
        {
            // The target side is checked first, so if both ids on the root operation are equal,
            // the target config and connection win. An id that matches neither side throws rather
            // than guessing which side it belongs to.
            if (targetConnectionId == rootOperation.TargetConnectionId)
                return SearchListFactory.CreateReferenceOperationValuesSearchList(targetConnectionId,
                    targetConnectorConfig, targetConnection, rootOperation, refAttrName, this);
            else if (targetConnectionId == rootOperation.SourceConnectionId)
                return SearchListFactory.CreateReferenceOperationValuesSearchList(targetConnectionId,
                    sourceConnectorConfig, sourceConnection, rootOperation, refAttrName, this);
            else
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Returns null for every parent.
        /// </summary>
        public DialogPage CreateParentViewDialog(Guid connectionId, SystemEntry parent)
        {
            return null;
        }


        /// <summary>
        /// Builds the details dialog for one nested operation. The outer provider supplies the
        /// connection names and connector ids, and the provider itself is handed to the dialog.
        /// </summary>
        class NestedOperationsDialogFactory : IDetailsDialogFactory<IOperation>
        {
            readonly SingleObjectOperationRefAttrValuesProvider parent;
            /// <summary>
            /// When true, the operation's target side is shown as the dialog's source and its
            /// source side as the dialog's target.
            /// </summary>
            readonly bool reverseView;


            public NestedOperationsDialogFactory(SingleObjectOperationRefAttrValuesProvider parent,
                bool reverseView)
            {
                this.parent = parent;
                this.reverseView = reverseView;
            }


            public System.Windows.Controls.ContentControl CreateDetailsDialog(IItemWithView<IOperation> selectedItem)
            {
                var operation = selectedItem.SourceItem;

                // The source-side view is built from BackSyncRequest and the target-side view from
                // OperationRequest, each with a nested-operations descriptor added so that deeper
                // levels can be opened too.
                var editedSourceEntry = operation.SourceObject;
                var sourcePropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(
                    editedSourceEntry, operation.BackSyncRequest);
                var sourceItem = ItemWithViewFactory.CreateOperationSourceSideView(
                    PropertyDescriptorsFactory.AddNestedOperationsPropertyDescriptor(
                        sourcePropertyDescriptors, operation.BackSyncRequest), operation, null, null);

                var editedTargetEntry = operation.TargetObject;
                var targetPropertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(
                    editedTargetEntry, operation.OperationRequest);
                var targetItem = ItemWithViewFactory.CreateOperationTargetSideView(
                    PropertyDescriptorsFactory.AddNestedOperationsPropertyDescriptor(
                        targetPropertyDescriptors, operation.OperationRequest), operation, null, null);

                // Both branches assign every property, each mirrored onto the opposite side. For
                // example, in reverse view the page title names the source connection and
                // SourceConnectionId takes the operation's TargetConnectionId. A null connection
                // yields generic text and an empty connector id.
                var details = reverseView
                    ? new RunHistoryOperationDialog(targetItem, sourceItem, parent)
                    {
                        PageTitle =
                            parent.sourceConnection != null
                                ? string.Format("Object in: {0}", parent.sourceConnection.Name)
                                : "Connected system object",
                        Description = "To change update procedure, modify update rules.",
                        SourceDescription =
                            parent.targetConnection != null
                                ? string.Format("Source object in: {0}", parent.targetConnection.Name)
                                : "Source object",
                        SourceConnectionId = operation.TargetConnectionId,
                        SourceConnectorId =
                            parent.targetConnection != null ? parent.targetConnection.ConnectorId : string.Empty,
                        TargetDescription =
                            parent.sourceConnection != null
                                ? string.Format("{0} object", parent.sourceConnection.Name)
                                : "Connected system object",
                        TargetConnectionId = operation.SourceConnectionId,
                        TargetConnectorId =
                            parent.sourceConnection != null ? parent.sourceConnection.ConnectorId : string.Empty
                    }
                    : new RunHistoryOperationDialog(sourceItem, targetItem, parent)
                    {
                        PageTitle =
                            parent.targetConnection != null
                                ? string.Format("Object in: {0}", parent.targetConnection.Name)
                                : "Connected system object",
                        Description = "To change update procedure, modify update rules.",
                        SourceDescription =
                            parent.sourceConnection != null
                                ? string.Format("Source object in: {0}", parent.sourceConnection.Name)
                                : "Source object",
                        SourceConnectionId = operation.SourceConnectionId,
                        SourceConnectorId =
                            parent.sourceConnection != null ? parent.sourceConnection.ConnectorId : string.Empty,
                        TargetDescription =
                            parent.targetConnection != null
                                ? string.Format("{0} object", parent.targetConnection.Name)
                                : "Connected system object",
                        TargetConnectionId = operation.TargetConnectionId,
                        TargetConnectorId =
                            parent.targetConnection != null ? parent.targetConnection.ConnectorId : string.Empty
                    };
                return details;
            }
        }


        public DialogPage CreateNestedOperationsViewDialog(Guid connectionIdToShowAsTarget, IOperation rootOperation,
            NestedOperationsDescriptor descriptor)
        {
            // True when the caller wants the root operation's source connection shown as the
            // target. The parent is then merged from the opposite side: TargetObject when viewing
            // the source, SourceObject otherwise.
            var viewSource = connectionIdToShowAsTarget == rootOperation.SourceConnectionId;
            var mergingParentMode = viewSource
                ? OperationSide.TargetObject
                : OperationSide.SourceObject;

            var channelCreator = new NestedOperationsChannelCreator(rootOperation, descriptor.Cookie, mergingParentMode);
            // Columns come from the connector config and connection of the side being viewed,
            // matching the provider's viewSource flag.
            var propertyDescriptors = viewSource
                ? PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(sourceConnectorConfig,
                    sourceConnection)
                : PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(targetConnectorConfig,
                    targetConnection);
            var provider = new OperationItemProvider(channelCreator, viewSource);
            // Passing viewSource as reverseView makes details opened from this list swap sides the
            // same way the list does.
            var sourceDialogFactory = new NestedOperationsDialogFactory(this, viewSource);


            // With exactly one nested operation, the first batch of items is fetched and its first
            // item is opened directly. The cast requires the returned control to be a DialogPage.
            // If the batch or the item is missing, control falls through to the list.
            if (descriptor.OperationsCount == 1)
            {
                var items = provider
                    .ProvideSearchListItems(propertyDescriptors, EmptyArray<PropertyFilter>.Instance)
                    .FirstOrDefault();
                if (items != null)
                {
                    var soleItem = items.FirstOrDefault();
                    if (soleItem != null)
                        return (DialogPage) sourceDialogFactory.CreateDetailsDialog(soleItem);
                }
            }

            // In every other case, including a count of one that yielded no item, a searchable
            // list titled with the descriptor's display name is returned. Its rows open details
            // through the same dialog factory.
            var details = new OperationsSearchList(propertyDescriptors, provider, sourceDialogFactory)
            {
                PageTitle = descriptor.DisplayName
            };
            return details;
        }
    }
}
