// File : IQcService.cs
// Desc : QC Service Interface Definition

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;


namespace Torritix.QuickConnect.ServiceModel.Internal
{
	/// <summary>
	/// QC Service operation contract definition - this is the preferred way to call QC API 
	/// as it enable both, directly as a proxy from external service (like a web-app) as well as within QC.
	/// </summary>
	[ServiceContract(SessionMode = System.ServiceModel.SessionMode.Required, 
                        Namespace = "QuickConnect")]
    [ServiceKnownType(typeof(TestModeMappingOperation))]
    [ServiceKnownType(typeof(ManualMappingOperation))]
	public interface IQcService
	{
		/// <summary>
		/// enumerates available connectors for the current running instance
		/// </summary>
		[OperationContract]
        [Obsolete("Use method EnumerateConnectors of IQcConnectorsEnumeratorService")]
		List<QcConnectorInfo> EnumerateConnectors();

		/// <summary>
		/// enumerates connections
		/// </summary>
		[OperationContract]
		Connection[] EnumerateConnections();

		/// <summary>
		/// Gets connection by its ID
		/// </summary>
		/// <param name="id">the connection ID</param>
		/// <returns></returns>
		[OperationContract]
		Connection GetConnectionById(Guid id);

		/// <summary>
		/// Gets connections filtered by a name or a part of a name
		/// </summary>
		/// <param name="nameFilter"></param>
		/// <returns></returns>
		[OperationContract]
		Connection[] GetConnectionsByNameFilter(string nameFilter);

		/// <summary>
		/// Saves the connection definition
		/// </summary>
		/// <param name="connection">the Connection object to save</param>
		[OperationContract]
		void SaveConnection(Connection connection);

		/// <summary>
		/// Deletes a connection
		/// </summary>
		/// <param name="id">The connection ID</param>
		[OperationContract]
		void DeleteConnection(Guid id);

		/// <summary>
		/// Enumerates all workflows
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		Workflow[] EnumerateWorkflows();

		/// <summary>
		/// Gets a workflow by its ID
		/// </summary>
		/// <param name="id">The workflow ID</param>
		/// <returns></returns>
		[OperationContract]
		Workflow GetWorkflowById(Guid id);

		/// <summary>
		/// Gets a list of workflows filtered by a name or a part of it
		/// </summary>
		/// <param name="nameFilter">The filter expression</param>
		/// <returns></returns>
		[OperationContract]
		Workflow[] GetWorkflowsByNameFilter(string nameFilter);

		/// <summary>
		/// Saves a workflow definition
		/// </summary>
		/// <param name="workflow"></param>
		[OperationContract]
		void SaveWorkflow(Workflow workflow);

		/// <summary>
		/// Deletes a workflow by its ID
		/// </summary>
		/// <param name="id">The workflow ID</param>
		[OperationContract]
		void DeleteWorkflow(Guid id);

		/// <summary>
		/// Gets the schedule info for the specified workflow
		/// </summary>
		[OperationContract]
		WorkflowScheduleConfiguration GetWorkflowSchedule(Guid workflowId);

		/// <summary>
		/// Saves the schedule info for the specified workflow
		/// </summary>
		[OperationContract]
		void SaveWorkflowSchedule(WorkflowScheduleConfiguration scheduleConfig);

		/// <summary>
		/// Gets all the workflow schedules configured.
		/// </summary>
		[OperationContract]
		WorkflowScheduleConfiguration[] GetAllWorkflowSchedules();

		/// <summary>
		/// Enumerates the defined mapping configurations
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		LinkedConnectionsPair[] EnumerateLinkedConnectionsPairs();

		/// <summary>
		/// Gets a mapping configuration by the Id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		[OperationContract]
		LinkedConnectionsPair GetLinkedConnectionsPairById(Guid id);

		/// <summary>
		/// Saves the mapping configuration
		/// </summary>
		/// <param name="mappingConfig"></param>
		[OperationContract]
		void SaveLinkedConnectionsPair(LinkedConnectionsPair mappingConfig);

