using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Read-only view over one workflow step run. Every query is scoped by the summary's
    /// WorkflowRunId and StepRunId and delegates to the history manager, so this class holds no
    /// result data itself.
    /// </summary>
    public class QcWorkflowStepRunDetailsProvider
    {
        #region Member variables

        /// <summary>
        /// Holds the counter set and the run, step and connection ids used by every query.
        /// </summary>
        private readonly QcWorkflowStepRunSummary runSummary;

        private readonly QcSyncHistoryManager syncHistory;

        #endregion

        #region Constructor

        /// <summary>
        /// Internal so that instances come from the history manager, which pairs itself with the
        /// summary. Neither argument is checked for null, and a null argument fails only on first
        /// use.
        /// </summary>
        internal QcWorkflowStepRunDetailsProvider(QcSyncHistoryManager syncHistory,
                                                  QcWorkflowStepRunSummary runSummary)
        {
            this.syncHistory = syncHistory;
            this.runSummary = runSummary;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns all processed objects by module within a step run for source system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>All processed objects by module within a step run for source system</returns>
        public IEnumerable<SystemEntry> GetSourceProcessedObjects(QcEntryFilter filter = null)
        {
            // The remaining entry queries differ only in which counter of the summary they read. A
            // counter missing from the set yields an empty result.
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SourceProcessedObjects, filter);
        }

        /// <summary>
        /// Returns objects formed from Duplicates Source
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Objects formed from Duplicates Source</returns>
        public IEnumerable<SystemEntry> GetObjectsFormedFromDuplicatesInSrc(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SrcObjectsFormedFromDuplicates,
                                                  filter);
        }

        /// <summary>
        /// Returns objects out of scope for source system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Out of scope for source system</returns>
        public IEnumerable<SystemEntry> GetSourceOutOfScopeObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SourceOutOfScopeObjects, filter);
        }        

        /// <summary>
        /// Returns objects in scope for source system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Objects in scope for source system</returns>
        public IEnumerable<SystemEntry> GetSourceInScopeObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SourceInScopeObjects, filter);
        }
        
        /// <summary>
        /// Returns objects in source system that are not mapped
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Not mapped objects in source system</returns>
        public IEnumerable<SystemEntry> GetSourceNotMappedObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SourceNotMappedObjects, filter);
        }        

        /// <summary>
        /// Returns objects in source system that are ambiguties
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Ambiquities</returns>
        public IEnumerable<SystemEntry> GetSourceAmbiguities(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.SourceAmbiguities, filter);
        }
        
        /// <summary>
        /// Returns all processed objects by module within a step run for target system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>All processed objects by module within a step run for target system</returns>
        public IEnumerable<SystemEntry> GetTargetProcessedObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TargetProcessedObjects, filter);
        }

        /// <summary>
        /// Returns objects formed from Duplicates Target
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Objects formed from Duplicates Target</returns>
        public IEnumerable<SystemEntry> GetObjectsFormedFromDuplicatesInTgt(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TgtObjectsFormedFromDuplicates,
                                                  filter);
        }

        /// <summary>
        /// Returns objects out of scope for target system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Out of scope for target system</returns>
        public IEnumerable<SystemEntry> GetTargetOutOfScopeObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TargetOutOfScopeObjects, filter);
        }        

        /// <summary>
        /// Returns objects in scope for target system
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Objects in scope for target system</returns>
        public IEnumerable<SystemEntry> GetTargetInScopeObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TargetInScopeObjects, filter);
        }
        
        /// <summary>
        /// Returns objects in target system that are not mapped
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Not mapped objects in target system</returns>
        public IEnumerable<SystemEntry> GetTargetNotMappedObjects(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TargetNotMappedObjects, filter);
        }

        /// <summary>
        /// Returns objects in target system that are ambiguties
        /// </summary>
        /// <param name="filter">Optional filter - filters objects by type and/or import change type</param>
        /// <returns>Ambiquities</returns>
        public IEnumerable<SystemEntry> GetTargetAmbiguities(QcEntryFilter filter = null)
        {
            return GetCounterResultsAsSystemEntry(runSummary.WorkflowStepRunCounters.TargetAmbiguities, filter);
        }

        /// <summary>
        /// Returns object pairs that were mapped in run
        /// </summary>
        /// <param name="filter">Optional filter - filters pairs by types and/or connection</param>
        /// <returns>Object pairs that were mapped in run</returns>
        public IEnumerable<QcMappedObjectsPair> GetMappedObjects(QcMappedObjectsPairFilter filter = null)
        {
            var counter = runSummary.WorkflowStepRunCounters.MappedObjects;
            // Connection switching happens only with a filter and a primary counter that carries
            // an internal counter. With no filter the primary counter is always used, and a null
            // primary counter falls through to the empty result in the helper.
            if (filter != null && counter != null && counter.InternalCounter != null)
            {
                var connectionId = filter.ConnectionId;
                var objCounterDescriptor = counter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                // When the primary counter's descriptor names a different connection than the
                // filter asks for, the alternate counter is tried. The primary is kept if the
                // alternate's descriptor also fails to match, so a filter for an unknown
                // connection still queries the primary counter.
                if (objCounterDescriptor != null && objCounterDescriptor.ConnectionId != connectionId)
                {
                    var proposedCounter = runSummary.WorkflowStepRunCounters.MappedObjects1;
                    var proposedObjCounterDescriptor = proposedCounter != null && proposedCounter.InternalCounter != null
                        ? proposedCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor : null;
                    // The switch needs an exact ConnectionId match on the alternate descriptor. A
                    // descriptor of another type yields null from the cast, and the primary
                    // counter stays.
                    if (proposedObjCounterDescriptor != null && proposedObjCounterDescriptor.ConnectionId == connectionId)
                    {
                        counter = proposedCounter;
                    }
                }
            }
            // The same filter that chose the counter is also passed on to the query. So the
            // connection choice here narrows which counter is read, and the history manager can
            // still filter rows inside it.
            return GetCounterResultsAsMappingOperations(counter, filter);
        }

        /// <summary>
        /// Returns object pairs that are waiting to be mapped
        /// </summary>
        /// <param name="filter">Optional filter - filters pairs by types and/or connection</param>
        /// <returns>Object pairs waiting to be mapped</returns>
        public IEnumerable<QcMappedObjectsPair> GetObjectsToMap(QcMappedObjectsPairFilter filter = null)
        {
            var counter = runSummary.WorkflowStepRunCounters.ObjectsToMap;
            if (filter != null && counter != null && counter.InternalCounter != null)
            {
                var connectionId = filter.ConnectionId;
                var objCounterDescriptor = counter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                // Same two-counter choice as in GetMappedObjects, here between ObjectsToMap and
                // ObjectsToMap1. A match on the primary descriptor, or a descriptor of another
                // type, keeps the primary counter.
                if (objCounterDescriptor != null && objCounterDescriptor.ConnectionId != connectionId)
                {
                    var proposedCounter = runSummary.WorkflowStepRunCounters.ObjectsToMap1;
                    var proposedObjCounterDescriptor = proposedCounter != null && proposedCounter.InternalCounter != null
                        ? proposedCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor : null;
                    if (proposedObjCounterDescriptor != null && proposedObjCounterDescriptor.ConnectionId == connectionId)
                    {
                        counter = proposedCounter;
                    }
                }
            }            
            return GetCounterResultsAsMappingOperations(counter, filter);
        }

        /// <summary>
        /// Returns list of mapping result that were commited in this run
        /// </summary>  
        /// <param name="filter">Optional filter - filters mapping results by connection and/or status</param>
        /// <param name="qcMappingOperationResultToStart">Optional mapping result that will designate where to start counters retrieval from (used when paging)</param>
        /// <returns>List of Quick Connect mapped objects</returns>
        public IEnumerable<QcMappingOperationResult> GetObjectsMappedInThisRun(QcMappedObjectsPairFilter filter,
                                                                               QcMappingOperationResult
                                                                                   qcMappingOperationResultToStart = null)
        {
            var counter = runSummary.WorkflowStepRunCounters.ObjectsMappedInThisRun;
            if (filter != null && counter != null && counter.InternalCounter != null)
            {
                var connectionId = filter.ConnectionId;
                var objCounterDescriptor = counter.InternalCounter.Descriptor as ObjectsCounterDescriptor;
                // Same two-counter choice as in GetMappedObjects, here between
                // ObjectsMappedInThisRun and ObjectsMappedInThisRun1. Only an exact ConnectionId
                // match on the alternate replaces the primary.
                if (objCounterDescriptor != null && objCounterDescriptor.ConnectionId != connectionId)
                {
                    var proposedCounter = runSummary.WorkflowStepRunCounters.ObjectsMappedInThisRun1;
                    var proposedObjCounterDescriptor = proposedCounter != null && proposedCounter.InternalCounter != null
                        ? proposedCounter.InternalCounter.Descriptor as ObjectsCounterDescriptor : null;
                    if (proposedObjCounterDescriptor != null && proposedObjCounterDescriptor.ConnectionId == connectionId)
                    {
                        counter = proposedCounter;
                    }
                }
            }
            return GetCounterResultsAsMappingOperationResults(counter, filter, qcMappingOperationResultToStart);
        }

        /// <summary>
        /// Returns list of all mapping results that were commited in this run        
        /// </summary>  
        /// <param name="qcMappingOperationResultToStart">Optional mapping result that will designate where to start counters retrieval from (used when paging)</param>
        /// <returns>List of Quick Connect mapped objects</returns>
        public IEnumerable<QcMappingOperationResult> GetObjectsMappedInThisRun(
            QcMappingOperationResult qcMappingOperationResultToStart = null)
        {
            // Without a filter there is no connection to match, so the primary counter is always
            // read and the alternate is never considered.
            var counter = runSummary.WorkflowStepRunCounters.ObjectsMappedInThisRun;            
            return GetCounterResultsAsMappingOperationResults(counter, null, qcMappingOperationResultToStart);
        }

        /// <summary>
        /// Returns operations that are to be executed in step run
        /// </summary>
        /// <param name="filter">Optional filter - filters operations by op type, connection, and import change type</param>
        /// <returns>Returns operations that are to be executed in step run</returns>
        public IEnumerable<QcOperation> GetOperationsToExecute(QcOperationsFilter filter = null)
        {
            return GetCounterResultsAsOperations(runSummary.WorkflowStepRunCounters.OperationsToExecute, filter);
        }

        /// <summary>
        /// Returns operations that are to be executed in step run, but will fail
        /// </summary>
        /// <param name="filter">Optional filter - filters operations by op type, connection, and import change type</param>        
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>
        /// <returns>Returns operations that are to be executed in step run, but will fail</returns>
        public IEnumerable<QcOperationResult> GetOperationsToExecuteErrors(QcOperationsFilter filter,
                                                                           QcOperationResult qcOperationResultToStart =
                                                                               null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.OperationsToExecuteErrors,
                                                       filter, qcOperationResultToStart);
        }

        /// <summary>
        /// Returns operations that are to be executed in step run, but will fail
        /// </summary>        
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>
        /// <returns>>Returns operations that are to be executed in step run, but will fail</returns>
        public IEnumerable<QcOperationResult> GetOperationsToExecuteErrors(
            QcOperationResult qcOperationResultToStart = null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.OperationsToExecuteErrors,
                                                       null, qcOperationResultToStart);
        }

        /// <summary>
        /// Returns successed operations in step run
        /// </summary>
        /// <param name="filter">Optional filter - filters operations by op type, connection, and import change type</param>        
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>
        /// <returns>Successed operations in step run</returns>
        public IEnumerable<QcOperationResult> GetSuccessOperations(QcOperationsFilter filter,
                                                                   QcOperationResult qcOperationResultToStart = null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.SuccessOperations, filter,
                                                        qcOperationResultToStart);
        }

        /// <summary>
        /// Returns successed operations in step run
        /// </summary>        
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>
        /// <returns>Successed operations in step run</returns>
        public IEnumerable<QcOperationResult> GetSuccessOperations(QcOperationResult qcOperationResultToStart = null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.SuccessOperations, null,
                                                        qcOperationResultToStart);
        }

        /// <summary>
        /// Returns failed operations in step run
        /// </summary>
        /// <param name="filter">Optional filter - filters operations by op type, connection, and import change type</param>
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>        
        /// <returns>Failed operations in step run</returns>
        public IEnumerable<QcOperationResult> GetFailedOperations(QcOperationsFilter filter,
                                                                  QcOperationResult qcOperationResultToStart = null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.FailedOperations, filter,
                                                        qcOperationResultToStart);
        }

        /// <summary>
        /// Returns failed operations in step run
        /// </summary>
        /// <param name="qcOperationResultToStart">Optional operation result to start operations retrieval (used when paging results).
        /// If not specified, retrieval starts from the first operation (so results will be returned in chunks)</param>
        /// <returns>Failed operations in step run</returns>
        public IEnumerable<QcOperationResult> GetFailedOperations(QcOperationResult qcOperationResultToStart = null)
        {
            return GetCounterResultsAsOperationResults(runSummary.WorkflowStepRunCounters.FailedOperations, null,
                                                        qcOperationResultToStart);
        }

        /// <summary>
        /// Returns entry duplicates in source system
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <param name="filter">Optional filter to filter entries by</param>
        /// <returns>Entry duplicates in source system</returns>
        public IEnumerable<SystemEntry> GetDuplicatesInSrc(SystemEntry systemEntry, QcEntryFilter filter)
        {
            // Duplicates are looked up per entry, so a null entry is rejected before any query.
            // The filter is not checked and goes through as given.
            if (systemEntry == null)
            {
                throw new ArgumentNullException("systemEntry");
            }
            // The source and target variants differ only in the connection id taken from the run
            // summary. The run and step ids scope the lookup to this one step run.
            return syncHistory.GetDuplicateAnchorEntries(runSummary.WorkflowRunId, runSummary.StepRunId, systemEntry,
                                                          runSummary.SourceConnectionId, filter);
        }

        /// <summary>
        /// Returns entry duplicates in target system
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <param name="filter">Optional filter to filter entries by</param>
        /// <returns>Entry duplicates in target system</returns>
        public IEnumerable<SystemEntry> GetDuplicatesInTgt(SystemEntry systemEntry, QcEntryFilter filter)
        {
            if (systemEntry == null)
            {
                throw new ArgumentNullException("systemEntry");
            }
            // Uses the target connection of the run summary. Otherwise it is identical to the
            // source lookup.
            return syncHistory.GetDuplicateAnchorEntries(runSummary.WorkflowRunId, runSummary.StepRunId, systemEntry,
                                                          runSummary.TargetConnectionId, filter);
        }

        /// <summary>
        /// Returns related objects (2nd level only, no chaining) for specified entry
        /// and connection
        /// </summary>
        /// <param name="connectionId">Connection Identifier</param>
        /// <param name="entry">Entry from counter</param>
        /// <returns>Returns related objects</returns>
        public IEnumerable<SystemEntry> GetRelatedObjects(Guid connectionId, SystemEntry entry)
        {
            // A null entry is rejected here. The connection id is taken from the caller rather
            // than the run summary, so any connection can be queried for this step run.
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            return syncHistory.GetRealedObjects(runSummary.WorkflowRunId, runSummary.StepRunId, connectionId, entry);
        }

        /// <summary>
        /// Returns available reference attributes loaded on processed entry (has the list of all loaded attributes with their values)
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <returns>Reference attributes loaded on processed entry</returns>
        public QcAttributeNameCollection GetAvailableSrcReferenceAttributes(SystemEntry systemEntry)
        {
            // The systemEntry argument is not null-checked here, unlike the duplicate and
            // related-object lookups. Any check is left to the history manager.
            return syncHistory.GetLoadedReferenceAttributes(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                             runSummary.SourceConnectionId, systemEntry);
        }

        /// <summary>
        /// Returns available reference attributes loaded on processed entry (has the list of all loaded attributes with their values)
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <returns>Reference attributes loaded on processed entry</returns>
        public QcAttributeNameCollection GetAvailableTgtReferenceAttributes(SystemEntry systemEntry)
        {
            return syncHistory.GetLoadedReferenceAttributes(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                             runSummary.TargetConnectionId, systemEntry);
        }

        /// <summary>
        /// Returns reference attribute values contained in operation payload
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="filter">Optional tilter</param>
        /// <returns>Reference attribute values contained in operation payload</returns>
        public IEnumerable<SystemEntry> GetSrcReferenceAttributeValues(SystemEntry systemEntry, string attributeName, QcEntryFilter filter = null)
        {
            // Scoped to the source connection and this step run. A null filter is allowed by the
            // default value and is passed on as is.
            return syncHistory.GetReferenceAttributeValues(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                            runSummary.SourceConnectionId, systemEntry,
                                                            attributeName, filter);
        }

        /// <summary>
        /// Returns reference attribute values contained in operation payload
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="filter">Optional tilter</param>
        /// <returns>Reference attribute values contained in operation payload</returns>
        public IEnumerable<SystemEntry> GetTgtReferenceAttributeValues(SystemEntry systemEntry, string attributeName, QcEntryFilter filter = null)
        {
            // Same query as the source variant, with the target connection of the run summary.
            return syncHistory.GetReferenceAttributeValues(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                            runSummary.TargetConnectionId, systemEntry,
                                                            attributeName, filter);
        }

        /// <summary>
        /// Returns operations which have reference attributes in import payload for target system
        /// </summary>
        /// <param name="rootOperation">Ext(s) preceding operation</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="filter">Optional filter to filter entries (including reference attribute values inside)</param>
        /// <returns>Operations which have reference attributes in import payload for target system</returns>
        public IEnumerable<QcReferenceAttributeOperation> GetOperationsForTgtReferenceAttributeValues(
            QcOperation rootOperation, string attributeName, QcEntryFilter filter = null)
        {
            // Not scoped by run or step ids. The root operation alone identifies where the lookup
            // applies.
            return syncHistory.GetOperationsForTgtReferenceAttributeValues(rootOperation, attributeName, filter);
        }        

        /// <summary>
        /// Returns values of source referencing attribute that have not been mapped
        /// </summary>
        /// <param name="systemEntry">Processed entry</param>
        /// <param name="attributeName">Attribute name</param>
        /// <param name="filter">Optional tilter</param>
        /// <returns>values of source referencing attribute that have not been mapped</returns>
        public IEnumerable<SystemEntry> GetValuesOfNotMappedSrcReferenceAttribute(SystemEntry systemEntry, string attributeName, QcEntryFilter filter = null)
        {
            // No connection id is passed. The history manager's method name ties this query to the
            // source side.
            return syncHistory.GetSourceNotMappedReferenceAttributeValues(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                                           systemEntry, attributeName, filter);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns object results of counter result set
        /// </summary>
        /// <param name="counter">Counter from counter set</param>
        /// <returns>SystemEntry detils of counter result</returns>
        private IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(QcCounter counter, QcEntryFilter filter)
        {
            // A counter that is absent from the run's counter set, or has no internal counter,
            // yields a shared empty array, so callers can enumerate without null checks.
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<SystemEntry>.Instance;
            }
            // The descriptor is cast with "as". A descriptor that is not an objects descriptor is
            // passed on as null instead of failing at this point.
            return syncHistory.GetCounterResultsAsSystemEntry(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                               counter.InternalCounter.Descriptor as
                                                               ObjectsCounterDescriptor, filter);
        }

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="counter">Counter from counter set</param>
        /// <param name="filter">Optional filter - filters pairs by types and/or connection</param>
        /// <returns>List of Quick Connect mapping operations</returns>
        private IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(QcCounter counter,QcMappedObjectsPairFilter filter)
        {
            // Same empty-result rule as for system entries. The cast to ObjectsCounterDescriptor
            // may hand null onward when the descriptor is of another kind.
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcMappedObjectsPair>.Instance;
            }
            return syncHistory.GetCounterResultsAsMappingOperations(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                                     counter.InternalCounter.Descriptor as
                                                                     ObjectsCounterDescriptor, filter);
        }

        /// <summary>
        /// Returns mapping operations of counter result set
        /// </summary>
        /// <param name="counter">Counter from counter set</param>
        /// <param name="filter">Optional filter - filters pairs by types and/or connection</param>
        /// <param name="qcMappingOperationResultToStart">Optional mapping result where to start (used when results paging)</param>
        /// <returns>List of Quick Connect mapping operations</returns>
        private IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(
            QcCounter counter, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart)
        {
            // A missing counter returns the shared empty array, so paging callers see no results
            // rather than an exception. Unlike the operation-results helper, the paging marker is
            // passed through whole.
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcMappingOperationResult>.Instance;
            }
            return syncHistory.GetCounterResultsAsMappingOperationResults(runSummary.WorkflowRunId,
                                                                           runSummary.StepRunId,
                                                                           counter.InternalCounter.Descriptor as
                                                                           ObjectsCounterDescriptor, filter,
                                                                           qcMappingOperationResultToStart);
        }

        /// <summary>
        /// Returns operations of counter result set
        /// </summary>
        /// <param name="counter">Counter from counter set</param>
        /// <param name="qcOperationsFilter">Optional filter - filters operations by op type, connection, and import change type</param>
        /// <returns>List of Quick Connect operations</returns>
        private IEnumerable<QcOperation> GetCounterResultsAsOperations(QcCounter counter, QcOperationsFilter qcOperationsFilter)
        {
            // Operation counters use OperationsCounterDescriptor rather than the objects
            // descriptor used for entry and mapping counters. Passing the wrong counter kind gives
            // a null descriptor downstream.
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcOperation>.Instance;
            }
            return syncHistory.GetCounterResultsAsOperations(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                              counter.InternalCounter.Descriptor as
                                                              OperationsCounterDescriptor, qcOperationsFilter);
        }

        /// <summary>
        /// Shared by the failed, successful and to-execute-error queries. A missing counter or
        /// internal counter gives an empty array instead of a query, and the optional result marks
        /// where a page starts.
        /// </summary>
        private IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults(QcCounter counter, QcOperationsFilter qcOperationsFilter,
            QcOperationResult qcOperationResult)
        {
            if (counter == null || counter.InternalCounter == null)
            {
                return EmptyArray<QcOperationResult>.Instance;
            }
            // Only the wrapped internal result of the paging marker goes to the history manager. A
            // null marker becomes a null start, which the parameter docs describe as retrieval
            // from the first operation.
            var operationResultToStart = qcOperationResult != null ? qcOperationResult.InternalOperationResult : null;
            // The descriptor is cast with "as", so a counter whose descriptor is not an operations
            // descriptor reaches the history manager as null rather than throwing here.
            return syncHistory.GetCounterResultsAsOperationResults(runSummary.WorkflowRunId, runSummary.StepRunId,
                                                              counter.InternalCounter.Descriptor as
                                                              OperationsCounterDescriptor, qcOperationsFilter, operationResultToStart);
        }

        #endregion
    }
}
