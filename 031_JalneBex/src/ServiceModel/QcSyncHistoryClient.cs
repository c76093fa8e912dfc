/*
 * WCF client proxy for the sync history contract. Each member passes its arguments unchanged to
 * the ClientBase channel and returns the service's reply. Apart from the proxy itself and one
 * shared logger, it keeps no state. The Create...Channel methods return Guids, and many read
 * methods take a Guid cookie plus a page size; the client stores none of these Guids, so the
 * caller must keep them and pass them back. Faults and communication errors reach the caller
 * directly, except in DisposeChannel.
 */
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
    /// Implements the contract interface itself, so code written against IQcSyncHistory can take
    /// this proxy or any other implementation.
    /// </summary>
    public class QcSyncHistoryClient : ClientBase<IQcSyncHistory>, IQcSyncHistory
    {

        /// <summary>
        /// Reads the endpoint for the contract from the application configuration.
        /// </summary>
        public QcSyncHistoryClient()
        { }

        /// <summary>
        /// Selects a named endpoint element from the application configuration.
        /// </summary>
        public QcSyncHistoryClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        { }

        /// <summary>
        /// Takes binding and behaviors from the named endpoint but replaces its address with
        /// remoteAddress, which must parse as a URI.
        /// </summary>
        public QcSyncHistoryClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        /// <summary>
        /// Same as the string overload, but the address is already an EndpointAddress, so no URI
        /// parsing happens here.
        /// </summary>
        public QcSyncHistoryClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        { }

        /// <summary>
        /// Needs no configuration file, because the binding and the address both come from the
        /// caller.
        /// </summary>
        public QcSyncHistoryClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        { }

        /// <summary>
        /// Each method below accesses Channel, which ClientBase opens on first use. Once the
        /// channel has faulted, later calls on this instance fail, and a new client is needed.
        /// </summary>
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

        /// <summary>
        /// This overload identifies the history by workflow run and step run, and the next one by
        /// mapping run. The compiler picks the forward from the argument list, and no id is checked
        /// locally.
        /// </summary>
        public IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedReferenceAttributes(workflowRunId, stepRunId, connectionId, entry);
        }

        public IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedReferenceAttributes(mappingRunId, connectionId, entry);
        }

        /// <summary>
        /// The returned Guid is not stored here, so any later call that needs it must receive it
        /// from the caller.
        /// </summary>
        public Guid CreateFinishedWorkflowRunsChannel()
        {
            return Channel.CreateFinishedWorkflowRunsChannel();
        }

        public Guid CreateFinishedMappingRunsChannel()
        {
            return Channel.CreateFinishedMappingRunsChannel();
        }

        /// <summary>
        /// The descriptor type selects the overload: ObjectsCounterDescriptor pairs with
        /// PropertyFilter arrays, and OperationsCounterDescriptor pairs with
        /// OperationPropertyFilter arrays. The filter array is sent as given.
        /// </summary>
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

        /// <summary>
        /// filters is passed through as given, including null; nothing is validated on this side.
        /// </summary>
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

        /// <summary>
        /// Static, so all proxies share one logger named after this class; only DisposeChannel
        /// writes to it.
        /// </summary>
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Never throws. Any exception from the call, including communication failures and faults,
        /// is logged as a warning and turned into false. So false can mean either the service's
        /// answer or a failed call. The catch does not abort or recreate the channel, so after a
        /// faulted call this instance may stay unusable.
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
        /// topNumber is sent as is; this proxy neither keeps the limit nor applies it itself.
        /// </summary>
        public void SetResultsLimit(int topNumber)
        {
            Channel.SetResultsLimit(topNumber);
        }

        /// <summary>
        /// pageSize goes to the service unchanged. No local paging or buffering happens, so each
        /// call is one round trip.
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

        public IList<IOperationResult> GetOperationResults(Guid cookie, int pageSize)
        {
            return Channel.GetOperationResults(cookie, pageSize);
        }

        public IList<IMappingOperationResult> GetMappingOperationResults(Guid cookie, int pageSize)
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

        public IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId)
        {
            return Channel.GetWorkflowRun(workflowRunId);
        }

        public IMappingSyncHistoryRun GetMappingRun(long mappingRunId)
        {
            return Channel.GetMappingRun(mappingRunId);
        }

        public SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedParent(workflowRunId, stepRunId, connectionId, entry);
        }

        public SystemEntry GetLoadedParent(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.GetLoadedParent(mappingRunId, connectionId, entry);
        }

        public InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId)
        {
            return Channel.GetInfoMessageType(workflowRunId, workflowStepRunId, sourceEntry, connectionId);
        }

        public InfoObjectType GetInfoMessageType(long mappingRunId, SystemEntry sourceEntry, Guid connectionId)
        {
            return Channel.GetInfoMessageType(mappingRunId, sourceEntry, connectionId);
        }

        public Guid CreateFinishedWorkflowRunsChannelByFilter(WorkflowSyncHistoryQueryFilter filters)
        {
            return Channel.CreateFinishedWorkflowRunsChannelByFilter(filters);
        }

        public Guid CreateFinishedMappingRunsChannelByFilter(MappingSyncHistoryQueryFilter filters)
        {
            return Channel.CreateFinishedMappingRunsChannelByFilter(filters);
        }

        /// <summary>
        /// Extends the four-argument overload with a time range and a starting result. Null
        /// DateTime values are forwarded as null, not replaced with defaults.
        /// </summary>
        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter,
                                                DateTime? timeFrom, DateTime? timeUpto, IMappingOperationResult mappingOperationResultToStart)
        {
            return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter, timeFrom, timeUpto, mappingOperationResultToStart);
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter,
                                                DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart)
        {
            return Channel.CreateCounterResultsChannel(workflowRunId, workflowStepRunId, counterDescriptor, filter, timeFrom, timeUpto, operationResultToStart);
        }

        public Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter,
                                                IMappingOperationResult internalOperationResult)
        {
            return Channel.CreateCounterResultsChannel(mappingRunId, counterDescriptor, filter, internalOperationResult);
        }

        public Guid CreateBackSyncReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters)
        {
            return Channel.CreateBackSyncReferenceOperationValuesChannel(rootOperation, attributeName, filters);
        }

        public Guid CreateNestedOperationValuesChannel(IOperation rootOperation, string cookie, OperationPropertyFilter[] filters)
        {
            return Channel.CreateNestedOperationValuesChannel(rootOperation, cookie, filters);
        }

        /// <summary>
        /// The eight query values are forwarded in the same positional order; the nullable ids and
        /// times may be null.
        /// </summary>
        public Guid CreateOperationResultsChannel(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,
                                                  string sourceObjectType, string targetObjectType, DateTime? timeFrom, DateTime? timeUpto,
                                                  OperationPropertyFilter[] filters)
        {
            return Channel.CreateOperationResultsChannel(serviceName, sourceConnectionId, targetConnectionId, sourceObjectType,
                                                         targetObjectType, timeFrom, timeUpto, filters);
        }

        public Guid CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            return Channel.CreateSourceNotMappedReferenceAttributeValuesChannel(workflowRunId, stepRunId, entry, refAttrName, filter);
        }

        public Guid CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters)
        {
            return Channel.CreateDuplicateAnchorSourceValuesChannel(workflowRunId, workflowStepRunId, sourceEntry, connectionId, propertyFilters);
        }

        public Guid CreateDuplicateAnchorSourceValuesChannel(long mappingRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters)
        {
            return Channel.CreateDuplicateAnchorSourceValuesChannel(mappingRunId, sourceEntry, connectionId, propertyFilters);
        }

        public Guid CreateRelatedObjectsChannel(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.CreateRelatedObjectsChannel(mappingRunId, connectionId, entry);
        }

        public Guid CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry)
        {
            return Channel.CreateRelatedObjectsChannel(workflowRunId, workflowStepRunId, connectionId, entry);
        }

        /// <summary>
        /// Returns the list the service sends for the cookie, with no local copy kept.
        /// </summary>
        public IList<IOperationResult> GetNestedOperationValues(Guid cookie, int pageSize)
        {
            return Channel.GetNestedOperationValues(cookie, pageSize);
        }
    }
}
