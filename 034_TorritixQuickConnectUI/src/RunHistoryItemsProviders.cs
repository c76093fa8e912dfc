/*
 * Supplies reference-attribute data, search lists and object dialogs for run-history views,
 * through two providers: one keyed by a mapping run id and one keyed by a workflow run id plus a
 * step run id. Each forwards reads to IQcSyncHistory with its own ids and passes itself into the
 * lists and dialogs it creates, so views opened from them use the same run. Parent dialogs are
 * built the same way in both: property descriptors for the parent's type, plus its loaded
 * reference attributes and loaded parent. Only the workflow-step provider builds operation lists
 * and nested-operation dialogs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.UI
{
    // ReSharper disable once InconsistentNaming
    internal class MappingRunRefAttrValuesProvider : IRefAttrValuesProvider
    {
        /// <summary>
        /// Set once in the constructor, these three values scope every history read and every
        /// search list this provider creates.
        /// </summary>
        private readonly long mappingRunId;
        private readonly IMappingRunConfiguration runConfig;
        private readonly IQcSyncHistory syncHistoryReader;

        public MappingRunRefAttrValuesProvider(long mappingRunId, IMappingRunConfiguration runConfig, IQcSyncHistory syncHistoryReader)
        {
            this.mappingRunId = mappingRunId;
            this.runConfig = runConfig;
            this.syncHistoryReader = syncHistoryReader;
        }

        public QcAttributeNameCollection GetLoadedReferenceAttributes(Guid connectionId, SystemEntry forObject)
        {
            // Copies the reader's result into a new collection, so the caller receives a
            // QcAttributeNameCollection rather than the reader's return value.
            var result = new QcAttributeNameCollection();
            result.AddRange(syncHistoryReader.GetLoadedReferenceAttributes(mappingRunId, connectionId, forObject));

            return result;
        }

        public SystemEntry GetLoadedParent(Guid connectionId, SystemEntry forObject)
        {
            return syncHistoryReader.GetLoadedParent(mappingRunId, connectionId, forObject);
        }

        public SearchList CreateReferenceAttributeValuesSearchList(Guid connectionId, SystemEntry entry, string refAttrName)
        {
            // Passing this lets lists opened from this list resolve further references against the
            // same mapping run.
            return SearchListFactory.CreateReferenceAttributeValuesSearchList(mappingRunId, runConfig, connectionId, entry, refAttrName, this);

        }

        public SearchList CreateReferenceOperationValuesSearchList(Guid targetConnectionId, IOperation rootOperation, string refAttrName)
        {
            return null;
        }

        public DialogPage CreateNestedOperationsViewDialog(Guid connectionIdToShowAsTarget, IOperation rootOperation, NestedOperationsDescriptor descriptor)
        {
            return null;
        }

        public DialogPage CreateParentViewDialog(Guid connectionId, SystemEntry parent)
        {
            // Uses the connection from the run configuration, and its Id and Name, for the reads
            // and labels below.
            var connection = runConfig.Connection(connectionId);

            var objType = parent.ObjectType;
            var props = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, connectionId, objType);

            // Reference attributes and parent are read from the history for this run, not from the
            // live connection.
            var loadedRefAttrs = GetLoadedReferenceAttributes(connection.Id, parent);
            var loadedParent = GetLoadedParent(connection.Id, parent);
            // The loaded parent is added as an extra property column, so the dialog shows the
            // parent of this parent.
            var entry = ItemWithViewFactory.CreateSystemEntryView(PropertyDescriptorsFactory.AddParentPropertyDescriptor(props, loadedParent),
                parent, loadedRefAttrs, loadedParent);

            // The dialog receives this provider, so links inside it open with the same run
            // context.
            var dialog = new RunHistoryObjectPropertiesDialog(entry, this)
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

    // ReSharper disable once InconsistentNaming
    internal class WorkflowStepRunRefAttrValuesProvider : IRefAttrValuesProvider
    {
        /// <summary>
        /// Both run ids are needed for every history read, because step data is kept under the
        /// workflow run and the step run.
        /// </summary>
        private readonly long workflowRunId;
        private readonly long workflowStepRunId;
        private readonly IWorkflowStepRunConfiguration runConfig;
        private readonly IQcSyncHistory syncHistoryReader;

        public WorkflowStepRunRefAttrValuesProvider(long workflowRunId, long workflowStepRunId, IWorkflowStepRunConfiguration runConfig, IQcSyncHistory syncHistoryReader)
        {
            this.workflowRunId = workflowRunId;
            this.workflowStepRunId = workflowStepRunId;
            this.runConfig = runConfig;
            this.syncHistoryReader = syncHistoryReader;
        }

        public QcAttributeNameCollection GetLoadedReferenceAttributes(Guid connectionId, SystemEntry forObject)
        {
            var result = new QcAttributeNameCollection();
            result.AddRange(syncHistoryReader.GetLoadedReferenceAttributes(workflowRunId, workflowStepRunId, connectionId, forObject));

            return result;
        }

        public SystemEntry GetLoadedParent(Guid connectionId, SystemEntry forObject)
        {
            return syncHistoryReader.GetLoadedParent(workflowRunId, workflowStepRunId, connectionId, forObject);
        }

        public SearchList CreateReferenceAttributeValuesSearchList(Guid connectionId, SystemEntry entry, string refAttrName)
        {
            // Passes both run ids and this provider, keeping nested lists within the same workflow
            // step run.
            return SearchListFactory.CreateReferenceAttributeValuesSearchList(workflowRunId, workflowStepRunId, 
                runConfig, connectionId, entry, refAttrName, this);
        }

        public SearchList CreateReferenceOperationValuesSearchList(Guid targetConnectionId, IOperation rootOperation, string refAttrName)
        {
            // Builds operation value lists for this step's configuration, with this provider
            // available to those lists.
            return SearchListFactory.CreateReferenceOperationValuesSearchList(runConfig, targetConnectionId, rootOperation, refAttrName, this);
        }

        public DialogPage CreateParentViewDialog(Guid connectionId, SystemEntry parent)
        {
            var connection = runConfig.Connection(connectionId);

            var objType = parent.ObjectType;
            var props = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, connectionId, objType);

            var loadedRefAttrs = GetLoadedReferenceAttributes(connection.Id, parent);
            var loadedParent = GetLoadedParent(connection.Id, parent);
            var entry = ItemWithViewFactory.CreateSystemEntryView(PropertyDescriptorsFactory.AddParentPropertyDescriptor(props, loadedParent),
                parent, loadedRefAttrs, loadedParent);

            var dialog = new RunHistoryObjectPropertiesDialog(entry, this)
            {
                PageTitle = string.Format("Object in: {0}", connection.Name),
                Description = "Object properties.",
                ObjectDescription = string.Format("{0} object", connection.Name),
                ConnectionId = connection.Id,
                ConnectorId = connection.ConnectorId
            };

            return dialog;

        }

        public DialogPage CreateNestedOperationsViewDialog(Guid connectionIdToShowAsTarget, IOperation rootOperation, NestedOperationsDescriptor descriptor)
        {
            
            // Nested objects count as left-side when the connection to show equals the root
            // operation's source connection. For example, source A and target B with A passed in
            // gives SourceObject side and A's property descriptors; any other id takes the target
            // branch.
            bool leftSideObjects = connectionIdToShowAsTarget == rootOperation.SourceConnectionId;
            OperationSide nestedOperationsSide = leftSideObjects ? OperationSide.SourceObject : OperationSide.TargetObject;

            var nestedOperationsChannelCreator = new NestedOperationsChannelCreator(rootOperation, descriptor.Cookie, nestedOperationsSide);

            // Columns come from the step's source or target connection, with the matching object
            // type from the descriptor.
            var targetPropertyDescriptors = leftSideObjects ? 
                PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, runConfig.StepConfig.SourceConnectionId, descriptor.SourceObjectsType) : 
                PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(runConfig, runConfig.StepConfig.TargetConnectionId, descriptor.TargetObjectsType);

            var operationItemProvider = new OperationItemProvider(nestedOperationsChannelCreator, leftSideObjects);

            var dialogFactory = new RunHistoryNestedOperationsDialogFactory(runConfig, descriptor, this, leftSideObjects);

            // With exactly one nested operation, its details dialog opens directly. A count of 0
            // or 2 or more goes to the search list below.
            if (descriptor.OperationsCount == 1)
            {
                // if we have only one operation - provide operation's properties dialog instead of search list.
                var result = operationItemProvider.ProvideSearchListItems(targetPropertyDescriptors, EmptyArray<PropertyFilter>.Instance).FirstOrDefault();
                // Items come back as a sequence of groups. If the first group is missing or empty,
                // control falls through to the search list.
                if (result != null)
                {
                    var item = result.FirstOrDefault();

                    if (item != null)
                    {
                        return (DialogPage)dialogFactory.CreateDetailsDialog(item);
                    }
                }
            }

            // Fallback list titled with the descriptor's display name, sharing the dialog factory
            // so each row opens the same details dialog.
            return new OperationsSearchList(targetPropertyDescriptors, operationItemProvider, dialogFactory) {PageTitle = descriptor.DisplayName};
        }
    }
}
