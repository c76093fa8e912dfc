/*
 * Declares the sessionful WCF contract that clients use to read synchronization history. It covers
 * single workflow, step and mapping runs with their stored configuration, loaded reference data
 * for entries, and the manual clearing settings. Large result sets are not returned directly. A
 * Create...Channel call returns a Guid, a Get... method takes that Guid as a cookie together with
 * a page size, and DisposeChannel takes it back when the client is done.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
   /// <summary>
   /// The data contract serializer can only rebuild interface-typed values such as
   /// IWorkflowSyncHistoryRun or IOperation if the concrete class is registered. Each attribute
   /// here registers one such class for every operation of the contract, so a new implementation
   /// sent through these operations needs its own entry.
   /// </summary>
   [ServiceKnownType(typeof (WorkflowSyncHistoryRun))]
   [ServiceKnownType(typeof (WorkflowStepSyncHistoryRun))]
   [ServiceKnownType(typeof (MappingSyncHistoryRun))]
   [ServiceKnownType(typeof (TestModeOperation))]
   [ServiceKnownType(typeof (RefAttributeOperationValue))]
   [ServiceKnownType(typeof (WorkflowStepRunConfigurationImpl))]
   [ServiceContract(Namespace = "QuickConnect", SessionMode = SessionMode.Required)]
   [ServiceKnownType(typeof (TestModeMappingOperation))]
   [ServiceKnownType(typeof (MappingRunConfigurationImpl))]
   [ServiceKnownType(typeof (SyncHistoryOperation))]
   [ServiceKnownType(typeof (SyncHistoryMappingOperation))]
   [ServiceKnownType(typeof (PasswordOperationHistoryEntry))]
   public interface IQcSyncHistory
   {
      [OperationContract]
      IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId);

      [OperationContract]
      IMappingSyncHistoryRun GetMappingRun(long mappingRunId);

      /// <summary>
      /// Returns every step run of one workflow run in a single reply, with no cookie or page size,
      /// unlike the channel-based getters further down.
      /// </summary>
      [OperationContract]
      IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId);

      [OperationContract]
      Workflow GetWorkflowRunConfiguration(long runId);

      /// <summary>
      /// A step run is addressed by its own id together with the workflow run id that owns it; the
      /// step-level overloads below take the same pair.
      /// </summary>
      [OperationContract]
      IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId);

      [OperationContract]
      IMappingRunConfiguration GetMappingRunConfiguration(long runId);

      /// <summary>
      /// WCF requires a unique operation name for each member, so every C# overload carries an
      /// explicit Name. Clients see these names on the wire, so renaming one breaks existing
      /// callers even though the C# method name stays the same.
      /// </summary>
      [OperationContract(Name = "GetLoadedRefAttrsForWorkflowStepRun")]
      IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId,
                                                       SystemEntry entry);

      /// <summary>
      /// A mapping run has a single id, so this overload drops the step run id that the
      /// workflow-step version needs.
      /// </summary>
      [OperationContract(Name = "GetLoadedRefAttrsForMappingRun")]
      IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry);

      [OperationContract(Name = "GetLoadedParentForWorkflowStepRun")]
      SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry);

      [OperationContract(Name = "GetLoadedParentForMappingRun")]
      SystemEntry GetLoadedParent(long mappingRunId, Guid connectionId, SystemEntry entry);

      [OperationContract]
      Guid CreateFinishedWorkflowRunsChannel();

      /// <summary>
      /// The ByFilter variants differ from the plain ones only by a query filter argument; both
      /// return a cookie of the same kind.
      /// </summary>
      [OperationContract]
      Guid CreateFinishedWorkflowRunsChannelByFilter(WorkflowSyncHistoryQueryFilter filters);

      [OperationContract]
      Guid CreateFinishedMappingRunsChannel();

      [OperationContract]
      Guid CreateFinishedMappingRunsChannelByFilter(MappingSyncHistoryQueryFilter filters);

      /// <summary>
      /// The trailing 1 keeps this wire name apart from the overload taking an
      /// OperationResultsQueryFilter, which uses the default name CreateOperationResultsChannel.
      /// The nullable ids and time bounds can be passed as null.
      /// </summary>
      [OperationContract(Name = "CreateOperationResultsChannel1")]
      Guid CreateOperationResultsChannel(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,
                                         string sourceObjectType, string targetObjectType, DateTime? timeFrom,
                                         DateTime? timeUpto, OperationPropertyFilter[] filters);

      [OperationContract(Name = "CreateWorkflowStepObjectsCounterResultsChannel")]
      Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                       ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter);

      /// <summary>
      /// This wider overload adds a time window and a starting mapping operation result, and its
      /// wire name ends in 1 so it does not clash with the shorter one.
      /// </summary>
      [OperationContract(Name = "CreateWorkflowStepObjectsCounterResultsChannel1")]
      Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                       ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter,
                                       DateTime? timeFrom, DateTime? timeUpto,
                                       IMappingOperationResult mappingOperationResultToStart);

      [OperationContract(Name = "CreateWorkflowStepOperationsCounterResultsChannel")]
      Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                       OperationsCounterDescriptor counterDescriptor,
                                       OperationPropertyFilter[] filter);

      /// <summary>
      /// Same widening as the objects-counter pair above, but the starting value is an
      /// IOperationResult and the filters are operation property filters.
      /// </summary>
      [OperationContract(Name = "CreateWorkflowStepOperationsCounterResultsChannel1")]
      Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId,
                                       OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter,
                                       DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart);

      [OperationContract(Name = "CreateMappingRunCounterResultsChannel")]
      Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor,
                                       PropertyFilter[] filter);

      /// <summary>
      /// Unlike the workflow-step versions, the mapping-run counter overloads take no time window.
      /// </summary>
      [OperationContract(Name = "CreateMappingRunCounterResultsChannel1")]
      Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor,
                                       PropertyFilter[] filter,
                                       IMappingOperationResult internalOperationResult);

      /// <summary>
      /// The root operation arrives as an IOperation, so its concrete class must be among the known
      /// types registered on the contract.
      /// </summary>
      [OperationContract]
      Guid CreateReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters);

      [OperationContract]
      Guid CreateBackSyncReferenceOperationValuesChannel(IOperation rootOperation, string attributeName,
                                                         PropertyFilter[] filters);

      [OperationContract(Name = "CreateWorkflowStepRefAttrValuesChannel")]
      Guid CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, Guid connectionId,
                                                 SystemEntry entry, string refAttrName, PropertyFilter[] filter);

      [OperationContract]
      Guid CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, SystemEntry entry,
                                                                string refAttrName, PropertyFilter[] filter);

      [OperationContract(Name = "CreateMappingRunRefAttrValuesChannel")]
      Guid CreateReferenceAttributeValuesChannel(long mappingRunId, Guid connectionId, SystemEntry entry,
                                                 string refAttrName, PropertyFilter[] filter);

      [OperationContract]
      Guid CreateNestedOperationValuesChannel(IOperation rootOperation, string cookie, OperationPropertyFilter[] filters);

      [OperationContract]
      Guid CreateOperationResultsChannel(OperationResultsQueryFilter queryFilter);

      [OperationContract(Name = "CreateWorkflowStepDuplicateAnchorSourceValuesChannel")]
      Guid CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry,
                                                    Guid connectionId, PropertyFilter[] propertyFilters);

      [OperationContract(Name = "CreateMappingDuplicateAnchorSourceValuesChannel")]
      Guid CreateDuplicateAnchorSourceValuesChannel(long mappingRunId, SystemEntry sourceEntry, Guid connectionId,
                                                    PropertyFilter[] propertyFilters);

      [OperationContract(Name = "GetWorkflowStepInfoMessageType")]
      InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry,
                                        Guid connectionId);

      [OperationContract(Name = "GetMappingInfoMessageType")]
      InfoObjectType GetInfoMessageType(long mappingRunId, SystemEntry sourceEntry, Guid connectionId);

      [OperationContract(Name = "CreateMappingRelatedObjectsChannel")]
      Guid CreateRelatedObjectsChannel(long mappingRunId, Guid connectionId, SystemEntry entry);

      [OperationContract(Name = "CreateWorkflowStepRelatedObjectsChannel")]
      Guid CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId, Guid connectionId,
                                       SystemEntry entry);

      /// <summary>
      /// Takes a Guid of the same kind that the Create...Channel methods return.
      /// </summary>
      [OperationContract]
      bool DisposeChannel(Guid cookie);

      /// <summary>
      /// There is no cookie parameter, so the limit is not tied to any single channel.
      /// </summary>
      [OperationContract]
      void SetResultsLimit(int topNumber);

      /// <summary>
      /// Each paging method returns an interface-typed list, so its elements depend on the known
      /// types registered on the contract to serialize.
      /// </summary>
      [OperationContract]
      IList<IWorkflowSyncHistoryRun> GetWorkflowRuns(Guid cookie, int pageSize);

      [OperationContract]
      IList<IMappingSyncHistoryRun> GetMappingRuns(Guid cookie, int pageSize);

      [OperationContract]
      IList<SystemEntry> GetSystemEntries(Guid cookie, int pageSize);

      [OperationContract]
      IList<IOperation> GetOperations(Guid cookie, int pageSize);

      [OperationContract]
      IList<IMappingOperation> GetMappingOperations(Guid cookie, int pageSize);

      [OperationContract]
      IList<IOperationResult> GetOperationResults(Guid cookie, int pageSize);

      [OperationContract]
      IList<IMappingOperationResult> GetMappingOperationResults(Guid cookie, int pageSize);

      [OperationContract]
      IList<IRefAttributeOperationValue> GetReferenceOperationValues(Guid cookie, int pageSize);

      [OperationContract]
      IList<IOperationResult> GetNestedOperationValues(Guid cookie, int pageSize);

      [OperationContract]
      ClearSyncHistorySettings GetManualClearSyncHistorySettings();

      /// <summary>
      /// Takes the settings and a bool flag in one call, with no separate operation for the flag.
      /// </summary>
      [OperationContract]
      void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear);
   }
}
