using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// The sync history of a remote service, read through its QcSyncHistory endpoint. Lists come
    /// in pages from a channel the service opens for the query; each enumeration keeps its own
    /// session open until it ends and then disposes the channel.
    /// </summary>
    internal class RemoteQcSyncHistoryManager : QcSyncHistoryManager
    {
        private const int PageSize = 100;

        private readonly Func<ClientWrapper<IQcSyncHistory>> createClient;

        internal RemoteQcSyncHistoryManager(Func<ClientWrapper<IQcSyncHistory>> createClient)
        {
            this.createClient = createClient;
        }

        private static ConverterForSyncHistoryObjects Objects
        {
            get { return Converters1.ConverterForSyncHistoryObjects; }
        }

        private static ConverterForSyncHistoryFilters Filters
        {
            get { return Converters2.ConverterForSyncHistoryFilters; }
        }

        private T Call<T>(Func<IQcSyncHistory, T> call)
        {
            using (var client = createClient())
            {
                return call(client.Client);
            }
        }

        /// <summary>
        /// Opens a channel and reads it page by page; a short page is the last one.
        /// </summary>
        private IEnumerable<T> Read<T>(Func<IQcSyncHistory, Guid> openChannel, Func<IQcSyncHistory, Guid, int, IList<T>> readPage)
        {
            using (var client = createClient())
            {
                Guid cookie = openChannel(client.Client);
                try
                {
                    IList<T> page;
                    do
                    {
                        page = readPage(client.Client, cookie, PageSize);
                        if (page == null)
                        {
                            yield break;
                        }
                        foreach (T item in page)
                        {
                            yield return item;
                        }
                    }
                    while (page.Count == PageSize);
                }
                finally
                {
                    client.Client.DisposeChannel(cookie);
                }
            }
        }

        private IEnumerable<SystemEntry> ReadEntries(Func<IQcSyncHistory, Guid> openChannel)
        {
            return Read(openChannel, (c, cookie, size) => c.GetSystemEntries(cookie, size));
        }

        public override QcWorkflowRunSummary GetWorkflowRunSummary(long workflowRunId)
        {
            return Objects.Convert(Call(c => c.GetWorkflowRun(workflowRunId)));
        }

        public override QcMappingRunSummary GetMappingRunSummary(long mappingRunId)
        {
            return Objects.Convert(Call(c => c.GetMappingRun(mappingRunId)));
        }

        public override IEnumerable<QcMappingRunSummary> GetMappingRunSummaries(QcMappingSyncHistoryQueryFilter qcFilter)
        {
            MappingSyncHistoryQueryFilter filter = Filters.Convert(qcFilter);
            return Read(c => c.CreateFinishedMappingRunsChannelByFilter(filter), (c, cookie, size) => c.GetMappingRuns(cookie, size))
                .Select(Objects.Convert);
        }

        public override IEnumerable<QcWorkflowRunSummary> GetWorkflowRunSummaries(QcWorkflowSyncHistoryQueryFilter qcFilter)
        {
            WorkflowSyncHistoryQueryFilter filter = Filters.Convert(qcFilter);
            return Read(c => c.CreateFinishedWorkflowRunsChannelByFilter(filter), (c, cookie, size) => c.GetWorkflowRuns(cookie, size))
                .Select(Objects.Convert);
        }

        public override IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(long workflowRunId)
        {
            return Call(c => c.GetWorkflowStepRuns(workflowRunId)).Select(Objects.Convert);
        }

        public override IEnumerable<QcWorkflowStepRunSummary> GetWorkflowStepRunSummaries(QcWorkflowRunSummary runSummary)
        {
            return this.GetWorkflowStepRunSummaries(runSummary.RunId);
        }

        public override QcWorkflowStepRunDetailsProvider GetWorkflowStepRunDetails(QcWorkflowStepRunSummary runSummary)
        {
            return new QcWorkflowStepRunDetailsProvider(this, runSummary);
        }

        public override QcMappingRunDetailsProvider GetMappingRunDetails(QcMappingRunSummary runSummary)
        {
            return new QcMappingRunDetailsProvider(this, runSummary);
        }

        public override IEnumerable<QcOperationResult> GetOperationResults(QcOperationResultsFilter qcOperationResultsFilter)
        {
            return this.GetCounterResultsAsOperationResults(qcOperationResultsFilter);
        }

        public override IEnumerable<QcReferenceAttributeOperation> GetOperationsForTgtReferenceAttributeValues(QcOperation rootOperation, string attributeName, QcEntryFilter filter)
        {
            if (rootOperation == null)
            {
                throw new ArgumentNullException("rootOperation");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentNullException("attributeName");
            }
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return Read(c => c.CreateReferenceOperationValuesChannel(rootOperation.InternalOperation, attributeName, propertyFilters),
                        (c, cookie, size) => c.GetReferenceOperationValues(cookie, size))
                .Select(o => new QcReferenceAttributeOperation(o));
        }

        internal override IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcEntryFilter filter)
        {
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters));
        }

        internal override IEnumerable<SystemEntry> GetCounterResultsAsSystemEntry(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcEntryFilter filter)
        {
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateCounterResultsChannel(mappingRunId, counterDescriptor, propertyFilters));
        }

        internal override IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter)
        {
            var propertyFilters = GetPropertyFilters(filter);
            return Read(c => c.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters),
                        (c, cookie, size) => c.GetMappingOperations(cookie, size))
                .Select(QcOperationFactory.CreateMappedObjectsPair);
        }

        internal override IEnumerable<QcMappedObjectsPair> GetCounterResultsAsMappingOperations(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter)
        {
            var propertyFilters = GetPropertyFilters(filter);
            return Read(c => c.CreateCounterResultsChannel(mappingRunId, counterDescriptor, propertyFilters),
                        (c, cookie, size) => c.GetMappingOperations(cookie, size))
                .Select(QcOperationFactory.CreateMappedObjectsPair);
        }

        internal override IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart = null)
        {
            var propertyFilters = GetPropertyFilters(filter);
            var resultToStart = qcMappingOperationResultToStart == null ? null : qcMappingOperationResultToStart.InternalOperationResult;
            return Read(c => c.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters, null, null, resultToStart),
                        (c, cookie, size) => c.GetMappingOperationResults(cookie, size))
                .Select(QcOperationFactory.CreateMappingOperationResult);
        }

        internal override IEnumerable<QcMappingOperationResult> GetCounterResultsAsMappingOperationResults(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, QcMappedObjectsPairFilter filter, QcMappingOperationResult qcMappingOperationResultToStart = null)
        {
            var propertyFilters = GetPropertyFilters(filter);
            var resultToStart = qcMappingOperationResultToStart == null ? null : qcMappingOperationResultToStart.InternalOperationResult;
            return Read(c => c.CreateCounterResultsChannel(mappingRunId, counterDescriptor, propertyFilters, resultToStart),
                        (c, cookie, size) => c.GetMappingOperationResults(cookie, size))
                .Select(QcOperationFactory.CreateMappingOperationResult);
        }

        internal override IEnumerable<QcOperation> GetCounterResultsAsOperations(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, QcOperationsFilter qcOperationsFilter)
        {
            var propertyFilters = GetOperationPropertyFilters(qcOperationsFilter);
            return Read(c => c.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters),
                        (c, cookie, size) => c.GetOperations(cookie, size))
                .Select(QcOperationFactory.CreateOperation);
        }

        internal override IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, QcOperationsFilter qcOperationsFilter, IOperationResult operationResultToStart)
        {
            var propertyFilters = GetOperationPropertyFilters(qcOperationsFilter);
            return Read(c => c.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, propertyFilters, null, null, operationResultToStart),
                        (c, cookie, size) => c.GetOperationResults(cookie, size))
                .Select(QcOperationFactory.CreateOperationResult);
        }

        /// <summary>
        /// Operation results across runs; a criterion the filter leaves null does not filter.
        /// </summary>
        internal override IEnumerable<QcOperationResult> GetCounterResultsAsOperationResults(QcOperationResultsFilter filter)
        {
            var propertyFilters = filter == null ? new OperationPropertyFilter[0] : GetOperationPropertyFilters(filter.QcOperationsFilter);
            return Read(c => filter == null
                            ? c.CreateOperationResultsChannel(null, null, null, null, null, null, null, propertyFilters)
                            : c.CreateOperationResultsChannel(filter.ServiceName, filter.SourceConnectionId, filter.TargetConnectionId,
                                                              filter.SourceObjectType, filter.TargetObjectType, filter.TimeFrom, filter.TimeUpto, propertyFilters),
                        (c, cookie, size) => c.GetOperationResults(cookie, size))
                .Select(QcOperationFactory.CreateOperationResult);
        }

        internal override IEnumerable<SystemEntry> GetDuplicateAnchorEntries(long workflowRunId, long workflowStepRunId, SystemEntry entry, Guid connectionId, QcEntryFilter filter)
        {
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateDuplicateAnchorSourceValuesChannel(workflowRunId, workflowStepRunId, entry, connectionId, propertyFilters));
        }

        internal override IEnumerable<SystemEntry> GetDuplicateAnchorEntries(long mappingRunId, SystemEntry entry, Guid connectionId, QcEntryFilter filter)
        {
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateDuplicateAnchorSourceValuesChannel(mappingRunId, entry, connectionId, propertyFilters));
        }

        internal override IEnumerable<SystemEntry> GetRealedObjects(long mappingRunId, Guid connectionId, SystemEntry sourceEntry)
        {
            return ReadEntries(c => c.CreateRelatedObjectsChannel(mappingRunId, connectionId, sourceEntry));
        }

        internal override IEnumerable<SystemEntry> GetRealedObjects(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry sourceEntry)
        {
            return ReadEntries(c => c.CreateRelatedObjectsChannel(workflowRunId, workflowStepRunId, connectionId, sourceEntry));
        }

        internal override QcAttributeNameCollection GetLoadedReferenceAttributes(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry)
        {
            var result = new QcAttributeNameCollection();
            result.AddRange(Call(c => c.GetLoadedReferenceAttributes(workflowRunId, workflowStepRunId, connectionId, entry).ToList()));
            return result;
        }

        internal override IEnumerable<SystemEntry> GetReferenceAttributeValues(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry, string attributeName, QcEntryFilter filter)
        {
            if (entry == null)
            {
                throw new ArgumentNullException("entry");
            }
            if (string.IsNullOrEmpty(attributeName))
            {
                throw new ArgumentNullException("attributeName");
            }
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateReferenceAttributeValuesChannel(workflowRunId, workflowStepRunId, connectionId, entry, attributeName, propertyFilters));
        }

        internal override IEnumerable<SystemEntry> GetSourceNotMappedReferenceAttributeValues(long workflowRunId, long workflowStepRunId, SystemEntry entry, string attributeName, QcEntryFilter filter)
        {
            var propertyFilters = ToolsForPropertyFilters.GetPropertyFilters(filter);
            return ReadEntries(c => c.CreateSourceNotMappedReferenceAttributeValuesChannel(workflowRunId, workflowStepRunId, entry, attributeName, propertyFilters));
        }

        private static PropertyFilter[] GetPropertyFilters(QcMappedObjectsPairFilter filter)
        {
            return ToolsForPropertyFilters.GetPropertyFilters(filter == null ? null : filter.ObjectFilter);
        }

        /// <summary>
        /// Source criteria apply to the source object, target criteria to the target object.
        /// </summary>
        private static OperationPropertyFilter[] GetOperationPropertyFilters(QcOperationsFilter filter)
        {
            var result = new List<OperationPropertyFilter>();
            if (filter != null)
            {
                result.AddRange(ToolsForPropertyFilters.GetPropertyFilters(filter.SrcFilter)
                    .Select(f => new OperationPropertyFilter(f, OperationSide.SourceObject)));
                result.AddRange(ToolsForPropertyFilters.GetPropertyFilters(filter.DstFilter)
                    .Select(f => new OperationPropertyFilter(f, OperationSide.TargetObject)));
            }
            return result.ToArray();
        }
    }
}
