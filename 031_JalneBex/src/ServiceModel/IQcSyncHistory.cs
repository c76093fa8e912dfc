/*
 * Declares the WCF contract for reading sync history: run and step records, the configuration a
 * run used, details about single entries, and large result sets read page by page. Each Create
 * call returns a Guid that the Get readers take as cookie together with a page size, and
 * DisposeChannel takes it back once the client is done. Overloads carry distinct Name values
 * because WCF needs every operation name in a contract to be unique. The two enums at the end are
 * data contracts that describe which side of an operation something belongs to and where a shown
 * property comes from.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using JalneBex.Common.Configuration;
using JalneBex.Common.Operations;
using JalneBex.ConnectorModel;
using JalneBex.Counters;
using JalneBex.ExecutionStorage;
using JalneBex.SyncHistory;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// These known types let the serializer send concrete classes where the signatures declare only
    /// interfaces such as IWorkflowSyncHistoryRun, IMappingRunConfiguration, IOperation or
    /// IMappingOperationResult; a concrete class the serializer does not know fails to serialize.
    /// </summary>
    [ServiceKnownType(typeof(WorkflowSyncHistoryRun))]
    [ServiceKnownType(typeof(WorkflowStepSyncHistoryRun))]
    [ServiceKnownType(typeof(MappingSyncHistoryRun))]
    [ServiceKnownType(typeof(SyncHistoryOperation))]
    [ServiceKnownType(typeof(SyncHistoryMappingOperation))]
    [ServiceKnownType(typeof(SyncHistoryRefAttributeOperationValue))]
    [ServiceKnownType(typeof(WorkflowStepRunConfigurationImpl))]
    [ServiceKnownType(typeof(MappingRunConfigurationImpl))]
    [ServiceKnownType(typeof(PasswordService.Entries.PasswordOperationHistoryEntry))]
    [ServiceKnownType(typeof(TestModeOperation))]
    [ServiceKnownType(typeof(TestModeMappingOperation))]
    [ServiceKnownType(typeof(TestModeRefAttributeOperationValue))]
    [ServiceContract(Namespace = "JalneBex.ServiceModel.IQcSyncHistory",
                     SessionMode = SessionMode.Required)]
    public interface IQcSyncHistory
    {
        #region Get runs

        /// <summary>
        /// Step runs are found by workflow run id alone; GetWorkflowStepRunConfiguration and the
        /// view calls below need that id plus the step run id.
        /// </summary>
        [OperationContract]
        IList<IWorkflowStepSyncHistoryRun> GetWorkflowStepRuns(long workflowRunId);

        [OperationContract]
        Workflow GetWorkflowRunConfiguration(long runId);

        [OperationContract]
        IWorkflowStepRunConfiguration GetWorkflowStepRunConfiguration(long workflowRunId, long stepRunId);

        [OperationContract]
        IMappingRunConfiguration GetMappingRunConfiguration(long runId);

        [OperationContract]
        IWorkflowSyncHistoryRun GetWorkflowRun(long workflowRunId);

        [OperationContract]
        IMappingSyncHistoryRun GetMappingRun(long mappingRunId);
        #endregion
        #region Get information for views
        /// <summary>
        /// Each overload pair in this region has a workflow step form keyed by workflowRunId and
        /// stepRunId and a mapping form keyed by mappingRunId only; without the distinct Name the
        /// pair would clash and the service would fail to open.
        /// </summary>
        [OperationContract(Name = "GetLoadedRefAttrsForWorkflowStepRun")]
        IEnumerable<string> GetLoadedReferenceAttributes(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry);

        [OperationContract(Name = "GetLoadedRefAttrsForMappingRun")]
        IEnumerable<string> GetLoadedReferenceAttributes(long mappingRunId, Guid connectionId, SystemEntry entry);

        [OperationContract(Name = "GetLoadedParentForWorkflowStepRun")]
        SystemEntry GetLoadedParent(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry);

        [OperationContract(Name = "GetLoadedParentForMappingRun")]
        SystemEntry GetLoadedParent(long mappingRunId, Guid connectionId, SystemEntry entry);

        [OperationContract(Name = "GetWorkflowStepInfoMessageType")]
        InfoObjectType GetInfoMessageType(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId);

        [OperationContract(Name = "GetMappingInfoMessageType")]
        InfoObjectType GetInfoMessageType(long mappingRunId, SystemEntry sourceEntry, Guid connectionId);


        #endregion
        #region Create data channels

        /// <summary>
        /// Finished runs come either unfiltered or through a query filter object; their cookies are
        /// read with GetWorkflowRuns or GetMappingRuns, whose element types match.
        /// </summary>
        [OperationContract]
        Guid CreateFinishedWorkflowRunsChannel();

        [OperationContract]
        Guid CreateFinishedMappingRunsChannel();

        [OperationContract]
        Guid CreateFinishedWorkflowRunsChannelByFilter(WorkflowSyncHistoryQueryFilter filters);

        [OperationContract]
        Guid CreateFinishedMappingRunsChannelByFilter(MappingSyncHistoryQueryFilter filters);


        /// <summary>
        /// The three base overloads differ in descriptor type and filter type: objects counters
        /// take PropertyFilter, operations counters take OperationPropertyFilter.
        /// </summary>
        [OperationContract(Name = "CreateWorkflowStepObjectsCounterResultsChannel")]
        Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter);

        [OperationContract(Name = "CreateWorkflowStepOperationsCounterResultsChannel")]
        Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter);

        [OperationContract(Name = "CreateMappingRunCounterResultsChannel")]
        Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter);

        /// <summary>
        /// The overloads below page on from the given result: the channel starts after it.
        /// </summary>
        [OperationContract(Name = "CreateWorkflowStepObjectsCounterResultsChannel1")]
        Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter,
                                         DateTime? timeFrom, DateTime? timeUpto, IMappingOperationResult mappingOperationResultToStart);

        [OperationContract(Name = "CreateWorkflowStepOperationsCounterResultsChannel1")]
        Guid CreateCounterResultsChannel(long workflowRunId, long workflowStepRunId, OperationsCounterDescriptor counterDescriptor, OperationPropertyFilter[] filter,
                                         DateTime? timeFrom, DateTime? timeUpto, IOperationResult operationResultToStart);

        /// <summary>
        /// Unlike the two workflow step forms above, this mapping run form takes no timeFrom or
        /// timeUpto.
        /// </summary>
        [OperationContract(Name = "CreateMappingRunCounterResultsChannel1")]
        Guid CreateCounterResultsChannel(long mappingRunId, ObjectsCounterDescriptor counterDescriptor, PropertyFilter[] filter,
                                         IMappingOperationResult internalOperationResult);

        /// <summary>
        /// These three start from a root IOperation instead of a run id, so the operation must be
        /// of a class the serializer knows, such as those listed above.
        /// </summary>
        [OperationContract]
        Guid CreateBackSyncReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters);

        /// <summary>
        /// Its cookie parameter is a string, not the Guid channel cookie that the readers take.
        /// </summary>
        [OperationContract]
        Guid CreateNestedOperationValuesChannel(IOperation rootOperation, string cookie, OperationPropertyFilter[] filters);


        [OperationContract]
        Guid CreateReferenceOperationValuesChannel(IOperation rootOperation, string attributeName, PropertyFilter[] filters);

        [OperationContract(Name = "CreateWorkflowStepRefAttrValuesChannel")]
        Guid CreateReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter);

        [OperationContract(Name = "CreateMappingRunRefAttrValuesChannel")]
        Guid CreateReferenceAttributeValuesChannel(long mappingRunId, Guid connectionId, SystemEntry entry, string refAttrName, PropertyFilter[] filter);

        /// <summary>
        /// The second overload takes the query as separate arguments, with nullable connection ids
        /// and times; its Name suffix keeps it apart from the filter-object form.
        /// </summary>
        [OperationContract]
        Guid CreateOperationResultsChannel(OperationResultsQueryFilter queryFilter);

        [OperationContract(Name = "CreateOperationResultsChannel1")]
        Guid CreateOperationResultsChannel(string serviceName, Guid? sourceConnectionId, Guid? targetConnectionId,
                                           string sourceObjectType, string targetObjectType, DateTime? timeFrom, DateTime? timeUpto,
                                           OperationPropertyFilter[] filters);

        /// <summary>
        /// Only a workflow step form exists for source values not mapped, so it needs no Name.
        /// </summary>
        [OperationContract]
        Guid CreateSourceNotMappedReferenceAttributeValuesChannel(long workflowRunId, long stepRunId, SystemEntry entry, string refAttrName, PropertyFilter[] filter);

        [OperationContract(Name = "CreateWorkflowStepDuplicateAnchorSourceValuesChannel")]
        Guid CreateDuplicateAnchorSourceValuesChannel(long workflowRunId, long workflowStepRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters);

        [OperationContract(Name = "CreateMappingDuplicateAnchorSourceValuesChannel")]
        Guid CreateDuplicateAnchorSourceValuesChannel(long mappingRunId, SystemEntry sourceEntry, Guid connectionId, PropertyFilter[] propertyFilters);

        [OperationContract(Name = "CreateMappingRelatedObjectsChannel")]
        Guid CreateRelatedObjectsChannel(long mappingRunId, Guid connectionId, SystemEntry entry);

        [OperationContract(Name = "CreateWorkflowStepRelatedObjectsChannel")]
        Guid CreateRelatedObjectsChannel(long workflowRunId, long workflowStepRunId, Guid connectionId, SystemEntry entry);
        #endregion
        #region Manage data channels

        /// <summary>
        /// Every Guid-returning call in this contract is a Create call, and this one takes such a
        /// Guid back and replies with a bool.
        /// </summary>
        [OperationContract]
        bool DisposeChannel(Guid cookie);
        #endregion
        /// <summary>
        /// Sits outside the channel regions and takes no cookie, so its signature does not bind the
        /// limit it sets to one channel.
        /// </summary>
        [OperationContract]
        void SetResultsLimit(int topNumber);
        
        #region Read data from data channels

        /// <summary>
        /// Each reader takes a cookie and a page size; GetOperationResults and
        /// GetNestedOperationValues share the IOperationResult element type, so the types alone do
        /// not show which cookie fits which reader.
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
        IList<IOperationResult> GetNestedOperationValues(Guid cookie, int pageSize);

        [OperationContract]
        IList<IMappingOperationResult> GetMappingOperationResults(Guid cookie, int pageSize);

        [OperationContract]
        IList<IRefAttributeOperationValue> GetReferenceOperationValues(Guid cookie, int pageSize);
        #endregion
        #region Clear sync history

        [OperationContract]
        ClearSyncHistorySettings GetManualClearSyncHistorySettings();

        /// <summary>
        /// Get and Save exchange the same ClearSyncHistorySettings type, so a client can read,
        /// change and send settings back, with startClear as a separate flag.
        /// </summary>
        [OperationContract]
        void SaveManualClearSyncHistorySettings(ClearSyncHistorySettings settings, bool startClear);
        #endregion
    }

    /// <summary>
    /// [Flags] with powers of two lets sides combine: SourceObject | TargetObject is 3, adding
    /// Request gives 7, and None, 0, means no side.
    /// </summary>
    [DataContract]
    [Flags]
    public enum OperationSide
    {
        /// <summary>
        /// In a [DataContract] enum only members marked [EnumMember] serialize; sending an unmarked
        /// value throws, so a new member needs the attribute too.
        /// </summary>
        [EnumMember]
        None = 0,
        [EnumMember]
        SourceObject = 1,
        [EnumMember]
        TargetObject = 2,
        [EnumMember]
        Request = 4
    }

    /// <summary>
    /// Not a flags enum: members take 0 to 6 in order, Property 0 to ParentObject 6, and one value
    /// names one source.
    /// </summary>
    [DataContract]
    public enum QcPropertySource
    {
        [EnumMember]
        Property,
        [EnumMember]
        Attribute,
        [EnumMember]
        CustomProperty,
        [EnumMember]
        Image,
        [EnumMember]
        Multiple,
        [EnumMember]
        NestedOperations,
        [EnumMember]
        ParentObject
    }
}
