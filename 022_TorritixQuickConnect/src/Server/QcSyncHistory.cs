using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.Server.QC53Compatibility;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.UnifiedConnectorModel;

using ClearSyncHistorySettings = Torritix.QuickConnect.ServiceModel.Internal.ClearSyncHistorySettings;
using IOperation = Torritix.QuickConnect.ServiceModel.Internal.IOperation;
using IOperationResult = Torritix.QuickConnect.ServiceModel.Internal.IOperationResult;
using IRefAttributeOperationValue = Torritix.QuickConnect.ServiceModel.Internal.IRefAttributeOperationValue;
using IMappingOperationResult = Torritix.QuickConnect.ServiceModel.Internal.IMappingOperationResult;
using IMappingOperation = Torritix.QuickConnect.ServiceModel.Internal.IMappingOperation;
using IMappingSyncHistoryRun = Torritix.QuickConnect.ServiceModel.Internal.IMappingSyncHistoryRun;
using IWorkflowSyncHistoryRun = Torritix.QuickConnect.ServiceModel.Internal.IWorkflowSyncHistoryRun;
using IWorkflowStepSyncHistoryRun = Torritix.QuickConnect.ServiceModel.Internal.IWorkflowStepSyncHistoryRun;
using MappingSyncHistoryQueryFilter = Torritix.QuickConnect.ServiceModel.Internal.MappingSyncHistoryQueryFilter;
using OperationResultsQueryFilter = Torritix.QuickConnect.ServiceModel.Internal.OperationResultsQueryFilter;
using ObjectPropertyFilter = Torritix.QuickConnect.ServiceModel.Internal.PropertyFilter;
#if QC53_CONTRACTS
using Qc53 = JalneBex.ServiceModel;
#endif
using Qc53Model = JalneBex.ConnectorModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// One instance per client session, called one request at a time, so the channel manager,
    /// result limit and channels belong to that session alone and need no locking.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QcSyncHistory : IQcSyncHistory
#if QC53_CONTRACTS
        , JalneBex.ServiceModel.IQcSyncHistory
