/*
 * Answers queries about finished and running synchronizations by routing each request to one of
 * three backends: the sync history manager for recorded workflow and mapping runs and their
 * operation results, the execution storage of a workflow step run or a mapping run for its mapping
 * and test-mode operations, and the per-connection import storage inside that execution storage
 * for imported objects. Public methods pick the backend from the run ids, a counter type or the
 * runtime type of an operation, then forward the shared result limit held in topNumber. The
 * private TryGet helpers resolve storages and return null when a run's storage or a matching
 * connection is absent. Callers such as the counter and reference lookups turn that null into a
 * null result rather than an exception. SetResultsLimit must be called to get a positive limit;
 * until then every limited query receives -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ConfigManagers = Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.Common;
using Torritix.QuickConnect.ExecutionStorage;
using DbManagers = Torritix.QuickConnect.QcProjects.DbManagers;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Managers = Torritix.QuickConnect.Server.Managers;
using Providers = Torritix.QuickConnect.Server.Providers;
using static Torritix.QuickConnect.Server.Managers;
using static Torritix.QuickConnect.Server.Providers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using NLog;

namespace Torritix.QuickConnect.Server.Extensions
{
    /// <summary>
    /// Holds one mutable result limit per instance, so a limit set through SetResultsLimit applies
    /// to every later query made through the same object.
    /// </summary>
    internal class ExtensionSyncHistory
    {
        #region region Public Methods

        /// <summary>
        /// Gets the WorkflowSyncHistoryRun.
        /// </summary>
        /// <param name="workflowRunId">Run id.</param>
        /// <returns>WorkflowSyncHistoryRun.</returns>
        public IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId)
        {
            // Delegates directly with no existence check here, so the outcome for an unknown id is
            // decided by the history manager.
            return SyncHistoryManager.GetWorkflowRun(workflowRunId);
        }

        /// <summary>
        /// Gets the MappingSyncHistoryRun
        /// </summary>
        /// <param name="mappingRunId">Run id.</param>
        /// <returns>MappingSyncHistoryRun</returns>
        public IMappingSyncHistoryRun GetMappingRun(long mappingRunId)
        {
            return SyncHistoryManager.GetMappingRun(mappingRunId);
        }

        /// <summary>
        /// Gets the WorkflowStepSyncHistoryRun.
        /// </summary>
        /// <param name="workflowRunId">Workflow Run Id</param>
        /// <returns>WorkflowStepSyncHistoryRun</returns>
        public IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId)
        {
            // ToList enumerates the manager's sequence fully within this call, so the caller gets
            // an indexable list rather than a deferred sequence.
            return SyncHistoryManager.GetWorkflowStepRuns(workflowRunId).ToList();
        }

        /// <summary>
        /// Gets the WorkflowRunConfiguration.
        /// </summary>
        /// <param name="runId">Run id.</param>
        /// <returns>WorkflowRunConfiguration.</returns>
        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            return SyncHistoryManager.GetWorkflowRunConfiguration(runId);
        }

        /// <summary>
        /// Gets the WorkflowStepRunConfiguration.
        /// </summary>
        /// <param name="workflowRunId">Run id.</param>
        /// <param name="stepRunId">Step run id.</param>
        /// <returns>WorkflowStepRunConfiguration.</returns>
        public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId)
        {
            return SyncHistoryManager.GetWorkflowStepRunConfiguration(workflowRunId, stepRunId);
        }

        /// <summary>
        /// Gets the MappingRunConfiguration.
        /// </summary>
        /// <param name="runId">Run id.</param>
        /// <returns>MappingRunConfiguration.</returns>
        public IMappingRunConfiguration GetMappingRunConfiguration(long runId)
        {
            return SyncHistoryManager.GetMappingRunConfiguration(runId);
        }

        /// <summary>
        /// Resolves the import storage of the step run whose source or target side belongs to
        /// connectionId; if none matches, the private overload receives null and returns an empty
        /// sequence instead of failing.
        /// </summary>
        public IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            IImportExecutionStorage dataSource = this.TryGetImportExecutionStorage(workflowRunId, stepRunId, connectionId);
            return GetLoadedReferenceAttributes(dataSource, entry);
        }

        /// <summary>
        /// Mapping-run counterpart, where the storage for the connection is chosen by the mapping
        /// execution storage; a missing run or connection likewise yields an empty sequence.
        /// </summary>
        public IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            IImportExecutionStorage dataSource = this.TryGetImportExecutionStorage(mappingRunId, connectionId);
            return GetLoadedReferenceAttributes(dataSource, entry);
        }

        /// <summary>
        /// Returns null when the step run has no storage, when neither side matches connectionId,
        /// or when entry is null.
        /// </summary>
        public SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            IImportExecutionStorage dataSource = this.TryGetImportExecutionStorage(workflowRunId, stepRunId, connectionId);
            return GetLoadedParent(dataSource, entry);
        }

        /// <summary>
        /// Same null outcomes as the workflow-step overload, with the import storage taken from the
        /// mapping run.
        /// </summary>
        public SystemEntry GetLoadedParent(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            IImportExecutionStorage dataSource = this.TryGetImportExecutionStorage(mappingRunId, connectionId);
            return GetLoadedParent(dataSource, entry);
        }

        /// <summary>
        /// Unlike the filtered variant, no result limit is passed, so how many runs come back is
        /// left to the history manager.
        /// </summary>
        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRuns()
        {
            return SyncHistoryManager.GetFinishedWorkflowRuns();
        }

        /// <summary>
        /// Gets the FinishedWorkflowRuns.
        /// </summary>
        /// <returns>WorkflowRuns.</returns>
        public IEnumerable<IWorkflowSyncHistoryRun> GetFinishedWorkflowRunsByFilter(WorkflowSyncHistoryQueryFilter filters)
        {
            // Passes the instance limit, which is still -1 if SetResultsLimit has not been called.
            return SyncHistoryManager.GetFinishedWorkflowRuns(filters, topNumber);
        }

        /// <summary>
        /// Gets the FinishedMappingRuns.
        /// </summary>
        /// <returns>MappingRuns.</returns>
        public IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRuns()
        {
            return SyncHistoryManager.GetFinishedMappingRuns();
        }

        /// <summary>
        /// Mapping counterpart of the filtered workflow query, limited by topNumber in the same
        /// way.
        /// </summary>
        public IEnumerable<IMappingSyncHistoryRun> GetFinishedMappingRunsByFilter(MappingSyncHistoryQueryFilter filters)
        {
            return SyncHistoryManager.GetFinishedMappingRuns(filters, topNumber);
        }

        /// <summary>
        /// Routes by counter type: the four import counters read the per-connection import storage
        /// of the step run, the six mapping counters read the step's mapping operations, and
        /// MappedObjects reads recorded results from the sync history. timeFrom, timeUpto and
        /// mappingOperationResult are forwarded only in the MappedObjects case, and every other
        /// case behaves exactly like the four-argument overload.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter, DateTime? timeFrom, DateTime? timeUpto, IMappingOperationResult mappingOperationResult)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotFilteredObjects:
                    // GetImportCounterResults turns a missing step storage, or a storage with no
                    // side for counterDescriptor.ConnectionId, into a null result.
                    IImportExecutionStorage dataImportStorageObjects = TryGetImportExecutionStorage(workflowRunId, workflowStepRunId, counterDescriptor.ConnectionId);
                    return GetImportCounterResults(dataImportStorageObjects, counterDescriptor, filter);

                case QcCounterType.AlreadyMappedObjects:
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    // The mapping operations are taken for the whole step, not per connection; the
                    // connection id is applied later inside GetMappingCounterResults.
                    IMappingOperations dataMappingOperations = TryGetWorkflowStepExecutionStorageMappingOperations(workflowRunId, workflowStepRunId);
                    return GetMappingCounterResults(dataMappingOperations, counterDescriptor, filter);
                case QcCounterType.MappedObjects:
                    // The history query receives the time range and the given mapping operation
                    // result as extra arguments, alongside the filter, connection id and limit.
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetMappingOperationResults1(workflowRunId, workflowStepRunId, filter, counterDescriptor.ConnectionId, topNumber, timeFrom, timeUpto, mappingOperationResult));
                // Workflow-step overloads reject UnmappedObjects with a message distinct from the
                // unknown-type case, while the mapping-run overloads below serve it from the
                // history.
                case QcCounterType.UnmappedObjects:
                    throw new InvalidOperationException("Invalid counter type.");
                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Same routing as the overload with a time range, but MappedObjects is read without time
        /// bounds or a starting result.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotFilteredObjects:
                    IImportExecutionStorage dataImportStorageObjects = TryGetImportExecutionStorage(workflowRunId, workflowStepRunId, counterDescriptor.ConnectionId);
                    return GetImportCounterResults(dataImportStorageObjects, counterDescriptor, filter);

                case QcCounterType.AlreadyMappedObjects:
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    IMappingOperations dataMappingOperations = TryGetWorkflowStepExecutionStorageMappingOperations(workflowRunId, workflowStepRunId);
                    return GetMappingCounterResults(dataMappingOperations, counterDescriptor, filter);
                case QcCounterType.MappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetMappingOperationResults(workflowRunId, workflowStepRunId, filter, counterDescriptor.ConnectionId, topNumber));
                case QcCounterType.UnmappedObjects:
                    throw new InvalidOperationException("Invalid counter type.");
                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Operation counters: TestModeOperations reads operations kept in the step run's execution
        /// storage, while the success, failure and creation-error counters read recorded results
        /// from the sync history. No connection id is involved, unlike the object counters.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.TestModeOperations:
                    IWorkflowStepOperations dataOperations = TryGetWorkflowStepExecutionStorageOperations(workflowRunId, workflowStepRunId);
                    // A missing step storage gives null here, not an empty descriptor.
                    if (dataOperations == null) { return null; }
                    return EnumerableDescriptor.Create<IOperation>(dataOperations.GetOperations(filter, topNumber));

                case QcCounterType.SuccessOperations:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetSuccessOperationResults(workflowRunId, workflowStepRunId, filter, topNumber));

                case QcCounterType.FailedOperations:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetFailedOperationResults(workflowRunId, workflowStepRunId, filter, topNumber));

                case QcCounterType.OperationCreationErrors:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetOperationCreationErrors(workflowRunId, workflowStepRunId, filter, topNumber));

                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Extends the previous overload with a time range and a starting result. SuccessOperations
        /// forwards all three, FailedOperations and OperationCreationErrors forward only
        /// operationResultToStart, and TestModeOperations uses none of them.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter, DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.TestModeOperations:
                    IWorkflowStepOperations dataOperations = TryGetWorkflowStepExecutionStorageOperations(workflowRunId, workflowStepRunId);
                    if (dataOperations == null) { return null; }
                    return EnumerableDescriptor.Create<IOperation>(dataOperations.GetOperations(filter, topNumber));

                case QcCounterType.SuccessOperations:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetSuccessOperationResults1(workflowRunId, workflowStepRunId, filter, topNumber, timeFrom, timeUpto, operationResultToStart));

                case QcCounterType.FailedOperations:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetFailedOperationResults(workflowRunId, workflowStepRunId, filter, topNumber, operationResultToStart));

                case QcCounterType.OperationCreationErrors:
                    return EnumerableDescriptor.Create<IOperationResult>(SyncHistoryManager.GetOperationCreationErrors(workflowRunId, workflowStepRunId, filter, topNumber, operationResultToStart));

                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Pass-through that adds the instance limit; the nullable connection ids, object types and
        /// time bounds are forwarded unchanged.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(string serviceName,
            Guid? sourceConnectionId, Guid? targetConnectionId,
            string sourceObjectType, string targetObjectType,
            DateTime? timeFrom, DateTime? timeUpto, OperationPropertyFilter[] filters)
        {
            IEnumerable<IOperationResult> results = SyncHistoryManager.GetOperationResults(serviceName,
            sourceConnectionId, targetConnectionId, sourceObjectType, targetObjectType, timeFrom, timeUpto, filters, this.topNumber);
            return results;
        }

        /// <summary>
        /// Mapping-run routing mirrors the workflow-step version, except the storages come from the
        /// mapping execution storage and UnmappedObjects is answered from the sync history instead
        /// of throwing.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotFilteredObjects:
                    var dataImportStorageObjects = TryGetImportExecutionStorage(mappingRunId, counterDescriptor.ConnectionId);
                    return GetImportCounterResults(dataImportStorageObjects, counterDescriptor, filter);

                case QcCounterType.AlreadyMappedObjects:
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    // The mapping operations cover the whole run; GetMappingCounterResults applies
                    // the connection id from the descriptor.
                    var dataMappingOperations = TryGetMappingExecutionStorageMappingOperations(mappingRunId);
                    return GetMappingCounterResults(dataMappingOperations, counterDescriptor, filter);

                case QcCounterType.MappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetMappingOperationResults(mappingRunId, filter, counterDescriptor.ConnectionId, topNumber));

                case QcCounterType.UnmappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetUnmappingOperationResults(mappingRunId, filter, counterDescriptor.ConnectionId, topNumber));
                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Adds internalOperationResult, which is forwarded only to the MappedObjects and
        /// UnmappedObjects history queries; the import and mapping counters ignore it.
        /// </summary>
        public EnumerableDescriptor GetCounterResults(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter, IMappingOperationResult internalOperationResult)
        {

            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                case QcCounterType.FilteredObjects:
                case QcCounterType.NotFilteredObjects:
                    var dataImportStorageObjects = TryGetImportExecutionStorage(mappingRunId, counterDescriptor.ConnectionId);
                    return GetImportCounterResults(dataImportStorageObjects, counterDescriptor, filter);

                case QcCounterType.AlreadyMappedObjects:
                case QcCounterType.AmbiguityObjects:
                case QcCounterType.NotMappedObjects:
                case QcCounterType.NotMappedAndAmbiguityObjects:
                case QcCounterType.ObjectsToMap:
                case QcCounterType.ObjectsToUnmap:
                    var dataMappingOperations = TryGetMappingExecutionStorageMappingOperations(mappingRunId);
                    return GetMappingCounterResults(dataMappingOperations, counterDescriptor, filter);

                case QcCounterType.MappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetMappingOperationResults(mappingRunId, filter, counterDescriptor.ConnectionId, topNumber, internalOperationResult));

                case QcCounterType.UnmappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperationResult>(SyncHistoryManager.GetUnmappingOperationResults(mappingRunId, filter, counterDescriptor.ConnectionId, topNumber, internalOperationResult));
                default:
                    throw new InvalidOperationException("Unknown counter type.");
            }
        }

        /// <summary>
        /// Dispatches on the runtime type of rootOperation. A TestModeOperation carries its own run
        /// and step ids, so its values come from that step's execution storage, while a
        /// SyncHistoryOperation is resolved through the sync history. A null rootOperation matches
        /// neither test and ends in the InvalidOperationException.
        /// </summary>
        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string attributeName, PropertyFilter[] filters)
        {
            // TestModeOperation is tested first, so an operation that matched both types would be
            // served from execution storage.
            if (rootOperation is TestModeOperation)
            {
                var tmpRootOperation = rootOperation as TestModeOperation;
                IWorkflowStepOperations dataOperations = TryGetWorkflowStepExecutionStorageOperations(tmpRootOperation.WorkflowRunId, tmpRootOperation.WorkflowStepRunId);
                // A step storage that no longer exists gives null rather than an exception.
                if (dataOperations == null) { return null; }
                return dataOperations.GetReferenceOperationValues(rootOperation, attributeName, filters, this.topNumber);
            }
            if (rootOperation is SyncHistoryOperation)
            {
                return SyncHistoryManager.GetReferenceOperationValues(rootOperation, attributeName, filters, this.topNumber);
            }

            throw new InvalidOperationException("Unknown type of rootOperation!");
        }

        /// <summary>
        /// Same dispatch as GetReferenceOperationValues, calling the back-sync variants on each
        /// backend.
        /// </summary>
        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string attributeName, PropertyFilter[] filters)
        {
            if (rootOperation is TestModeOperation)
            {
                var tmpRootOperation = rootOperation as TestModeOperation;
                IWorkflowStepOperations dataOperations = TryGetWorkflowStepExecutionStorageOperations(tmpRootOperation.WorkflowRunId, tmpRootOperation.WorkflowStepRunId);
                if (dataOperations == null) { return null; }
                return dataOperations.GetBackSyncReferenceOperationValues(rootOperation, attributeName, filters, this.topNumber);
            }
            if (rootOperation is SyncHistoryOperation)
            {
                return SyncHistoryManager.GetBackSyncReferenceOperationValues(rootOperation, attributeName, filters, this.topNumber);
            }

            throw new InvalidOperationException("Unknown type of rootOperation!");
        }

        /// <summary>
        /// Same dispatch again, with cookie forwarded unchanged to whichever backend is chosen.
        /// </summary>
        public IEnumerable<IOperation> GetNestedOperationValues(IOperation rootOperation, string cookie, OperationPropertyFilter[] filters)
        {
            if (rootOperation is TestModeOperation)
            {
                var tmpRootOperation = rootOperation as TestModeOperation;
                IWorkflowStepOperations dataOperations = TryGetWorkflowStepExecutionStorageOperations(tmpRootOperation.WorkflowRunId, tmpRootOperation.WorkflowStepRunId);
                if (dataOperations == null) { return null; }
                return dataOperations.GetNestedOperations(rootOperation, cookie, filters, this.topNumber);
            }
            if (rootOperation is SyncHistoryOperation)
            {
                return SyncHistoryManager.GetNestedOperations(rootOperation, cookie, filters, this.topNumber);
            }

            throw new InvalidOperationException("Unknown type of rootOperation!");
        }

        /// <summary>
        /// Get reference attribute values.
        /// </summary>
        public IEnumerable<SystemEntry> GetReferenceAttributeValues(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            // The import storage must belong to connectionId on the source or target side of the
            // step run; otherwise null is returned below.
            var dataReferenceAttributeValues = TryGetImportExecutionStorage(workflowRunId, stepRunId, connectionId);
            if (dataReferenceAttributeValues == null) { return null; }

            return dataReferenceAttributeValues.GetReferences(entry, refAttrName, filter, this.topNumber);
        }

        /// <summary>
        /// Reads from the step's operations rather than from import storage, and unlike
        /// GetReferenceAttributeValues passes no result limit.
        /// </summary>
        public IEnumerable<SystemEntry> GetSourceNotMappedReferenceAttributeValues(long workflowRunId, long stepRunId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            var dataWorkflowStepExecutionStorage = TryGetWorkflowStepExecutionStorage(workflowRunId, stepRunId);
            if (dataWorkflowStepExecutionStorage == null) { return null; }
            return dataWorkflowStepExecutionStorage.WorkflowStepOperations.GetSourceReferenceAttributeValuesNotMapped(entry, refAttrName, filter);
        }

        /// <summary>
        /// Mapping-run counterpart, where the import storage is found by connection id through the
        /// mapping execution storage.
        /// </summary>
        public IEnumerable<SystemEntry> GetReferenceAttributeValues(long mappingRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            var dataReferenceAttributeValues = TryGetImportExecutionStorage(mappingRunId, connectionId);
            if (dataReferenceAttributeValues == null) { return null; }

            return dataReferenceAttributeValues.GetReferences(entry, refAttrName, filter, this.topNumber);
        }

        /// <summary>
        /// QueryBySourceSide decides whether ConnectionId is matched against the source or the
        /// target connection of recorded operations; the object type, dates, filter and limit are
        /// forwarded the same way in both branches.
        /// </summary>
        public IEnumerable<IOperationResult> GetOperationResults(OperationResultsQueryFilter queryFilter)
        {
            IEnumerable<IOperationResult> operations = null;
            if (queryFilter.QueryBySourceSide)
            {
                operations = SyncHistoryManager.GetOperationResultsBySourceConnectionId(queryFilter.ConnectionId, queryFilter.ObjectType, queryFilter.FromDate, queryFilter.ToDate, queryFilter.Filter, this.topNumber);
            }
            else
            {
                operations = SyncHistoryManager.GetOperationResultsByTargetConnectionId(queryFilter.ConnectionId, queryFilter.ObjectType, queryFilter.FromDate, queryFilter.ToDate, queryFilter.Filter, this.topNumber);
            }

            return operations;
        }

        /// <summary>
        /// Get source objects that have the same AnchorAggregated property as the specified entry.
        /// </summary>
        public IEnumerable<SystemEntry> GetDuplicateAnchorSourceValues(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters)
        {
            // The connection id is used twice: here to pick the step's import storage, and in the
            // private overload to read the connection's unique id attributes that build the
            // anchor.
            IImportExecutionStorage importStorage = TryGetImportExecutionStorage(workflowRunId, workflowStepRunId, connectionId);
            return GetDuplicateAnchorSourceValues(importStorage, sourceEntry, connectionId, propertyFilters);
        }

        /// <summary>
        /// Mapping-run counterpart; the anchor is built and looked up the same way.
        /// </summary>
        public IEnumerable<SystemEntry> GetDuplicateAnchorSourceValues(long mappingRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters)
        {
            IImportExecutionStorage importStorage = TryGetImportExecutionStorage(mappingRunId, connectionId);
            return GetDuplicateAnchorSourceValues(importStorage, sourceEntry, connectionId, propertyFilters);
        }

        /// <summary>
        /// Classifies a source entry as DuplicateAnchor when its import storage counts at least one
        /// duplicate-anchor source object for the entry's anchor, and None otherwise.
        /// </summary>
        public InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId)
        {
            IImportExecutionStorage importStorage = TryGetImportExecutionStorage(workflowRunId, workflowStepRunId, connectionId);
            return GetInfoMessageType(importStorage, sourceEntry, connectionId);
        }

        /// <summary>
        /// Mapping-run counterpart of the classification above.
        /// </summary>
        public InfoObjectType GetInfoMessageType(long mappingRunId, SystemEntry sourceEntry, Guid connectionId)
        {
            IImportExecutionStorage importStorage = TryGetImportExecutionStorage(mappingRunId, connectionId);
            return GetInfoMessageType(importStorage, sourceEntry, connectionId);
        }

        /// <summary>
        /// Related objects come from the run's mapping operations, so connectionId is passed to
        /// that query rather than used to pick an import storage.
        /// </summary>
        public IEnumerable<SystemEntry> GetRelatedObjects(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            var dataStorage = TryGetMappingExecutionStorage(mappingRunId);
            return dataStorage.MappingOperations.GetRelatedObjects(connectionId, entry, topNumber);
        }

        /// <summary>
        /// Workflow-step counterpart, running the same query on the step run's mapping operations.
        /// </summary>
        public IEnumerable<SystemEntry> GetRelatedObjects(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry)
        {
            var dataStorage = TryGetWorkflowStepExecutionStorage(workflowRunId, workflowStepRunId);
            return dataStorage.MappingOperations.GetRelatedObjects(connectionId, entry, topNumber);
        }

        /// <summary>
        /// Sets the limit used by all later queries on this instance. Zero and negative values are
        /// rejected, so the initial -1 cannot be restored through this method. Example: 1 is
        /// accepted, 0 throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetResultsLimit(int topNumber)
        {
            if (topNumber < 1)
            {
                // The exception carries the parameter name and the rejected value along with the
                // message.
                throw new ArgumentOutOfRangeException("topNumber", topNumber, "Limit of results should not be less than one object!");
            }
            this.topNumber = topNumber;
        }

        /// <summary>
        /// Delegates to the clear-history manager; nothing is cached here.
        /// </summary>
        public ClearSyncHistorySettings GetManualClearSyncHistorySettings()
        {
            return ClearSyncHistoryManager.GetManualClearSyncHistorySettings();
        }

        /// <summary>
        /// startClear is passed through with the settings, leaving it to the manager whether
        /// clearing begins.
        /// </summary>
        public void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear)
        {
            ClearSyncHistoryManager.SaveManualClearSyncHistorySettings(settings, startClear);
        }
        #endregion

        #region private method

        /// <summary>
        /// Merges two operation result sequences into one stream ordered by OperationTime, newest
        /// first, provided each input is already ordered newest first. Output stops after topNumber
        /// items when topNumber is positive. Example: first with times 10 and 7, second with 9 and
        /// 8, yields 10, 9, 8, 7. Being an iterator, nothing runs until enumeration starts.
        /// </summary>
        private static IEnumerable<IOperationResult> ConcatenateSortedOperationResults(IEnumerable<IOperationResult> first,
            IEnumerable<IOperationResult> second, int topNumber)
        {
            // A non-positive limit gets a buffer of 1000; otherwise the limit is capped at 2000.
            // Example: -1 gives 1000, 50 gives 50, 5000 gives 2000.
            int bufferSize = topNumber <= 0 ? 1000 : Math.Min(topNumber, 2000);
            // Both inputs are wrapped in InternalAsyncIterator with the same buffer size and
            // thread-pool setting before being enumerated.
            var firstIterator = new InternalAsyncIterator<IOperationResult>(first);
            firstIterator.BufferSize = bufferSize;
            firstIterator.UseThreadPool = true;
            var secondIterator = new InternalAsyncIterator<IOperationResult>(second);
            secondIterator.BufferSize = bufferSize;
            secondIterator.UseThreadPool = true;
            // The using blocks dispose both enumerators when the loop finishes, when yield break
            // stops early, or when the consumer stops enumerating.
            using (var firstEnumerator = firstIterator.GetEnumerator())
            using (var secondEnumerator = secondIterator.GetEnumerator())
            {
                // Each side keeps one lookahead item, and null marks an exhausted side, so a null
                // element inside an input would also end that side.
                var current = MoveNextAndGetCurrent(firstEnumerator);
                var nextOne = MoveNextAndGetCurrent(secondEnumerator);
                int count = 0;
                // Runs until both sides are exhausted; once one side is null the comparison always
                // picks the other.
                while (current != null || nextOne != null)
                {
                    // Ties go to the first sequence, so for equal times the first input's item is
                    // emitted before the second's.
                    var isFirstOperationResultLater = IsFirstOperationResultLater<IOperation>(current, nextOne);
                    yield return isFirstOperationResultLater ? current : nextOne;
                    ++count;
                    // The count is checked after yielding, so exactly topNumber items are produced
                    // when enough exist; with a non-positive topNumber the loop runs to the end of
                    // both inputs.
                    if (topNumber > 0 && count >= topNumber)
                    {
                        yield break;
                    }
                    // Only the side whose item was just emitted advances, keeping the other side's
                    // lookahead for the next comparison.
                    if (isFirstOperationResultLater)
                    {
                        current = MoveNextAndGetCurrent(firstEnumerator);
                    }
                    else
                    {
                        nextOne = MoveNextAndGetCurrent(secondEnumerator);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when first should be emitted: both present and first at least as late as
        /// second, or second absent. Example: first null with second present gives false; both null
        /// gives true, but the merge loop has already stopped by then.
        /// </summary>
        private static bool IsFirstOperationResultLater<T>(IOperationResult<T> first, IOperationResult<T> second)
        {
            if (first != null && second != null)
            {
                return first.OperationTime >= second.OperationTime;
            }
            return second == null;
        }

        /// <summary>
        /// Returns default, null for reference types, once the enumerator is exhausted, which is
        /// how the merge detects the end of a side.
        /// </summary>
        private static T MoveNextAndGetCurrent<T>(IEnumerator<T> enumerator)
        {
            return enumerator.MoveNext() ? enumerator.Current : default(T);
        }

        /// <summary>
        /// Returns whatever the execution storage manager gives for the pair of ids; callers in
        /// this class treat null as no storage for that step run.
        /// </summary>
        private IWorkflowStepExecutionStorage TryGetWorkflowStepExecutionStorage(long workflowRunId, long stepRunId)
        {
            return DbManagers.ExecutionStorageManager.GetWorkflowStepExecutionStorage(workflowRunId, stepRunId);
        }

        /// <summary>
        /// Null-propagating wrapper, so a missing step storage gives null instead of an exception.
        /// </summary>
        private IWorkflowStepOperations TryGetWorkflowStepExecutionStorageOperations(long workflowRunId, long stepRunId)
        {
            var dataStorage = TryGetWorkflowStepExecutionStorage(workflowRunId, stepRunId);
            return dataStorage == null ? null : dataStorage.WorkflowStepOperations;
        }

        /// <summary>
        /// Same wrapper, returning the step's mapping operations.
        /// </summary>
        private IMappingOperations TryGetWorkflowStepExecutionStorageMappingOperations(long workflowRunId, long stepRunId)
        {
            var dataStorage = TryGetWorkflowStepExecutionStorage(workflowRunId, stepRunId);
            return dataStorage == null ? null : dataStorage.MappingOperations;
        }

        /// <summary>
        /// A step run holds a source and a target import storage, and the one whose ConnectionId
        /// equals connectionId is returned. The source side is checked first, so if both sides
        /// share a connection the source storage wins. No match or no storage gives null.
        /// </summary>
        private IImportExecutionStorage TryGetImportExecutionStorage(long workflowRunId, long stepRunId, Guid connectionId)
        {
            var dataStorage = TryGetWorkflowStepExecutionStorage(workflowRunId, stepRunId);
            if (dataStorage != null && dataStorage.SourceImportStorage.ConnectionId == connectionId)
            {
                return dataStorage.SourceImportStorage;
            }
            if (dataStorage != null && dataStorage.TargetImportStorage.ConnectionId == connectionId)
            {
                return dataStorage.TargetImportStorage;
            }
            return null;
        }

        /// <summary>
        /// Mapping runs are found by a single id, unlike step runs, which need the workflow run id
        /// as well.
        /// </summary>
        private IMappingExecutionStorage TryGetMappingExecutionStorage(long mappingRunId)
        {
            return DbManagers.ExecutionStorageManager.GetMappingExecutionStorage(mappingRunId);
        }

        /// <summary>
        /// Null-propagating wrapper for the mapping run's mapping operations.
        /// </summary>
        private IMappingOperations TryGetMappingExecutionStorageMappingOperations(long mappingRunId)
        {
            var dataStorage = TryGetMappingExecutionStorage(mappingRunId);
            return dataStorage == null ? null : dataStorage.MappingOperations;
        }

        /// <summary>
        /// Leaves the choice of storage for connectionId to the mapping execution storage; only a
        /// missing run is turned into null here.
        /// </summary>
        private IImportExecutionStorage TryGetImportExecutionStorage(long mappingRunId, Guid connectionId)
        {
            var dataStorage = TryGetMappingExecutionStorage(mappingRunId);
            if (dataStorage != null)
            {
                return dataStorage.GetImportStorage(connectionId);
            }
            return null;
        }

        /// <summary>
        /// Maps each of the four import counter types to its storage query with the shared limit. A
        /// null storage gives null. Any other counter type throws, but the public callers route
        /// only these four here.
        /// </summary>
        private EnumerableDescriptor GetImportCounterResults(IImportExecutionStorage dataSource, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            if (dataSource == null) { return null; }
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.ImportedObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetImportedObjects(filter, topNumber));

                case QcCounterType.FilteredObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetImportedFilteredObjects(filter, topNumber));

                case QcCounterType.NotFilteredObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetImportedNotFilteredObjects(filter, topNumber));

                case QcCounterType.ImportObjectsArrangedFromDuplicates:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetImportInfoObjects(filter, topNumber));
                default:
                    throw new InvalidOperationException("Invalid counter type.");
            }
        }

        /// <summary>
        /// Same pattern for the six mapping counters. The AlreadyMapped, ObjectsToMap and
        /// ObjectsToUnmap queries return mapping operations and take the filter before the
        /// connection id, while the ambiguity and not-mapped queries return entries and take the
        /// connection id first.
        /// </summary>
        private EnumerableDescriptor GetMappingCounterResults(IMappingOperations dataSource, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            if (dataSource == null) { return null; }
            switch (counterDescriptor.CounterType)
            {
                case QcCounterType.AlreadyMappedObjects:
                    return EnumerableDescriptor.Create<IMappingOperation>(dataSource.GetAlreadyMappedOperations(filter, counterDescriptor.ConnectionId, topNumber));
                case QcCounterType.AmbiguityObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetAmbiguityObjects(counterDescriptor.ConnectionId, filter, topNumber));
                case QcCounterType.NotMappedObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetNotMappedObjects(counterDescriptor.ConnectionId, filter, topNumber));
                case QcCounterType.NotMappedAndAmbiguityObjects:
                    return EnumerableDescriptor.Create<SystemEntry>(dataSource.GetNotMappedAndAmbiguityObjects(counterDescriptor.ConnectionId, filter, topNumber));
                case QcCounterType.ObjectsToMap:
                    return EnumerableDescriptor.Create<IMappingOperation>(dataSource.GetNewMappingOperations(filter, counterDescriptor.ConnectionId, topNumber));
                case QcCounterType.ObjectsToUnmap:
                    return EnumerableDescriptor.Create<IMappingOperation>(dataSource.GetClearMappingOperations(filter, counterDescriptor.ConnectionId, topNumber));

                default:
                    throw new InvalidOperationException("Invalid counter type.");
            }
        }

        /// <summary>
        /// Returns names of reference attributes that were loaded for specified object.
        /// </summary>
        /// <param name="dataSource">Import execution storage</param>
        /// <param name="entry">Source object</param>
        private IEnumerable<string> GetLoadedReferenceAttributes(IImportExecutionStorage dataSource, SystemEntry entry)
        {
            // by default return empty array of attributes
            IEnumerable<string> res = EmptyArray<String>.Instance;
            // Both the storage and the entry must be present; otherwise the caller gets an empty
            // sequence, never null.
            if (dataSource != null && entry != null)
            {
                res = dataSource.GetLoadedReferenceAttributes(entry);
            }
            return res;
        }

        /// <summary>
        /// Returns source object that is parent for specified object.
        /// </summary>
        /// <param name="dataSource">Import execution storage</param>
        /// <param name="entry">Object whose parent should be found</param>
        /// <returns>Parent object</returns>
        private SystemEntry GetLoadedParent(IImportExecutionStorage dataSource, SystemEntry entry)
        {
            // Stays null when the storage or the entry is missing, so callers cannot tell those
            // cases apart from the result alone.
            SystemEntry res = null;
            if (dataSource != null && entry != null)
            {
                res = dataSource.GetParent(entry);
            }
            return res;
        }

        private InfoObjectType GetInfoMessageType(IImportExecutionStorage importStorage, SystemEntry sourceEntry, Guid connectionId)
        {
            // The connection is read from configuration to get its unique id attributes for the
            // anchor; an unknown id raises a plain Exception rather than returning None.
            var connection = ConnectionConfigManager.GetConnectionById(connectionId);
            if (connection == null)
            {
                throw new Exception(string.Format("Connection <<{0}>> not found", connectionId));
            }
            // The anchor is a Guid built from the entry and the connection's unique id attributes,
            // and the storage is asked how many duplicate-anchor source objects share it.
            var anchorGuid = AnchorBuilder.CreateAnchor(sourceEntry, connection.UniqueIdAttributes);
            if (importStorage.GetDuplicateAnchorSourceObjectsCount(anchorGuid) > 0)
            {
                return InfoObjectType.DuplicateAnchor;
            }
            return InfoObjectType.None;
        }

        private IEnumerable<SystemEntry> GetDuplicateAnchorSourceValues(IImportExecutionStorage importStorage, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters)
        {
            // The connection is validated before sourceEntry, so an unknown connection is reported
            // even when the entry is also null.
            var connection = ConnectionConfigManager.GetConnectionById(connectionId);
            if (connection == null)
            {
                throw new Exception(string.Format("Connection <<{0}>> not found", connectionId));
            }
            if (sourceEntry == null)
            {
                throw new ArgumentNullException("sourceEntry");
            }
            Guid anchor = AnchorBuilder.CreateAnchor(sourceEntry, connection.UniqueIdAttributes);
            // The duplicate lookup is bounded by the shared result limit, unlike the count used by
            // GetInfoMessageType.
            return importStorage.GetDuplicateAnchorSourceObjects(anchor, propertyFilters, topNumber);
        }
        #endregion

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Result limit forwarded to the limited storage and history queries; it stays -1 until
        /// SetResultsLimit stores a value of at least 1.
        /// </summary>
        private int topNumber = -1;
    }
}
