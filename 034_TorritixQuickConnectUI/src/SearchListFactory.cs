/*
 * Builds the run-history search lists that open when a counter is drilled into, for workflow step
 * runs, for mapping runs and for views of reference values. The counter entry points choose a list
 * class from the descriptor's runtime class and its CounterType. Each list is then put together
 * from three parts: column property descriptors from PropertyDescriptorsFactory, an item provider
 * fed by a channel creator keyed by the run ids, and usually a details dialog factory that
 * receives a shared reference-attribute values provider. Titles come from the sync settings type
 * and from connection names. Every list returned by a public method passes through
 * FixSearchListMargins, which hides the accept button and shows a cancel button labelled Close.
 */
namespace Torritix.QuickConnect.UI
{
    using System;
    using System.Windows;

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// The class holds no fields, so each call builds new providers, factories and lists. The only
    /// static state it reads is LocalConfiguration.SyncHistory.
    /// </summary>
    internal static class SearchListFactory
    {
        /// <summary>
        /// Builds the list for a counter of a workflow step run. An ObjectsCounterDescriptor goes
        /// to the object-counter dispatch with a channel creator keyed by both run ids. An
        /// OperationsCounterDescriptor gets an operations list or an operation-results list. Any
        /// other descriptor class, null included, reaches the throw at the end.
        /// </summary>
        public static SearchList CreateSearchList(
            long workflowRunId,
            long workflowStepRunId,
            IWorkflowStepRunConfiguration runConfig,
            CounterDescriptor counterDescriptor)
        {
            // Built once before the branches, so the same values provider goes to whichever dialog
            // factory the chosen list uses. It reads from LocalConfiguration.SyncHistory.
            var refAttrProv = new WorkflowStepRunRefAttrValuesProvider(
                workflowRunId, workflowStepRunId, runConfig, LocalConfiguration.SyncHistory);

            if (counterDescriptor is ObjectsCounterDescriptor)
            {
                // The type test above guarantees that this cast yields a non-null descriptor.
                var objectsCounterDesc = counterDescriptor as ObjectsCounterDescriptor;
                var objectCounterChannelCreator = new WorkflowStepRunObjectCounterChannelCreator(
                    workflowRunId, 
                    workflowStepRunId,
                    objectsCounterDesc);

                // The workflow-id overload of CreateSearchListByObjectCounter sends
                // ImportedObjects to an import-info list, whose details dialog needs both ids. All
                // other counter types go through the shared switch.
                return FixSearchListMargins(CreateSearchListByObjectCounter(
                    workflowRunId, 
                    workflowStepRunId,
                    objectsCounterDesc,
                    runConfig,
                    objectCounterChannelCreator,
                    refAttrProv));
            }
            else if (counterDescriptor is OperationsCounterDescriptor)
            {
                // Every branch of the switch below that does not throw assigns this, so it is
                // non-null when PageTitle is set.
                SearchList searchList = null;

                var opCounterDesc = counterDescriptor as OperationsCounterDescriptor;
                // The side depends on the step's sync type and on whether the counter is
                // FailedOperations. For example, a failed counter on a Provision step yields
                // SourceObject, while a success counter on the same step yields Request.
                var side = GetOperationSideToShowInSearchList(opCounterDesc, runConfig);
                // directType tests the SourceObject flag of the chosen side; among the values
                // returned by GetOperationSideToShowInSearchList, only the Provision
                // failed-operations case names that flag. The same bool goes to both the property
                // descriptors and the item provider, so columns and items are built with the same
                // setting.
                var directType = (side & OperationSide.SourceObject) != 0;

                // The channel creator gets the same side that directType was derived from.
                var opCounterChannelCreator = new WorkflowStepRunOperationCounterChannelCreator(
                    workflowRunId,
                    workflowStepRunId,
                    opCounterDesc,
                    side);

                // One dialog factory, built from the shared values provider, serves both list
                // kinds below.
                var opDialogFac = new RunHistoryWorkflowStepOperationDialogFactory(runConfig, opCounterDesc, refAttrProv);
                // Computed before the switch but applied only once the list exists. A combination
                // with no matching title gives an empty string rather than an error.
                var title = GetSearchListTitle(runConfig, opCounterDesc);

                switch (opCounterDesc.CounterType)
                {
                    // Test-mode counters use the operation columns, OperationItemProvider and
                    // OperationsSearchList.
                    case QcCounterType.TestModeOperations:
                        {
                            var propertyDescriptors = PropertyDescriptorsFactory.CreateOperationPropertyDescriptors(runConfig, directType);
                            var itemProvider = new OperationItemProvider(opCounterChannelCreator, directType);
                            searchList = new OperationsSearchList(propertyDescriptors, itemProvider, opDialogFac);
                        }
                        break;
                    // Failed, successful and creation-error counters share the operation-result
                    // columns, item provider and list class. The last constructor argument is true
                    // for all three.
                    case QcCounterType.FailedOperations:
                    case QcCounterType.SuccessOperations:
                    case QcCounterType.OperationCreationErrors:
                        {
                            var propertyDescriptors = PropertyDescriptorsFactory.CreateOperationResultPropertyDescriptors(runConfig, directType);
                            var itemProvider = new OperationResultItemProvider(opCounterChannelCreator, directType);
                            searchList = new OperationResultsSearchList(propertyDescriptors, itemProvider, opDialogFac, true);    
                        }
                        break;
                    // Any other CounterType is rejected, so searchList is never left null past the
                    // switch.
                    default:
                        throw new InvalidOperationException("Invalid counter type!");
                }

                searchList.PageTitle = title;
                return FixSearchListMargins(searchList);
            }

            // Reached when the descriptor is neither of the two handled classes, null included.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Creates search list for mapping run
        /// </summary>
        /// <param name="mappingRunId">Mapping run unique identifier</param>
        /// <param name="runConfig">Mapping run configuration</param>
        /// <param name="counterDescriptor">Considered counter descriptor</param>
        /// <param name="editMode">Edit mode</param>
        /// <returns>Instance of objects search list</returns>
        public static SearchList CreateSearchList(
            long mappingRunId, 
            IMappingRunConfiguration runConfig, 
            CounterDescriptor counterDescriptor, 
            bool editMode)
        {
            // Mapping runs accept only object counters. Anything that is not an
            // ObjectsCounterDescriptor, null included, fails the cast and throws.
            var counter = counterDescriptor as ObjectsCounterDescriptor;
            if (counter == null)
            {
                throw new InvalidOperationException();
            }

            // Both the channel creator and the values provider are keyed by the mapping run id
            // alone. The values provider is later passed to whichever dialog factory the chosen
            // list uses.
            var channelCreator = new MappingRunCounterChannelCreator(mappingRunId, counter);
            var valuesProvider = new MappingRunRefAttrValuesProvider(mappingRunId, runConfig, LocalConfiguration.SyncHistory);

            // Edit mode swaps in editable lists for four counter types only. Every other type,
            // ObjectsToUnmap included, leaves the switch and takes the same path used when
            // editMode is false.
            if (editMode)
            {
                switch (counterDescriptor.CounterType)
                {
                    // Unmapped objects, with or without ambiguity, get an
                    // EditModeNotMappedObjectsSearchList backed by
                    // RunHistoryManualMappingDialogFactory, which also receives the run id.
                    case QcCounterType.NotMappedObjects:
                    case QcCounterType.NotMappedAndAmbiguityObjects:
                        return FixSearchListMargins(CreateForManualMappingSystemEntriesSearchList(
                            mappingRunId, counter, runConfig, channelCreator, valuesProvider));
                    // Ambiguous objects and objects to map get the edit-mode mapping operations
                    // list, whose dialog factory also receives the run id.
                    case QcCounterType.AmbiguityObjects:
                    case QcCounterType.ObjectsToMap:
                        return FixSearchListMargins(CreateEditModeMappingOperationsSearchList(
                            mappingRunId, counter, runConfig, channelCreator, valuesProvider));
                }
            }

            // The mapping-run overload sends ImportedObjects to an import-info list keyed by the
            // run id. FilteredObjects, for example, reaches the shared switch instead and yields a
            // SystemEntriesSearchList.
            return FixSearchListMargins(CreateSearchListByObjectCounter(
                mappingRunId, counter, runConfig, channelCreator, valuesProvider));
        }

        /// <summary>
        /// Chooses which side's connector config and connection describe the referenced values. It
        /// matches targetConnectionId against the root operation's target connection id first, then
        /// against its source connection id.
        /// </summary>
        public static SearchList CreateReferenceOperationValuesSearchList(
            IWorkflowStepRunConfiguration runConfig,
            Guid targetConnectionId,
            IOperation rootOperation,
            string refAttrName,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            // The target is tested first, so when both connection ids of the operation are equal,
            // the target-side configuration is used.
            if (targetConnectionId == rootOperation.TargetConnectionId)
            {
                return FixSearchListMargins(CreateReferenceOperationValuesSearchList(
                    targetConnectionId,
                    runConfig.TargetConnectorConfig, 
                    runConfig.TargetConnection, 
                    rootOperation, 
                    refAttrName, 
                    refAttrValuesProvider));
            }
            else if (targetConnectionId == rootOperation.SourceConnectionId)
            {
                return FixSearchListMargins(CreateReferenceOperationValuesSearchList(
                    targetConnectionId,
                    runConfig.SourceConnectorConfig, 
                    runConfig.SourceConnection, 
                    rootOperation, 
                    refAttrName, 
                    refAttrValuesProvider));
            }
            
            // An id that matches neither side of the operation is rejected.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Builds the list directly from a connector config and a connection, with no run
        /// configuration. It applies FixSearchListMargins itself; the overload above applies it
        /// again, which only assigns the same fixed values a second time.
        /// </summary>
        public static SearchList CreateReferenceOperationValuesSearchList(
            Guid targetConnectionId,
            QcConnectorInfo targetConnectorConfig, 
            Connection targetConnection,
            IOperation rootOperation, 
            string refAttrName, 
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var propertyDescriptors = PropertyDescriptorsFactory.CreateReferenceOperationValuePropertyDescriptors(targetConnectorConfig, targetConnection);
            // Values are fetched for one root operation and one reference attribute name within
            // the given connection.
            var channelCreator = new ReferenceOperationValuesChannelCreator(targetConnectionId, rootOperation, refAttrName);
            var itemProvider = new RefAttrOperationValueItemProvider(channelCreator);
            // The details dialog factory receives the same connection, config and values provider
            // as the columns and channel.
            var referenceOperationDialogFactory = new RunHistoryRefOperationValueDialogFactory(
                targetConnectionId, targetConnectorConfig, targetConnection, refAttrValuesProvider);

            return FixSearchListMargins(new RefAttributeOperationValueSearchList(propertyDescriptors, itemProvider, referenceOperationDialogFactory) { PageTitle = "Object references" });
        }

        /// <summary>
        /// Workflow-step variant. Only its channel creator differs from the mapping-run variant,
        /// being keyed by both run ids and by the entry and attribute name. Columns, items and
        /// dialog come from the shared private builder.
        /// </summary>
        public static SearchList CreateReferenceAttributeValuesSearchList(
            long workflowRunId,
            long workflowStepRunId,
            IWorkflowStepRunConfiguration runConfig, 
            Guid connectionId, 
            SystemEntry entry, 
            string refAttrName,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var channelCreator = new WorkflowStepRunReferenceAttributeValuesChannelCreator(workflowRunId, workflowStepRunId, connectionId, entry, refAttrName);
            return FixSearchListMargins(CreateReferenceAttributeValuesSearchList(channelCreator, runConfig, connectionId, refAttrValuesProvider));
        } 

        /// <summary>
        /// Mapping-run variant of the method above. Its channel creator is keyed by the single
        /// mapping run id instead of the workflow pair.
        /// </summary>
        public static SearchList CreateReferenceAttributeValuesSearchList(
            long mappingRunId,
            IMappingRunConfiguration runConfig, 
            Guid connectionId, 
            SystemEntry entry, 
            string refAttrName,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var channelCreator = new MappingRunReferenceAttributeValuesChannelCreator(mappingRunId, connectionId, entry, refAttrName);
            return FixSearchListMargins(CreateReferenceAttributeValuesSearchList(channelCreator, runConfig, connectionId, refAttrValuesProvider));
        }

        /// <summary>
        /// Fixes search list margins for Close button 
        /// </summary>
        /// <param name="list">Search list instance</param>
        /// <returns>Search list instance</returns>
        private static SearchList FixSearchListMargins(SearchList list)
        {
            // A null list passes through unchanged instead of raising an exception.
            if (list != null)
            {
                // These are fixed values, so every list from the public methods gets the same
                // outer margin, Details button margin and border.
                list.OuterMargin = new Thickness(0, 0, 0, -44);
                list.btnDetails.Margin = new Thickness(0, 0, 73, 0);
                // Whatever list class was built, it ends up with a single visible action: the
                // cancel button, shown and relabelled, while the accept button is hidden.
                list.IsCancelButtonVisible = true;
                list.IsAcceptButtonVisible = false;
                list.CancelButtonText = "Close";
                list.listObjects.BorderThickness = new Thickness(1);
            }

            return list;
        }

        /// <summary>
        /// Maps each object CounterType to a builder. Imported, filtered and not-mapped counters
        /// get entry lists. NotFilteredObjects gets a selection list. AmbiguityObjects,
        /// ObjectsToMap and ObjectsToUnmap get mapping-operation lists. MappedObjects and
        /// UnmappedObjects get mapping-result lists. Any other type throws.
        /// </summary>
        private static SearchList CreateSearchListByObjectCounter(
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                    return CreateSystemEntriesSearchList(counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
                case QcCounterType.NotFilteredObjects:
                    return CreateSelectObjectSearchList(counterDescriptor, runConfig, channelCreator);
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    return CreateMappingOperationsSearchList(counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
                case QcCounterType.MappedObjects:
                case QcCounterType.UnmappedObjects:
                    return CreateMappingOperationResultsSearchList(counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
                default:
                    throw new InvalidOperationException("Invalid counter type!");
            }
        }

        /// <summary>
        /// Mapping-run front for the dispatch. Only ImportedObjects needs the run id here, for its
        /// details dialog factory.
        /// </summary>
        private static SearchList CreateSearchListByObjectCounter(
            long mapRunId,
            ObjectsCounterDescriptor counterDescriptor, 
            ISyncRunConfiguration runConfig, 
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            if (counterDescriptor.CounterType == QcCounterType.ImportedObjects)
            {
                return CreateImportInfosSystemEntriesSearchList(mapRunId, counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
            }

            return CreateSearchListByObjectCounter(counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
        }

        /// <summary>
        /// Workflow-step front for the dispatch. ImportedObjects is handled here with both run ids;
        /// every other type falls through to the id-free switch.
        /// </summary>
        private static SearchList CreateSearchListByObjectCounter(
            long workflowRunId,
            long workflowStepRunId,
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            if (counterDescriptor.CounterType == QcCounterType.ImportedObjects)
            {
                return CreateImportInfosSystemEntriesSearchList(workflowRunId, workflowStepRunId, counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
            }

            return CreateSearchListByObjectCounter(counterDescriptor, runConfig, channelCreator, refAttrValuesProvider);
        }

        /// <summary>
        /// Builds a plain entry list whose details come from
        /// RunHistoryObjectPropertiesDialogFactory, built from the run configuration, the counter
        /// and the values provider.
        /// </summary>
        private static SearchList CreateSystemEntriesSearchList(
            ObjectsCounterDescriptor counterDescriptor, 
            ISyncRunConfiguration runConfig, 
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            // The counter's ConnectionId picks the object type configured for that connection in
            // the linked types pair, and so decides which type the columns describe. The other
            // entry and mapping builders below repeat this lookup.
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig,
                counterDescriptor.ConnectionId, 
                objectTypeIdentifier);
            var itemProvider = new SystemEntryItemProvider(channelCreator);
            var detailDialogFactory = new RunHistoryObjectPropertiesDialogFactory(runConfig, counterDescriptor, refAttrValuesProvider);
            return new SystemEntriesSearchList(propertyDescriptors, itemProvider, detailDialogFactory)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Workflow-step variant. Only the dialog factory constructor differs here: it takes both
        /// run ids along with the sync history.
        /// </summary>
        private static SearchList CreateImportInfosSystemEntriesSearchList(
            long workflowRunId,
            long workflowStepRunId,
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var factory = new RunHistoryInfoDetailsDialogFactory(
                workflowRunId, workflowStepRunId, counterDescriptor, runConfig, refAttrValuesProvider, LocalConfiguration.SyncHistory);
            return CreateImportInfosSystemEntriesSearchList(counterDescriptor, runConfig, channelCreator, factory, refAttrValuesProvider);
        }

        /// <summary>
        /// Mapping-run variant. Its dialog factory takes the single run id instead of the workflow
        /// pair.
        /// </summary>
        private static SearchList CreateImportInfosSystemEntriesSearchList(
            long mapRunId,
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var factory = new RunHistoryInfoDetailsDialogFactory(
                mapRunId, counterDescriptor, runConfig, refAttrValuesProvider, LocalConfiguration.SyncHistory);
            return CreateImportInfosSystemEntriesSearchList(counterDescriptor, runConfig, channelCreator, factory, refAttrValuesProvider);
        }

        /// <summary>
        /// Shared builder for imported-object lists. Unlike CreateSystemEntriesSearchList, it uses
        /// SystemEntryInfoItemProvider, which is given the connection id. It also takes its dialog
        /// factory from the caller and sets a Description that points the user to Details.
        /// </summary>
        private static SearchList CreateImportInfosSystemEntriesSearchList(
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IDetailsDialogFactory<SystemEntry> detailDialogFactory,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig,
                counterDescriptor.ConnectionId, 
                objectTypeIdentifier);
            var itemProvider = new SystemEntryInfoItemProvider(counterDescriptor.ConnectionId, channelCreator);

            return new SystemEntriesSearchList(propertyDescriptors, itemProvider, detailDialogFactory)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
                Description = "To view information for an object, select that object and click Details.",
            };
        }

        /// <summary>
        /// Edit-mode counterpart of CreateSystemEntriesSearchList. It uses the same columns and
        /// item provider, but builds an EditModeNotMappedObjectsSearchList whose dialog factory
        /// also receives the mapping run id.
        /// </summary>
        private static SearchList CreateForManualMappingSystemEntriesSearchList(
            long mappingRunId,
            ObjectsCounterDescriptor counterDescriptor, 
            IMappingRunConfiguration runConfig, 
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig, counterDescriptor.ConnectionId, objectTypeIdentifier);
            var itemProvider = new SystemEntryItemProvider(channelCreator);
            var dialogFac = new RunHistoryManualMappingDialogFactory(mappingRunId, runConfig, counterDescriptor, refAttrValuesProvider);
            return new EditModeNotMappedObjectsSearchList(propertyDescriptors, itemProvider, dialogFac)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Used for NotFilteredObjects. It builds a SelectObjectSearchList with no dialog factory
        /// and no values provider.
        /// </summary>
        private static SearchList CreateSelectObjectSearchList(
            ObjectsCounterDescriptor counterDescriptor, 
            ISyncRunConfiguration runConfig, 
            ISearchListChannelCreator channelCreator)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig, counterDescriptor.ConnectionId, objectTypeIdentifier);
            var itemProvider = new SystemEntryItemProvider(channelCreator);
            return new SelectObjectSearchList(propertyDescriptors, itemProvider)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Items come from MappingOperationItemProvider, which is given the counter's connection id
        /// along with the channel creator. The details dialog comes from
        /// RunHistoryMappingOperationDialogFactory.
        /// </summary>
        private static SearchList CreateMappingOperationsSearchList(
            ObjectsCounterDescriptor counterDescriptor,
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig, counterDescriptor.ConnectionId, objectTypeIdentifier);
            var itemProvider = new MappingOperationItemProvider(channelCreator, counterDescriptor.ConnectionId);
            var dialogFac = new RunHistoryMappingOperationDialogFactory(runConfig, counterDescriptor, refAttrValuesProvider);

            return new MappingOperationsSearchList(propertyDescriptors, itemProvider, dialogFac)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Uses the same columns and item provider as CreateMappingOperationsSearchList. It differs
        /// only in the edit-mode list class and in a dialog factory that also receives the mapping
        /// run id.
        /// </summary>
        private static SearchList CreateEditModeMappingOperationsSearchList(
            long mappingRunId,
            ObjectsCounterDescriptor counterDescriptor,
            IMappingRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig, counterDescriptor.ConnectionId, objectTypeIdentifier);
            var itemProvider = new MappingOperationItemProvider(channelCreator, counterDescriptor.ConnectionId);
            var dialogFac = new RunHistoryEditModeMappingOperationDialogFactory(
                mappingRunId, runConfig, counterDescriptor, refAttrValuesProvider);

            return new EditModeMappingOperationsSearchList(propertyDescriptors, itemProvider, dialogFac)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Uses the same dialog factory type as CreateMappingOperationsSearchList, but with
        /// MappingOperationResultItemProvider and MappingOperationResultsSearchList.
        /// </summary>
        private static SearchList CreateMappingOperationResultsSearchList(
            ObjectsCounterDescriptor counterDescriptor, 
            ISyncRunConfiguration runConfig,
            ISearchListChannelCreator channelCreator,
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var objectTypeIdentifier = runConfig.LinkedTypesPairConfiguration.ObjectType[counterDescriptor.ConnectionId];
            var propertyDescriptors = PropertyDescriptorsFactory.CreateSystemEntryPropertyDescriptors(
                runConfig,
                counterDescriptor.ConnectionId, 
                objectTypeIdentifier);
            var itemProvider = new MappingOperationResultItemProvider(channelCreator, counterDescriptor.ConnectionId);
            var dialogFac = new RunHistoryMappingOperationDialogFactory(runConfig, counterDescriptor, refAttrValuesProvider);
            return new MappingOperationResultsSearchList(propertyDescriptors, itemProvider, dialogFac)
            {
                PageTitle = CreateSearchListTitle(counterDescriptor, runConfig),
            };
        }

        /// <summary>
        /// Shared by both public reference-attribute overloads. Columns come from
        /// reference-attribute descriptors for the given connection, and the title is a fixed
        /// string rather than one derived from a counter.
        /// </summary>
        private static SearchList CreateReferenceAttributeValuesSearchList(
            ISearchListChannelCreator channelCreator,
            ISyncRunConfiguration runConfig, 
            Guid connectionId, 
            IRefAttrValuesProvider refAttrValuesProvider)
        {
            var propertyDescriptors = PropertyDescriptorsFactory.CreateReferenceAttributeValuePropertyDescriptors(runConfig, connectionId);
            var itemProvider = new SystemEntryItemProvider(channelCreator);
            var dialogFac = new RunHistoryRefAttributeValueDialogFactory(runConfig, connectionId, refAttrValuesProvider);
            return new SystemEntriesSearchList(propertyDescriptors, itemProvider, dialogFac)
            {
                PageTitle = "Object references",
            };
        } 

        /// <summary>
        /// Picks which side of each operation the list shows. On Provision steps, failed counters
        /// show SourceObject and others show Request. On Deprovision and Update steps, failed
        /// counters show TargetObject and others show TargetObject combined with Request. Any other
        /// sync type throws, which aborts CreateSearchList for operation counters.
        /// </summary>
        private static OperationSide GetOperationSideToShowInSearchList(
            OperationsCounterDescriptor counterDescriptor, 
            IWorkflowStepRunConfiguration runConfig)
        {
            switch (runConfig.StepConfig.StepSyncSettings.Type)
            {
                case SyncSettingsType.Provision:
                    return counterDescriptor.CounterType != QcCounterType.FailedOperations ? OperationSide.Request : OperationSide.SourceObject;
                case SyncSettingsType.Deprovision:
                case SyncSettingsType.Update:
                    return counterDescriptor.CounterType != QcCounterType.FailedOperations ? OperationSide.TargetObject | OperationSide.Request : OperationSide.TargetObject;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// Titles always name the step's target connection, and OperationCreationErrors shares the
        /// wording of FailedOperations. Example: an Update step with SuccessOperations and a target
        /// connection named Ledger gives "Objects Updated in This Run in: Ledger".
        /// </summary>
        private static string GetSearchListTitle(
            IWorkflowStepRunConfiguration runConfig, 
            OperationsCounterDescriptor counterDescriptor)
        {
            var connectionName = runConfig.TargetConnection.Name;
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.TestModeOperations:
                    switch (runConfig.StepConfig.StepSyncSettings.Type)
                    {
                        case SyncSettingsType.Provision:
                            return string.Format("Objects to be provisioned into: {0}", connectionName);
                        case SyncSettingsType.Deprovision:
                            return string.Format("Objects to deprovision in: {0}", connectionName);
                        case SyncSettingsType.Update:
                            return string.Format("Objects to Update into: {0}", connectionName);
                    }

                    // An unlisted sync type breaks out of the outer switch and falls through to
                    // the empty-string return.
                    break;
                case QcCounterType.FailedOperations:
                    switch (runConfig.StepConfig.StepSyncSettings.Type)
                    {
                        case SyncSettingsType.Provision:
                            return string.Format("Failed Provisioning Objects in: {0}", connectionName);
                        case SyncSettingsType.Deprovision:
                            return string.Format("Failed Deprovisioning Objects in: {0}", connectionName);
                        case SyncSettingsType.Update:
                            return string.Format("Failed Update Objects in: {0}", connectionName);
                    }

                    break;
                case QcCounterType.SuccessOperations:
                    switch (runConfig.StepConfig.StepSyncSettings.Type)
                    {
                        case SyncSettingsType.Provision:
                            return string.Format("Objects Provisioned in This Run in: {0}", connectionName);
                        case SyncSettingsType.Deprovision:
                            return string.Format("Objects Deprovisioned in This Run in: {0}", connectionName);
                        case SyncSettingsType.Update:
                            return string.Format("Objects Updated in This Run in: {0}", connectionName);
                    }

                    break;
                case QcCounterType.OperationCreationErrors:
                    switch (runConfig.StepConfig.StepSyncSettings.Type)
                    {
                        case SyncSettingsType.Provision:
                            return string.Format("Failed Provisioning Objects in: {0}", connectionName);
                        case SyncSettingsType.Deprovision:
                            return string.Format("Failed Deprovisioning Objects in: {0}", connectionName);
                        case SyncSettingsType.Update:
                            return string.Format("Failed Update Objects in: {0}", connectionName);
                    }

                    break;
            }

            // Unmatched counter or sync types give an empty title instead of an exception, unlike
            // GetOperationSideToShowInSearchList.
            return string.Empty;
        }

        /// <summary>
        /// Unlike the operation titles, the name comes from the connection the counter belongs to,
        /// so each counter is titled with its own connection. Example: NotMappedObjects on a
        /// connection named Ledger gives "Not Mapped Objects in: Ledger".
        /// </summary>
        private static string CreateSearchListTitle(
            ObjectsCounterDescriptor counterDescriptor, 
            ISyncRunConfiguration runConfig)
        {
            var connectionName = runConfig.Connection(counterDescriptor.ConnectionId).Name;
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                    return string.Format("Objects processed in: {0}", connectionName);
                case QcCounterType.FilteredObjects:
                    return string.Format("Objects not Meeting Scope Conditions in: {0}", connectionName);
                case QcCounterType.NotMappedAndAmbiguityObjects:
                    return string.Format("Mapping Ambiguity in: {0}", connectionName);
                case QcCounterType.NotMappedObjects:
                    return string.Format("Not Mapped Objects in: {0}", connectionName);
                case QcCounterType.NotFilteredObjects:
                    return string.Format("Objects in: {0}", connectionName);
                case QcCounterType.AmbiguityObjects:
                    // AmbiguityObjects is titled as mapped objects, not as ambiguity; that wording
                    // belongs to NotMappedAndAmbiguityObjects.
                    return string.Format("Mapped objects in: {0}", connectionName);
                case QcCounterType.ObjectsToMap:
                    return string.Format("Objects to map in: {0}", connectionName);
                case QcCounterType.ObjectsToUnmap:
                    return string.Format("Objects to unmap in: {0}", connectionName);
                case QcCounterType.MappedObjects:
                    return string.Format("Objects Mapped in This Run in: {0}", connectionName);
                case QcCounterType.UnmappedObjects:
                    return string.Format("Objects Unmapped in This Run in: {0}", connectionName);
            }

            // Any counter type not listed above gets an empty title.
            return string.Empty;
        }
    }
}
