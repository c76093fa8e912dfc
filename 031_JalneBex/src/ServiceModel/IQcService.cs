/*
 * Declares the main WCF operations a client calls to manage connectors, connections, workflows and
 * their schedules, linked connection pairs and mapping schedules, mail, license and password
 * rules, and to start, stop and commit workflow and mapping runs. Each Start call returns a long
 * run id, the same type that the Stop, Commit and mapping operation calls take back. Stored items
 * are looked up and deleted by Guid id. SessionMode.Required means a binding without session
 * support fails when the service host opens.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using JalneBex.Common.Configuration;
using JalneBex.ExecutionStorage;
using JalneBex.Scheduling;
using JalneBex.ServiceModel.DataContracts;
using JalneBex.Common.Operations;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// Both known types are needed because SaveManualMappingOperation and UndoMappingOperation
    /// declare only the interface IMappingOperation, and a concrete operation class the serializer
    /// does not know fails to serialize.
    /// </summary>
    [ServiceKnownType(typeof(TestModeMappingOperation))]
    [ServiceKnownType(typeof(ManualMappingOperation))]
    [ServiceContract(Namespace = "JalneBex.ServiceModel.IQcService",
                     SessionMode = SessionMode.Required)]
    public interface IQcService
    {
        #region Connector related methods

        [OperationContract]
        List<ConnectorInfo> EnumerateConnectors();

        [OperationContract]
        ExtensionInfo[] EnumerateExtensions();

        #endregion

        #region Connections related methods
        /// <summary>
        /// Connections are read all at once, one by Guid id, or by a name filter, and workflows
        /// below follow the same three ways.
        /// </summary>
        [OperationContract]
        Connection[] EnumerateConnections();


        [OperationContract]
        Connection GetConnectionById(Guid id);


        [OperationContract]
        Connection[] GetConnectionsByNameFilter(string nameFilter);


        [OperationContract]
        void SaveConnection(Connection connection);


        [OperationContract]
        void DeleteConnection(Guid id);

        /// <summary>
        /// Checks the remote connector settings of the connection; an empty text means they work,
        /// else the text tells what failed.
        /// </summary>
        [OperationContract]
        string CheckRemoteConnectorSettings(Connection connection);
        #endregion

        #region Workflows related methods

        [OperationContract]
        Workflow[] EnumerateWorkflows();

        [OperationContract]
        Workflow GetWorkflowById(Guid id);

        [OperationContract]
        Workflow[] GetWorkflowsByNameFilter(string nameFilter);

        [OperationContract]
        void SaveWorkflow(Workflow workflow);

        [OperationContract]
        void DeleteWorkflow(Guid id);
        #endregion

        #region Schedulng related methods

        [OperationContract]
        WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId);


        [OperationContract]
        void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig);


        [OperationContract]
        WorkflowScheduleConfiguration[] GetAllWorkflowSchedules();
        #endregion 

        #region Connections mapping related methods

        [OperationContract]
        LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs();

        [OperationContract]
        LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id);

        [OperationContract]
        void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig);

        [OperationContract]
        void DeleteLinkedConnectionsPair(Guid id);

        #endregion
        
        #region Mappings scheduling related methods

        /// <summary>
        /// A mapping schedule is keyed by two ids together, the connections pair and the types
        /// pair, the same two that StartMappingRun and StartUnmappingRun take.
        /// </summary>
        [OperationContract]
        MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId);

        
        [OperationContract]
        void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig);


        [OperationContract]
        MappingScheduleConfiguration[] GetAllMappingSchedules();
        #endregion 
        #region Workflow execution related methods
        /// <summary>
        /// stepsFilter is a list of step Guids and commitChanges a flag; the returned long run id
        /// is what StopWorkflowRun and CommitWorkflowRun take.
        /// </summary>
        [OperationContract]
        long StartWorkflowRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges);

        /// <summary>
        /// Runs one step of the workflow for the given source object only and returns the object
        /// the step gave in the target connection.
        /// </summary>
        [OperationContract]
        ConnectorModel.SystemEntry RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, ConnectorModel.SystemEntry sourceObject);
        
        [OperationContract]
        void StopWorkflowRun(long runId);

        [OperationContract]
        void CommitWorkflowRun(long runId);
        #endregion

        #region Mappings execution related methods

        /// <summary>
        /// Unlike StartMappingRun, StartUnmappingRun has no commitChanges flag; both return a long
        /// run id for StopMappingRun, CommitMappingRun and the operation calls below.
        /// </summary>
        [OperationContract]
        long StartMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges);

        [OperationContract]
        long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId);

        [OperationContract]
        void StopMappingRun(long runId);

        [OperationContract]
        void CommitMappingRun(long runId);

        /// <summary>
        /// The operation crosses the wire typed as IMappingOperation, so its class must be known to
        /// the serializer, as the two types listed on this contract are.
        /// </summary>
        [OperationContract]
        void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation);
        
        [OperationContract]
        void UndoMappingOperation(long mappingRunId, IMappingOperation operation);

        /// <summary>
        /// The object of the other connection that the mapping of the types pair maps the source
        /// object to, or null.
        /// </summary>
        [OperationContract]
        ConnectorModel.SystemEntry GetMappedObject(Guid connectionsPairId, Guid typesPairId, ConnectorModel.SystemEntry sourceObject, Guid sourceConnectionId);
        #endregion

        #region Clear sync history related methods
        /// <summary>
        /// Scheduled clearing of sync history is read and saved here, while manual clearing
        /// settings are handled by IQcSyncHistory.
        /// </summary>
        [OperationContract]
        ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig();

        [OperationContract]
        void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration);
        #endregion

        #region Mail configuration
        [OperationContract]
        EmailConfig[] EnumerateMailConfigs();

        [OperationContract]
        void SaveMailConfig(EmailConfig config);
        #endregion

        #region License management

        [OperationContract]
        IEnumerable<ConnectionLicenseInformation> GetLicenseInformation();

        #endregion

        #region Password synchronization configuration
        /// <summary>
        /// Rules come back as a dictionary keyed by Guid, the same type
        /// DeletePasswordSynchronizationRule takes as ruleId; the dictionary crosses the wire as a
        /// collection of key and value pairs.
        /// </summary>
        [OperationContract]
        Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules();

        [OperationContract]
        void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule);

        [OperationContract]
        void DeletePasswordSynchronizationRule(Guid ruleId);
        #endregion
    }
}