		/// <summary>
		/// Deletes a mapping configuration
		/// </summary>
		/// <param name="id"></param>
		[OperationContract]
		void DeleteLinkedConnectionsPair(Guid id);

		/// <summary>
		/// Gets the map schedule configuration
		/// </summary>
		/// <param name="connectionsPairId"></param>
		/// <param name="typesPairId"></param>
		/// <returns></returns>
		[OperationContract]
		MappingScheduleConfiguration GetMappingSchedule(Guid connectionsPairId, Guid typesPairId);

		/// <summary>
		/// Saves the map schedule configuration
		/// </summary>
		/// <param name="scheduleConfig"></param>
		[OperationContract]
		void SaveMappingSchedule(MappingScheduleConfiguration scheduleConfig);

		/// <summary>
		/// Gets all the map schedules configurations
		/// </summary>
		[OperationContract]
		MappingScheduleConfiguration[] GetAllMappingSchedules();

		/// <summary>
		/// Gets all the mail configurations.
		/// </summary>
		[OperationContract]
		EmailConfig[] EnumerateMailConfigs();

		/// <summary>
		/// Saves a mail configuration.
		/// Updates an existing mail configuration or saves a new one.
		/// </summary>
		/// <param name="config">The mail config to save.</param>
		[OperationContract]
		void SaveMailConfig(EmailConfig config);

		/// <summary>
		/// Deletes a mail configuration.
		/// </summary>
		/// <param name="id">The ID of the mail config to delete.</param>
		[OperationContract]
		void DeleteMailConfig(Guid id);

		///<summary>
		/// Start workflow run
		///</summary>
		///<param name="workflowId">the workflow to run</param>
		///<param name="stepsFilter">an optional array of Qc id's to set filter for steps to run</param>
        ///<param name="commitChanges">Determines when to commit the changes</param>
		///<returns>the runId</returns>
        [OperationContract]
        long StartWorkflowRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges);

		///<summary>
		/// Start quick workflow run
		///</summary>
		///<param name="workflowId">the workflow to run</param>
		///<param name="stepsFilter">an optional array of Qc id's to set filter for steps to run</param>
        ///<param name="commitChanges">Determines when to commit the changes</param>
		///<returns>the runId</returns>
        [OperationContract]
        long StartWorkflowQuickRun(Guid workflowId, IList<Guid> stepsFilter, bool commitChanges);

		/// <summary>
		/// Stops a run at the earliest opportunity.
		/// </summary>
		/// <param name="runId">the run id</param>
		[OperationContract]
		void StopWorkflowRun(long runId);

        /// <summary>
        /// Commits changes for a workflow run that is in ReadyToCommitStatus
        /// </summary>
        /// <param name="runId">the run id</param>
        [OperationContract]
        void CommitWorkflowRun(long runId);

		///<summary>
		///Execute specific object using the specified workflowstep
		///</summary>
		///<param name="workflowId">workflow id</param>
		///<param name="workflowStepId">Starting Step</param>
		///<param name="sourceObject">object to run</param>
		///<remarks>this method runs it all in Test mode - without committing changes.</remarks>
		[OperationContract]
		SystemEntry RunWorkflowStepWithObject(Guid workflowId, Guid workflowStepId, SystemEntry sourceObject);

