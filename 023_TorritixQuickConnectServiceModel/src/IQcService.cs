using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
/// <summary>
/// The root object of the object model.
/// </summary>
public interface IQcService : IDisposable
{
	/// <summary>
	/// Returns the list of all connectors.
	/// </summary>
	IEnumerable<IQcConnectorInfo> GetConnectors();

	/// <summary>
	/// Given the connectorId, returns the IQcConnectorInfo for the connector.
	/// </summary>
	IQcConnectorInfo GetConnector(string connectorId);

	/// <summary>
	/// Creates a empty SyncHistoryManager from which a SyncHistory query can be made
	/// </summary>
	IQcSyncHistoryManager CreateSyncHistoryManager();

	///// <summary>
	///// Creates a empty ExecutionManager from which a Workflow or Mapping can be started
	///// </summary>
	IQcExecutionMonitor CreateExecutionMonitor();

	///// <summary>
	///// Creates a empty RollbackManager from which a Workflow sync operation can be rolled back
	///// </summary>
	IQcRollbackManager CreateRollbackManager();

	/// <summary>
	/// Creates a new IQcConnection that can be used with the Workflow and Mapping engines.
	/// </summary>
	IQcConnection CreateConnection(IQcConnectorInfo connectorInfo);

	/// <summary>
	/// Returns the list of all existing Connections. All Connections whose specific type is a Model must be in the RunningState result.
	/// </summary>
	IEnumerable<IQcConnection> GetConnections();

	/// <summary>
	/// Two lookups by id or by name. Names are expected to identify a connection just as ids do.
	/// </summary>
	IQcConnection GetConnection(Guid connectionId);

	/// <summary>
	/// The result for an unknown name is left to the implementation, which may return null or
	/// throw.
	/// </summary>
	IQcConnection GetConnection(string connectionName);

	/// <summary>
	/// Deletes the specified IQcConnection.
	/// </summary>
	void DeleteConnection(Guid connectionId);

	/// <summary>
	/// Deletes the specified IQcConnection.
	/// </summary>
	void DeleteConnection(string connectionName);

	/// <summary>
	/// Creates a new IQcWorkflow.
	/// </summary>
	IQcWorkflow CreateWorkflow();
    
	/// <summary>
	/// Returns the list of all existing Workflows.
	/// </summary>
	IEnumerable<IQcWorkflow> GetWorkflows();

	/// <summary>
	/// Looks up a workflow by its id. A name-based overload follows.
	/// </summary>
	IQcWorkflow GetWorkflow(Guid workflowId);

	/// <summary>
	/// Gets a specific Workflow from the list of all Workflows by name.
	/// </summary>
	/// <param name="workflowName"></param>
	/// <returns></returns>
	IQcWorkflow GetWorkflow(string workflowName);

	/// <summary>
	/// Delete an existing Workflow by workflow Id
	/// </summary>
	/// <param name="workflowId"></param>
	void DeleteWorkflow(Guid workflowId);

	/// <summary>
	/// Delete an existing Workflow by workflow name
	/// </summary>
	/// <param name="workflowName"></param>
	void DeleteWorkflow(string workflowName);

	/// <summary>
	/// Returns the list of all existing Mapping Pairs
	/// </summary>
	IEnumerable<IQcMappingPair> GetMappingPairs();

	/// <summary>
	/// Returns the list of all existing Mapping Pairs that contain the specified connectionId
	/// </summary>
	IEnumerable<IQcMappingPair> GetMappingPairs(Guid connectionId);

    /// <summary>
    /// Returns the list of all existing Mapping Pairs that contain the specified connectionId and objectType
    /// </summary>
    IEnumerable<IQcMappingPair> GetMappingPairs(Guid connectionId, string objectType);

	/// <summary>
	/// Returns the list of all existing Mapping Pairs that contain the specified connectionIds
	/// </summary>
	IEnumerable<IQcMappingPair> GetMappingPairs(Guid connectionId1, Guid connectionId2);

	/// <summary>
	/// Gets the specific Mapping Pair from two connection ids and their object types.
	/// </summary>
	IQcMappingPair GetMappingPair(Guid connectionId1, Guid connectionId2, string objectType1, string objectType2);

	/// <summary>
	/// Deletes the specified Mapping Pair.
	/// </summary>
	void DeleteMappingPair(Guid connectionId1, Guid connectionId2, string objectType1, string objectType2);

	/// <summary>
	/// Gets the Id of the Quality Management Service.
	/// </summary>
	Guid ServiceId
	{ get; }

	/// <summary>
	/// Gets the Version of the Quality Management Service.
	/// </summary>
	string ServiceVersion
	{ get; }

	/// <summary>
	/// Create a new configuration database and specifies all new connection information.
	/// </summary>
	void CreateNewConfiguration(QcSqlConfiguration sqlConfiguration, string configurationProfileFile, string filePassword);

	/// <summary>
	/// Connect to an existing configuration database using pre-existing connection information for this QMA instance.
	/// </summary>
	void ShareExistingConfiguration(string configurationProfileFile, string filePassword, QcSqlCredentials sqlCredentials); 

	/// <summary>
	/// Connect to an existing configuration database using pre-existing connection information for a QMA instance that was previously removed.
	/// </summary>
	void UseAbandonedConfiguration(string configurationProfileFile, string filePassword, QcSqlCredentials sqlCredentials);

	/// <summary>
	/// <para>Restore an existing configuration database with full connection information.</para>
	/// <para>It will restore the connection information and sql account if the database server had the same name and the database name is 'not in use' anymore.</para>
	/// <para>If the database has already been used or is set to be used by another QMA instance then this call is analoguous to
	/// CreateNewConfiguration.</para>
	/// </summary>
	void UseAbandonedConfiguration(QcSqlConfiguration sqlConfiguration);

	/// <summary>
	/// Exports the configuration profile.
	/// </summary>
	void ExportConfigurationProfile(string configurationProfileFile, string filePassword);

    /// <summary>
    /// Password sync rules are managed here at the service level, not per mapping pair. A created
    /// rule is kept by calling its own SaveConfiguration.
    /// </summary>
    IQcPasswordSynchronizationRule CreatePasswordSyncRule();
    IEnumerable<IQcPasswordSynchronizationRule> GetPasswordSyncRules();
    IQcPasswordSynchronizationRule GetPasswordSyncRule(Guid passwordSyncRuleId);
    /// <summary>
    /// Deletes by rule id. A rule object already fetched may still be held by the caller after the
    /// delete.
    /// </summary>
    void DeletePasswordSyncRule(Guid passwordSyncRuleId);
	/// <summary>
	/// Enmuerates extensions that the framework knows about
	/// For now, the extension types that are supported include:
	///		ExtensionTargetType.ValueGenerationRule
	/// </summary>
    ExtensionInfo[] EnumerateExtensions();
}
}