#endif
    {
        #region вспомогательные поля

        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly SyncHistoryChannelManager channelManager = new SyncHistoryChannelManager();

        private readonly ExtensionSyncHistory syncHistoryImpl = new ExtensionSyncHistory();
        /// <summary>
        /// Starts at -1 until SetResultsLimit is called. Every channel made by CreateChannel takes
        /// the limit in force at the moment it is made, so changing the limit later does not affect
        /// channels already open.
        /// </summary>
        private int topNumber = -1;

        #endregion вспомогательные поля

        #region конструкторы

        public QcSyncHistory()
        {
            // The handler is wired to the session channel that exists while the constructor runs;
            // it only works because WCF builds this per-session instance inside an operation call,
            // where OperationContext.Current is set.
            OperationContext.Current.Channel.Closed += Channel_Closed;
        }

        private void Channel_Closed(object sender, EventArgs e)
        {
            // When the client's session channel closes, every paging channel opened in this
            // session is released, including those the client never passed to DisposeChannel.
            channelManager.DisposeAllChannels();
        }

        #endregion конструкторы

        #region интерфейс IQcSyncHistory

        public IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId)
        {
            return syncHistoryImpl.GetWorkflowRun(workflowRunId);
        }

        public IMappingSyncHistoryRun GetMappingRun(long mappingRunId)
        {
            return syncHistoryImpl.GetMappingRun(mappingRunId);
        }

        public IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId)
        {
            return syncHistoryImpl.GetWorkflowStepRuns(workflowRunId);
        }

        public Workflow GetWorkflowRunConfiguration(long runId)
        {
            return syncHistoryImpl.GetWorkflowRunConfiguration(runId);
        }

        public IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId)
        {
            return syncHistoryImpl.GetWorkflowStepRunConfiguration(workflowRunId, stepRunId);
        }

        public IMappingRunConfiguration GetMappingRunConfiguration(long runId)
        {
            return syncHistoryImpl.GetMappingRunConfiguration(runId);
        }

        public IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId,
                                                                SystemEntry entry)
        {
            return syncHistoryImpl.GetLoadedReferenceAttributes(workflowRunId, stepRunId, connectionId, entry);
        }

        public IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return syncHistoryImpl.GetLoadedReferenceAttributes(mappingRunId, connectionId, entry);
        }

        public SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry)
        {
            return syncHistoryImpl.GetLoadedParent(workflowRunId, stepRunId, connectionId, entry);
        }

        public SystemEntry GetLoadedParent(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return syncHistoryImpl.GetLoadedParent(mappingRunId, connectionId, entry);
        }

        public Guid CreateFinishedWorkflowRunsChannel()
        {
            return CreateChannel(syncHistoryImpl.GetFinishedWorkflowRuns());
        }

        public Guid CreateFinishedWorkflowRunsChannelByFilter(WorkflowSyncHistoryQueryFilter filters)
        {
            return CreateChannel(syncHistoryImpl.GetFinishedWorkflowRunsByFilter(filters));
        }

        public Guid CreateFinishedMappingRunsChannel()
        {
            return CreateChannel(syncHistoryImpl.GetFinishedMappingRuns());
        }

        public Guid CreateFinishedMappingRunsChannelByFilter(MappingSyncHistoryQueryFilter filters)
        {
            return CreateChannel(syncHistoryImpl.GetFinishedMappingRunsByFilter(filters));
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                ObjectsCounterDescriptor counterDescriptor,
                                                ObjectPropertyFilter[] filter,
                                                DateTime? timeFrom, DateTime? timeUpto,
                                                IMappingOperationResult mappingOperationResult)
        {
            // The braces mark entry to and exit from the call in the debug log. The closing one is
            // in finally, so it is written even when building the query throws.
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetCounterResults(workflowRunId, workflowStepRunId,
                                                                       counterDescriptor, filter, timeFrom,
                                                                       timeUpto, mappingOperationResult));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                ObjectsCounterDescriptor counterDescriptor,
                                                ObjectPropertyFilter[] filter)
        {
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetCounterResults(workflowRunId, workflowStepRunId,
                                                                       counterDescriptor, filter));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                OperationsCounterDescriptor counterDescriptor,
                                                OperationPropertyFilter[] filter)
        {
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetCounterResults(workflowRunId, workflowStepRunId,
                                                                       counterDescriptor, filter));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                OperationsCounterDescriptor counterDescriptor,
                                                OperationPropertyFilter[] filter, DateTime? timeFrom,
                                                DateTime? timeUpto, IOperationResult operationResultToStart)
        {
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetCounterResults(workflowRunId, workflowStepRunId,
                                                                       counterDescriptor, filter, timeFrom, timeUpto,
                                                                       operationResultToStart));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateOperationResultsChannel(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,
                                                  string sourceObjectType, string targetObjectType, DateTime? timeFrom,
                                                  DateTime? timeUpto, OperationPropertyFilter[] filters)
        {
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetOperationResults(serviceName, sourceConnectionId,
                                                                         targetConnectionId, sourceObjectType,
                                                                         targetObjectType, timeFrom, timeUpto, filters));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor,
                                                ObjectPropertyFilter[] filter)
        {
            log.Debug("{");
            try
            {
                return CreateChannel(syncHistoryImpl.GetCounterResults(mappingRunId, counterDescriptor, filter));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor,
                                                ObjectPropertyFilter[] filter,
                                                IMappingOperationResult internalOperationResult)
        {
            log.Debug("{");
            try
            {
                return
                    CreateChannel(syncHistoryImpl.GetCounterResults(mappingRunId, counterDescriptor, filter,
                                                                    internalOperationResult));
            }
            finally
            {
                log.Debug("}");
            }
        }

        public Guid CreateReferenceOperationValuesChannel(IOperation rootOperation, string attributeName,
                                                          PropertyFilter[] filters)
        {
            return
                CreateChannel(syncHistoryImpl.GetReferenceOperationValues(rootOperation, attributeName, filters));
        }

        public Guid CreateBackSyncReferenceOperationValuesChannel(IOperation rootOperation, string attributeName,
                                                                  PropertyFilter[] filters)
        {
            return
                CreateChannel(syncHistoryImpl.GetBackSyncReferenceOperationValues(rootOperation, attributeName,
                                                                                  filters));
        }

        public Guid CreateNestedOperationValuesChannel(IOperation rootOperation, string cookie,
                                                       OperationPropertyFilter[] filters)
        {
            return CreateChannel(syncHistoryImpl.GetNestedOperationValues(rootOperation, cookie, filters));
        }

        public Guid CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, Guid connectionId,
                                                          SystemEntry entry, string refAttrName, PropertyFilter[] filter)
        {
            return
                CreateChannel(syncHistoryImpl.GetReferenceAttributeValues(workflowRunId, stepRunId, connectionId, entry, refAttrName, filter));
        }

        public Guid CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, SystemEntry entry,
                                                          string refAttrName, PropertyFilter[] filter)
        {
            return
                CreateChannel(syncHistoryImpl.GetSourceNotMappedReferenceAttributeValues(workflowRunId, stepRunId, entry, refAttrName, filter));
        }

        public Guid CreateReferenceAttributeValuesChannel(long mappingRunId, Guid connectionId, SystemEntry entry,
                                                          string refAttrName, PropertyFilter[] filter)
        {
            return
                CreateChannel(syncHistoryImpl.GetReferenceAttributeValues(mappingRunId, connectionId, entry, refAttrName, filter));
        }

        public Guid CreateOperationResultsChannel(OperationResultsQueryFilter queryFilter)
        {
            return CreateChannel(syncHistoryImpl.GetOperationResults(queryFilter));
        }

        public Guid CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId,
                                                             SystemEntry sourceEntry, Guid connectionId,
                                                             PropertyFilter[] propertyFilters)
        {
            return
                CreateChannel(syncHistoryImpl.GetDuplicateAnchorSourceValues(workflowRunId, workflowStepRunId,
                                                                             sourceEntry, connectionId,
                                                                             propertyFilters));
        }

        public Guid CreateDuplicateAnchorSourceValuesChannel(long mappingRunId, SystemEntry sourceEntry, Guid connectionId,
                                                             PropertyFilter[] propertyFilters)
        {
            return
                CreateChannel(syncHistoryImpl.GetDuplicateAnchorSourceValues(mappingRunId, sourceEntry, connectionId,
                                                                             propertyFilters));
        }

        public InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry,
                                                 Guid connectionId)
        {
            return syncHistoryImpl.GetInfoMessageType(workflowRunId, workflowStepRunId, sourceEntry, connectionId);
        }

        public InfoObjectType GetInfoMessageType(long mappingRunId, SystemEntry sourceEntry, Guid connectionId)
        {
            return syncHistoryImpl.GetInfoMessageType(mappingRunId, sourceEntry, connectionId);
        }

        public Guid CreateRelatedObjectsChannel(long mappingRunId, Guid connectionId, SystemEntry entry)
        {
            return
                CreateChannel(syncHistoryImpl.GetRelatedObjects(mappingRunId, connectionId, entry));
        }

        public Guid CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry)
        {
            return
                CreateChannel(syncHistoryImpl.GetRelatedObjects(workflowRunId, workflowStepRunId, connectionId, entry));
        }

        /// <summary>
        /// Returns the channel manager's result. Channels the client never disposes are still
        /// released in Channel_Closed.
        /// </summary>
        public bool DisposeChannel(Guid cookie)
        {
            log.Debug("cookie: {0}", cookie);
            return channelManager.DisposeChannel(cookie);
        }

        public void SetResultsLimit(int topNumber)
        {
            // Values of zero or below are rejected, so once a client sets a limit it is always one
            // or more. Only the initial -1 can be outside that range.
            if (topNumber < 1)
            {
                throw new ArgumentOutOfRangeException("topNumber", topNumber,
                                                      "Limit of results should not be less than one object!");
            }
            // The limit is kept in two places, here for new channels and in syncHistoryImpl for
            // its own queries. Both must be set together, or the two will disagree.
            this.topNumber = topNumber;
            syncHistoryImpl.SetResultsLimit(topNumber);
        }

        /// <summary>
        /// Each call returns the next page of up to pageSize items from the channel named by the
        /// cookie. The type argument must match the item type of the query that created the
        /// channel.
        /// </summary>
        public IList<IWorkflowSyncHistoryRun> GetWorkflowRuns(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IWorkflowSyncHistoryRun>(cookie, pageSize);
        }

        public IList<IMappingSyncHistoryRun> GetMappingRuns(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IMappingSyncHistoryRun>(cookie, pageSize);
        }

        public IList<SystemEntry> GetSystemEntries(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<SystemEntry>(cookie, pageSize);
        }

        public IList<IOperation> GetOperations(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IOperation>(cookie, pageSize);
        }

        public IList<IMappingOperation> GetMappingOperations(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IMappingOperation>(cookie, pageSize);
        }

        public IList<IOperationResult> GetOperationResults(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IOperationResult>(cookie, pageSize);
        }

        public IList<IMappingOperationResult> GetMappingOperationResults(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IMappingOperationResult>(cookie, pageSize);
        }

        public IList<IRefAttributeOperationValue> GetReferenceOperationValues(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IRefAttributeOperationValue>(cookie, pageSize);
        }

        /// <summary>
        /// The nested values channel holds the nested operations (CreateNestedOperationValuesChannel),
        /// so GetOperations pages it too; those of the history are also their results.
        /// </summary>
        public IList<IOperationResult> GetNestedOperationValues(Guid cookie, int pageSize)
        {
            return channelManager.GetNextItems<IOperation>(cookie, pageSize).Cast<IOperationResult>().ToList();
        }

        /// <summary>
        /// Reading and saving the clear-history settings is passed to the shared
        /// Managers.ClearSyncHistoryManager and does not depend on this session.
        /// </summary>
        public ClearSyncHistorySettings GetManualClearSyncHistorySettings()
        {
            return Managers.ClearSyncHistoryManager.GetManualClearSyncHistorySettings();
        }

        public void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear)
        {
            // The settings are saved, and startClear is passed on unchanged to the manager
            // together with them.
            Managers.ClearSyncHistoryManager.SaveManualClearSyncHistorySettings(settings, startClear);
        }

        #region вспомогательные функции

        /// <summary>
        /// Every Create...Channel method ends here. The query result is handed to the channel
        /// manager with the current limit, and the returned Guid is the cookie the client passes to
        /// the Get... paging methods and finally to DisposeChannel.
        /// </summary>
        private Guid CreateChannel<T>(IEnumerable<T> src)
            where T : class
        {
            return channelManager.CreateChannel(src, topNumber);
        }

        private Guid CreateChannel(EnumerableDescriptor src)
        {
            return channelManager.CreateChannel(src, topNumber);
        }

        #endregion вспомогательные функции

        #endregion интерфейс IQcSyncHistory