		///<summary>
		/// Start mapping run
		///</summary>
		///<param name="connectionsPairId">the connections pair to run</param>
		///<param name="typesPairId">the types pair for the specified connections pair to run</param>
        ///<param name="commitChanges">Determines when to commit the changes</param>
		///<returns>the runId</returns>
        [OperationContract]
        long StartMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges);

		///<summary>
		/// Start quick mapping run
		///</summary>
		///<param name="connectionsPairId">the connections pair to run</param>
		///<param name="typesPairId">the types pair for the specified connections pair to run</param>
        ///<param name="commitChanges">Determines when to commit the changes</param>
		///<returns>the runId</returns>
        [OperationContract]
        long StartQuickMappingRun(Guid connectionsPairId, Guid typesPairId, bool commitChanges);

		///<summary>
		/// Start unmapping run
		///</summary>
		///<param name="connectionsPairId">the connections pair to run</param>
		///<param name="typesPairId">the types pair for the specified connections pair to run</param>
		///<returns>the runId</returns>
		[OperationContract]
		long StartUnmappingRun(Guid connectionsPairId, Guid typesPairId);

		/// <summary>
		/// Stops a run at the earliest opportunity.
		/// </summary>
		/// <param name="runId">the run id</param>
		[OperationContract]
		void StopMappingRun(long runId);

        /// <summary>
        /// Commits changes for a mapping run that is in ReadyToCommitStatus
        /// </summary>
        /// <param name="runId">the run id</param>
        [OperationContract]
        void CommitMappingRun(long runId);

		/// <summary>
		/// Saves a manual mapping operation during a mapping test mode run
		/// </summary>
		/// <param name="mappingRunId">The test mode mapping run</param>
		/// <param name="operation">The mapping operation</param>
		[OperationContract]
		void SaveManualMappingOperation(long mappingRunId, IMappingOperation operation);

		/// <summary>
		/// Undoes a mapping operation.
		/// </summary>
		/// <param name="mappingRunId">The mapping run</param>
		/// <param name="operation">The mapping operation to undo.</param>
		[OperationContract]
		void UndoMappingOperation(long mappingRunId, IMappingOperation operation);

		/// <summary>
		/// Query mapped object.
		/// </summary>
		/// <param name="connectionsPairId">Unified connection pair ID.</param>
		/// <param name="typesPairId">Unified types pair ID.</param>
		/// <param name="sourceObject">Source object.</param>
		/// <param name="sourceConnectionId">ID of the source connection.</param>
		/// <returns>Mapped object for the given source object and connection.</returns>
		[OperationContract]
		SystemEntry GetMappedObject(Guid connectionsPairId, Guid typesPairId, SystemEntry sourceObject,
									Guid sourceConnectionId);

		///<summary>
		/// Get ClearSyncHistory configuration
		///</summary>
		///<returns></returns>
		[OperationContract]
		ClearSyncHistoryConfiguration GetScheduleClearSyncHistoryConfig();

		///<summary>
		/// Save ClearSyncHistory configuration
		///</summary>
		///<param name="configuration">the configuration to save</param>
		[OperationContract]
		void SaveScheduleClearSyncHistoryConfig(ClearSyncHistoryConfiguration configuration);

		///<summary>
		/// Get Licenses information
		///</summary>
		///<returns></returns>
        [OperationContract]
        IEnumerable<ConnectionLicenseInformation> GetLicenseInformation();

        ///<summary>
        /// Returns password sync rules.
        ///</summary>
        [OperationContract]
        Dictionary<Guid, PasswordSynchronizationRule> GetPasswordSynchronizationRules();

        ///<summary>
        /// Saves passwords' sync rule.
        ///</summary>
        ///<param name="rule">Rule</param>
        [OperationContract]
        void SavePasswordSynchronizationRule(PasswordSynchronizationRule rule);

        ///<summary>
        /// Deletes passwords' sync rule.
        ///</summary>
        ///<param name="ruleId">Rule id.</param>
        [OperationContract]
        void DeletePasswordSynchronizationRule(Guid ruleId);

        /// <summary>
        /// Returns information on the extensions available to the service.
        /// </summary>
        [OperationContract]
        ExtensionInfo[] EnumerateExtensions();

        /// <summary>
        /// Checks a remote connector's settings
        /// </summary>
        /// <param name="connection">the Connection object of the Remote Connector to check</param>
        /// <returns>The check result message</returns>
        [OperationContract]
        string CheckRemoteConnectorSettings(Connection connection);
	}
}
