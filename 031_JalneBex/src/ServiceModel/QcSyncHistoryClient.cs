using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using JalneBex.Common.Configuration;
using JalneBex.ConnectorModel;
using JalneBex.Counters;
using JalneBex.Common.Operations;
using JalneBex.SyncHistory;
using NLog;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// WCF client for the sync history service; each member forwards to the channel, so faults and
    /// timeouts reach the caller except in DisposeChannel.
    /// </summary>
    public class QcSyncHistoryClient : ClientBase<IQcSyncHistory>, IQcSyncHistory
    {

        public QcSyncHistoryClient()
        { }

        public QcSyncHistoryClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        { }

        public QcSyncHistoryClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        public QcSyncHistoryClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        public QcSyncHistoryClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        public IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId)
        {
            return Channel.GetWorkflowStepRuns(workflowRunId);
        }

        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            return Channel.GetWorkflowRunConfiguration(runId);
        }

        public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId)
        {
            return Channel.GetWorkflowStepRunConfiguration(workflowRunId, stepRunId);
        }

        public IMappingRunConfiguration GetMappingRunConfiguration(long runId)
        {
            return Channel.GetMappingRunConfiguration(runId);
        }

        public IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedReferenceAttributes(workflowRunId, stepRunId, connectionId, entry);
        }

        public IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedReferenceAttributes(mappingRunId, connectionId, entry);
        }

        /// <summary>
        /// The Create*Channel methods return a cookie naming a server-side result set; pass it to
        /// the Get* paging calls and release it with DisposeChannel.
        /// </summary>
        public Guid CreateFinishedWorkflowRunsChannel()
        {
            return Channel.CreateFinishedWorkflowRunsChannel();
        }

        public Guid CreateFinishedMappingRunsChannel()
        {
            return Channel.CreateFinishedMappingRunsChannel();
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter);
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter)
        {
            return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter);
        }

        public Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter)
        {
            return Channel.CreateCounterResultsChannel(mappingRunId, counterDescriptor, filter);
        }

        public Guid CreateReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters)
        {
            return Channel.CreateReferenceOperationValuesChannel(rootOperation, attributeName, filters);
        }

        public Guid CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            return Channel.CreateReferenceAttributeValuesChannel(workflowRunId, stepRunId, connectionId, entry, refAttrName, filter);
        }

        public Guid CreateReferenceAttributeValuesChannel(long mappingRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            return Channel.CreateReferenceAttributeValuesChannel(mappingRunId, connectionId, entry, refAttrName, filter);
        }

        public Guid CreateOperationResultsChannel(OperationResultsQueryFilter queryFilter)
        {
            return Channel.CreateOperationResultsChannel(queryFilter);
        }

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Failures are logged and reported as false instead of thrown, so callers can release a
        /// cookie during cleanup even when the connection has already failed.
        /// </summary>
        public Boolean DisposeChannel(Guid cookie)
        {
            try
            {
                return Channel.DisposeChannel(cookie);
            }
            catch (Exception ex)
            {
                log.WarnException("Failed!", ex);
                return false;
            }
        }

        /// <summary>
        /// Forwarded unchanged; any range check on topNumber happens on the service side.
        /// </summary>
        public void SetResultsLimit(int topNumber)
        {
            Channel.SetResultsLimit(topNumber);
        }

        /// <summary>
        /// Reads the next page of at most pageSize runs from the result set named by the cookie.
        /// </summary>
        public IList<IWorkflowSyncHistoryRun> GetWorkflowRuns(Guid cookie, int pageSize)
        {
            return Channel.GetWorkflowRuns(cookie, pageSize);
        }

        public IList<IMappingSyncHistoryRun> GetMappingRuns(Guid cookie, int pageSize)
        {
            return Channel.GetMappingRuns(cookie, pageSize);
        }

        public IList<SystemEntry> GetSystemEntries(Guid cookie, int pageSize)
        {
            return Channel.GetSystemEntries(cookie, pageSize);
        }

        public IList<IOperation> GetOperations(Guid cookie, int pageSize)
        {
            return Channel.GetOperations(cookie, pageSize);
        }

        public IList<IMappingOperation> GetMappingOperations(Guid cookie, int pageSize)
        {
            return Channel.GetMappingOperations(cookie, pageSize);
        }

        public IList<IOperationResult<IOperation>> GetOperationResults(Guid cookie, int pageSize)
        {
            return Channel.GetOperationResults(cookie, pageSize);
        }

        public IList<IOperationResult<IMappingOperation>> GetMappingOperationResults(Guid cookie, int pageSize)
        {
            return Channel.GetMappingOperationResults(cookie, pageSize);
        }

        public IList<IRefAttributeOperationValue> GetReferenceOperationValues(Guid cookie, int pageSize)
        {
            return Channel.GetReferenceOperationValues(cookie, pageSize);
        }

        public ClearSyncHistorySettings GetManualClearSyncHistorySettings()
        {
            return Channel.GetManualClearSyncHistorySettings();
        }

        public void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear)
        {
            Channel.SaveManualClearSyncHistorySettings(settings, startClear);
        }

    }
}