#if QC53_CONTRACTS
        #region интерфейс IQcSyncHistory 5.3

        /// <summary>
        /// Each member of the 5.3 contract converts its 5.3 arguments with ConvertFrom53 and calls
        /// the public method of the same name, so the limit, channels and logging behave the same
        /// for old clients. Explicit implementation keeps these members from clashing with the
        /// current overloads of the same name.
        /// </summary>
        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateBackSyncReferenceOperationValuesChannel(JalneBex.Common.Operations.IOperation rootOperation,
                                                                               string attributeName,
                                                                               JalneBex.ServiceModel.PropertyFilter[] filters)
        {
            return CreateBackSyncReferenceOperationValuesChannel(QC53DataTransformation.ConvertFrom53(rootOperation),
                                                                 attributeName,
                                                                 QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long mappingRunId,
                                                             JalneBex.Counters.ObjectsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.PropertyFilter[] filter,
                                                             Qc53.IMappingOperationResult internalOperationResult)
        {
            return CreateCounterResultsChannel(mappingRunId, QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter),
                                               QC53DataTransformation.ConvertFrom53(internalOperationResult));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long mappingRunId,
                                                             JalneBex.Counters.ObjectsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            return CreateCounterResultsChannel(mappingRunId, QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                             JalneBex.Counters.OperationsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.OperationPropertyFilter[] filter, DateTime? timeFrom,
                                                             DateTime? timeUpto,
                                                             JalneBex.Common.Operations.IOperationResult operationResultToStart)
        {
            return CreateCounterResultsChannel(workflowRunId, workflowStepRunId,
                                               QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter), timeFrom, timeUpto,
                                               QC53DataTransformation.ConvertFrom53(operationResultToStart));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                             JalneBex.Counters.OperationsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.OperationPropertyFilter[] filter)
        {
            return CreateCounterResultsChannel(workflowRunId, workflowStepRunId,
                                               QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                             JalneBex.Counters.ObjectsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.PropertyFilter[] filter, DateTime? timeFrom,
                                                             DateTime? timeUpto,
                                                             Qc53.IMappingOperationResult mappingOperationResultToStart)
        {
            return CreateCounterResultsChannel(workflowRunId, workflowStepRunId,
                                               QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter), timeFrom, timeUpto,
                                               QC53DataTransformation.ConvertFrom53(mappingOperationResultToStart));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                                             JalneBex.Counters.ObjectsCounterDescriptor counterDescriptor,
                                                             JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            return CreateCounterResultsChannel(workflowRunId, workflowStepRunId,
                                               QC53DataTransformation.ConvertFrom53(counterDescriptor),
                                               QC53DataTransformation.ConvertFrom53(filter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateDuplicateAnchorSourceValuesChannel(long mappingRunId,
                                                                          Qc53Model.SystemEntry sourceEntry,
                                                                          Guid connectionId,
                                                                          JalneBex.ServiceModel.PropertyFilter[] propertyFilters)
        {
            return CreateDuplicateAnchorSourceValuesChannel(mappingRunId, QC53DataTransformation.ConvertFrom53(sourceEntry),
                                                            connectionId,
                                                            QC53DataTransformation.ConvertFrom53(propertyFilters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId,
                                                                          Qc53Model.SystemEntry sourceEntry,
                                                                          Guid connectionId,
                                                                          JalneBex.ServiceModel.PropertyFilter[] propertyFilters)
        {
            return CreateDuplicateAnchorSourceValuesChannel(workflowRunId, workflowStepRunId,
                                                            QC53DataTransformation.ConvertFrom53(sourceEntry),
                                                            connectionId,
                                                            QC53DataTransformation.ConvertFrom53(propertyFilters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateFinishedMappingRunsChannelByFilter(Qc53.MappingSyncHistoryQueryFilter filters)
        {
            return CreateFinishedMappingRunsChannelByFilter(QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateFinishedWorkflowRunsChannelByFilter(Qc53.WorkflowSyncHistoryQueryFilter filters)
        {
            return CreateFinishedWorkflowRunsChannelByFilter(QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateNestedOperationValuesChannel(JalneBex.Common.Operations.IOperation rootOperation, string cookie,
                                                                    JalneBex.ServiceModel.OperationPropertyFilter[] filters)
        {
            return CreateNestedOperationValuesChannel(QC53DataTransformation.ConvertFrom53(rootOperation), cookie,
                                                      QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateOperationResultsChannel(JalneBex.SyncHistory.OperationResultsQueryFilter queryFilter)
        {
            return CreateOperationResultsChannel(QC53DataTransformation.ConvertFrom53(queryFilter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateOperationResultsChannel(string serviceName, Guid? sourceConnectionId,
                                                               Guid? targetConnectionId, string sourceObjectType,
                                                               string targetObjectType, DateTime? timeFrom,
                                                               DateTime? timeUpto,
                                                               JalneBex.ServiceModel.OperationPropertyFilter[] filters)
        {
            // Only the filters need converting. The ids, names and time bounds are the same types
            // in both contracts.
            return CreateOperationResultsChannel(serviceName, sourceConnectionId, targetConnectionId, sourceObjectType,
                                                 targetObjectType, timeFrom, timeUpto,
                                                 QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateReferenceAttributeValuesChannel(long mappingRunId, Guid connectionId,
                                                                       Qc53Model.SystemEntry entry, string refAttrName,
                                                                       JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            return CreateReferenceAttributeValuesChannel(mappingRunId, connectionId,
                                                         QC53DataTransformation.ConvertFrom53(entry), refAttrName,
                                                         QC53DataTransformation.ConvertFrom53(filter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId,
                                                                       Guid connectionId, Qc53Model.SystemEntry entry,
                                                                       string refAttrName, JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            return CreateReferenceAttributeValuesChannel(workflowRunId, stepRunId, connectionId,
                                                         QC53DataTransformation.ConvertFrom53(entry), refAttrName,
                                                         QC53DataTransformation.ConvertFrom53(filter));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateReferenceOperationValuesChannel(JalneBex.Common.Operations.IOperation rootOperation,
                                                                       string attributeName,
                                                                       JalneBex.ServiceModel.PropertyFilter[] filters)
        {
            return CreateReferenceOperationValuesChannel(QC53DataTransformation.ConvertFrom53(rootOperation),
                                                         attributeName, QC53DataTransformation.ConvertFrom53(filters));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId,
                                                             Guid connectionId, Qc53Model.SystemEntry entry)
        {
            return CreateRelatedObjectsChannel(workflowRunId, workflowStepRunId, connectionId,
                                               QC53DataTransformation.ConvertFrom53(entry));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateRelatedObjectsChannel(long mappingRunId, Guid connectionId,
                                                             Qc53Model.SystemEntry entry)
        {
            return CreateRelatedObjectsChannel(mappingRunId, connectionId, QC53DataTransformation.ConvertFrom53(entry));
        }

        Guid JalneBex.ServiceModel.IQcSyncHistory.CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId,
                                                                                      Qc53Model.SystemEntry entry,
                                                                                      string refAttrName,
                                                                                      JalneBex.ServiceModel.PropertyFilter[] filter)
        {
            return CreateSourceNotMappedReferenceAttributeValuesChannel(workflowRunId, stepRunId,
                                                                        QC53DataTransformation.ConvertFrom53(entry),
                                                                        refAttrName,
                                                                        QC53DataTransformation.ConvertFrom53(filter));
        }

        Qc53.InfoObjectType JalneBex.ServiceModel.IQcSyncHistory.GetInfoMessageType(long mappingRunId, Qc53Model.SystemEntry sourceEntry,
                                                                    Guid connectionId)
        {
            // The current InfoObjectType result is returned as Qc53.InfoObjectType with no
            // explicit ConvertTo53 call here, unlike the other return values.
            return (Qc53.InfoObjectType)GetInfoMessageType(mappingRunId, QC53DataTransformation.ConvertFrom53(sourceEntry), connectionId);
        }

        Qc53.InfoObjectType JalneBex.ServiceModel.IQcSyncHistory.GetInfoMessageType(long workflowRunId, long workflowStepRunId,
                                                                    Qc53Model.SystemEntry sourceEntry, Guid connectionId)
        {
            return (Qc53.InfoObjectType)GetInfoMessageType(workflowRunId, workflowStepRunId, QC53DataTransformation.ConvertFrom53(sourceEntry),
                                      connectionId);
        }

        Qc53Model.SystemEntry JalneBex.ServiceModel.IQcSyncHistory.GetLoadedParent(long mappingRunId, Guid connectionId,
                                                                  Qc53Model.SystemEntry entry)
        {
            // A round trip: the entry is converted from 5.3, looked up, and the parent is
            // converted back to 5.3.
            return QC53DataTransformation.ConvertTo53(GetLoadedParent(mappingRunId, connectionId,
                                                                      QC53DataTransformation.ConvertFrom53(entry)));
        }

        Qc53Model.SystemEntry JalneBex.ServiceModel.IQcSyncHistory.GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId,
                                                                  Qc53Model.SystemEntry entry)
        {
            return QC53DataTransformation.ConvertTo53(GetLoadedParent(workflowRunId, stepRunId, connectionId,
                                                                      QC53DataTransformation.ConvertFrom53(entry)));
        }

        IEnumerable<string> JalneBex.ServiceModel.IQcSyncHistory.GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId,
                                                                             Qc53Model.SystemEntry entry)
        {
            return GetLoadedReferenceAttributes(mappingRunId, connectionId, QC53DataTransformation.ConvertFrom53(entry));
        }

        IEnumerable<string> JalneBex.ServiceModel.IQcSyncHistory.GetLoadedReferenceAttributes(long workflowRunId, long stepRunId,
                                                                             Guid connectionId,
                                                                             Qc53Model.SystemEntry entry)
        {
            return GetLoadedReferenceAttributes(workflowRunId, stepRunId, connectionId,
                                                QC53DataTransformation.ConvertFrom53(entry));
        }

        JalneBex.Common.Configuration.ClearSyncHistorySettings JalneBex.ServiceModel.IQcSyncHistory.GetManualClearSyncHistorySettings()
        {
            return QC53DataTransformation.ConvertTo53(GetManualClearSyncHistorySettings());
        }

        /// <summary>
        /// Only the items of the current page are converted to 5.3 types. ToArray makes the
        /// conversion happen here and not after the call has returned. The channel itself keeps the
        /// current types, so one cookie can be paged through either contract.
        /// </summary>
        IList<Qc53.IMappingOperationResult> JalneBex.ServiceModel.IQcSyncHistory.GetMappingOperationResults(Guid cookie, int pageSize)
        {
            return GetMappingOperationResults(cookie, pageSize)
                .Select<IMappingOperationResult, Qc53.IMappingOperationResult>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        IList<JalneBex.Common.Operations.IMappingOperation> JalneBex.ServiceModel.IQcSyncHistory.GetMappingOperations(Guid cookie, int pageSize)
        {
            return GetMappingOperations(cookie, pageSize)
                .Select<IMappingOperation, JalneBex.Common.Operations.IMappingOperation>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        JalneBex.SyncHistory.IMappingSyncHistoryRun JalneBex.ServiceModel.IQcSyncHistory.GetMappingRun(long mappingRunId)
        {
            return QC53DataTransformation.ConvertTo53(GetMappingRun(mappingRunId));
        }

        JalneBex.SyncHistory.IMappingRunConfiguration JalneBex.ServiceModel.IQcSyncHistory.GetMappingRunConfiguration(long runId)
        {
            return QC53DataTransformation.ConvertTo53(GetMappingRunConfiguration(runId));
        }

        IList<JalneBex.SyncHistory.IMappingSyncHistoryRun> JalneBex.ServiceModel.IQcSyncHistory.GetMappingRuns(Guid cookie, int pageSize)
        {
            return GetMappingRuns(cookie, pageSize)
                .Select<IMappingSyncHistoryRun, JalneBex.SyncHistory.IMappingSyncHistoryRun>(run => QC53DataTransformation.ConvertTo53(run))
                .ToArray();
        }

        IList<JalneBex.Common.Operations.IOperationResult> JalneBex.ServiceModel.IQcSyncHistory.GetNestedOperationValues(Guid cookie, int pageSize)
        {
            return GetNestedOperationValues(cookie, pageSize)
                .Select<IOperationResult, JalneBex.Common.Operations.IOperationResult>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        IList<JalneBex.Common.Operations.IOperationResult> JalneBex.ServiceModel.IQcSyncHistory.GetOperationResults(Guid cookie, int pageSize)
        {
            return GetOperationResults(cookie, pageSize)
                .Select<IOperationResult, JalneBex.Common.Operations.IOperationResult>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        IList<JalneBex.Common.Operations.IOperation> JalneBex.ServiceModel.IQcSyncHistory.GetOperations(Guid cookie, int pageSize)
        {
            return GetOperations(cookie, pageSize)
                .Select<IOperation, JalneBex.Common.Operations.IOperation>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        IList<JalneBex.Common.Operations.IRefAttributeOperationValue> JalneBex.ServiceModel.IQcSyncHistory.GetReferenceOperationValues(Guid cookie, int pageSize)
        {
            return GetReferenceOperationValues(cookie, pageSize)
                .Select<IRefAttributeOperationValue, JalneBex.Common.Operations.IRefAttributeOperationValue>(op => QC53DataTransformation.ConvertTo53(op))
                .ToArray();
        }

        IList<Qc53Model.SystemEntry> JalneBex.ServiceModel.IQcSyncHistory.GetSystemEntries(Guid cookie, int pageSize)
        {
            return GetSystemEntries(cookie, pageSize)
                .Select<SystemEntry, Qc53Model.SystemEntry>(se => QC53DataTransformation.ConvertTo53(se))
                .ToArray();
        }

        JalneBex.SyncHistory.IWorkflowSyncHistoryRun JalneBex.ServiceModel.IQcSyncHistory.GetWorkflowRun(long workflowRunId)
        {
            return QC53DataTransformation.ConvertTo53(GetWorkflowRun(workflowRunId));
        }

        JalneBex.Common.Configuration.Workflow JalneBex.ServiceModel.IQcSyncHistory.GetWorkflowRunConfiguration(long runId)
        {
            return QC53DataTransformation.ConvertTo53(GetWorkflowRunConfiguration(runId));
        }

        IList<JalneBex.SyncHistory.IWorkflowSyncHistoryRun> JalneBex.ServiceModel.IQcSyncHistory.GetWorkflowRuns(Guid cookie, int pageSize)
        {
            return GetWorkflowRuns(cookie, pageSize)
                .Select<IWorkflowSyncHistoryRun, JalneBex.SyncHistory.IWorkflowSyncHistoryRun>(run => QC53DataTransformation.ConvertTo53(run))
                .ToArray();
        }

        JalneBex.SyncHistory.IWorkflowStepRunConfiguration JalneBex.ServiceModel.IQcSyncHistory.GetWorkflowStepRunConfiguration(long workflowRunId,
                                                                                                long stepRunId)
        {
            return QC53DataTransformation.ConvertTo53(GetWorkflowStepRunConfiguration(workflowRunId, stepRunId));
        }

        IList<JalneBex.SyncHistory.IWorkflowStepSyncHistoryRun> JalneBex.ServiceModel.IQcSyncHistory.GetWorkflowStepRuns(long workflowRunId)
        {
            return GetWorkflowStepRuns(workflowRunId)
                .Select<IWorkflowStepSyncHistoryRun, JalneBex.SyncHistory.IWorkflowStepSyncHistoryRun>(run => QC53DataTransformation.ConvertTo53(run))
                .ToArray();
        }

        void JalneBex.ServiceModel.IQcSyncHistory.SaveManualClearSyncHistorySettings(JalneBex.Common.Configuration.ClearSyncHistorySettings settings,
                                                                    bool startClear)
        {
            SaveManualClearSyncHistorySettings(QC53DataTransformation.ConvertFrom53(settings), startClear);
        }

        #endregion интерфейс IQcSyncHistory 5.3
#endif
    }
}
