/*
 * Gives callers one object for working with a QuickConnect service: its connectors, connections,
 * workflows, mapping pairs and password sync rules, plus the SQL databases that hold its
 * configuration. The constructors turn server, port and credential arguments into connection
 * parameters, and a factory builds two client wrappers from them. One wrapper serves all the
 * object queries and the other serves service info and database setup. Each record the service
 * client returns is wrapped in an API object that gets this instance, and the explicit interface
 * members pass through to the public ones with concrete types. Dispose releases both wrappers.
 */
namespace Torritix.QuickConnect.ServiceModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security;

    using Internal;

    /// <summary>
    /// The public members return concrete types, and the explicit IQcService members return the
    /// interface types. It is IDisposable because it owns the two client wrappers made in the
    /// constructor.
    /// </summary>
    public class QcService : IQcService, IDisposable
    {
        /// <summary>
        /// Wrapper for the object client; every connector, connection, workflow, mapping pair and
        /// password rule call goes through its Client, mostly by way of QcServiceClient.
        /// </summary>
        private readonly ClientWrapper<Internal.IQcService> serviceClient;

        /// <summary>
        /// Wrapper for the configuration client, used for ServiceId, ServiceVersion and every
        /// database setup and profile method.
        /// </summary>
        private readonly ClientWrapper<IQcServiceConfiguration> serviceConfigurationClient;

        /// <summary>
        /// Stored and exposed through ConnectionParameters; nothing else in this class reads it.
        /// </summary>
        private readonly QcServiceConnectionParameters connectionParameters;

        /// <summary>
        /// Makes both client wrappers at construction, and makes a manager on every Create*Manager
        /// or CreateExecutionMonitor call.
        /// </summary>
        private readonly IQcClientManagersFactory clientManagersFactory;

        /// <summary>
        /// Both wrappers are created here, at construction, so a factory that cannot create a
        /// client fails the constructor. The factory field is assigned first because the two calls
        /// after it read it.
        /// </summary>
        internal QcService(QcServiceConnectionParameters connectionParameters, IQcClientManagersFactory clientManagersFactory)
        {
            this.connectionParameters = connectionParameters;
            this.clientManagersFactory = clientManagersFactory;
            this.serviceClient = this.clientManagersFactory.CreateQcServiceClient();
            this.serviceConfigurationClient = this.clientManagersFactory.CreateQcServiceConfigurationClient();
        }

        /// <summary>
        /// Builds the default factory from the same parameters object, so the factory and the
        /// service share one set of connection settings.
        /// </summary>
        internal QcService(QcServiceConnectionParameters connectionParameters)
            : this(connectionParameters, new QcClientManagersFactory(connectionParameters))
        {
        }

        /// <summary>
        /// Uses the default QcServiceConnectionParameters, with no server, port or credentials
        /// given.
        /// </summary>
        public QcService()
            : this(new QcServiceConnectionParameters())
        {
        }

        public QcService(string serverName)
            : this(new QcServiceConnectionParameters(serverName))
        {
        }

        public QcService(string serverName, int port)
            : this(new QcServiceConnectionParameters(serverName, port))
        {
        }

        /// <summary>
        /// The user name and SecureString password go in the fourth and fifth positions, and the
        /// third and sixth arguments are left null.
        /// </summary>
        public QcService(string serverName, int port, string userName, SecureString userPassword)
            : this(new QcServiceConnectionParameters(serverName, port, null, userName, userPassword, null))
        {
        }

        /// <summary>
        /// Reads Client from the wrapper on every access instead of caching it, so each call uses
        /// the client the wrapper holds at that moment.
        /// </summary>
        internal Internal.IQcService QcServiceClient
        {
            get
            {
                return this.serviceClient.Client;
            }
        }

        /// <summary>
        /// Gives other types in the assembly the same factory, so the managers they create share
        /// this service's connection settings.
        /// </summary>
        internal IQcClientManagersFactory QcServiceClientsFactory
        {
            get
            {
                return this.clientManagersFactory;
            }
        }

        internal QcServiceConnectionParameters ConnectionParameters
        {
            get
            {
                return this.connectionParameters;
            }
        }

        /// <summary>
        /// Gives the same client as serviceConfigurationClient.Client. Some members below use the
        /// field directly and some use this property.
        /// </summary>
        internal IQcServiceConfiguration QcServiceConfigurationClient
        {
            get
            {
                return this.serviceConfigurationClient.Client;
            }
        }

        /// <summary>
        /// Returns what EnumerateConnectors gives without copying it or wrapping it.
        /// </summary>
        public IEnumerable<QcConnectorInfo> GetConnectors()
        {
            return this.QcServiceClient.EnumerateConnectors();
        }

        /// <summary>
        /// Cast is lazy, so each item is cast as the caller enumerates.
        /// </summary>
        IEnumerable<IQcConnectorInfo> IQcService.GetConnectors()
        {
            return this.GetConnectors().Cast<IQcConnectorInfo>();
        }

        /// <summary>
        /// Fetches every connector and indexes it by Id. When two connectors share an Id, the later
        /// one overwrites the earlier, so the last one wins. The lookup uses the dictionary's
        /// default comparer, which for string keys is ordinal and case-sensitive, so "ab" does not
        /// find "AB". An Id that is missing throws ArgumentException, and a null connectorId makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        public QcConnectorInfo GetConnector(string connectorId)
        {
            var connectors = new Dictionary<string, QcConnectorInfo>();
            foreach (var connectorInfo in this.GetConnectors())
            {
                connectors[connectorInfo.Id] = connectorInfo;
            }

            QcConnectorInfo result;
            if (!connectors.TryGetValue(connectorId, out result))
            {
                throw new ArgumentException(string.Format("Connector with id '{0}' is not found.", connectorId));
            }

            return result;
        }

        IQcConnectorInfo IQcService.GetConnector(string connectorId)
        {
            return this.GetConnector(connectorId);
        }

        /// <summary>
        /// The factory's result is cast to the concrete type, so a factory that returns some other
        /// IQcSyncHistoryManager throws InvalidCastException here.
        /// </summary>
        public QcSyncHistoryManager CreateSyncHistoryManager()
        {
            return (QcSyncHistoryManager)this.clientManagersFactory.GetQCSyncHistoryManager();
        }

        IQcSyncHistoryManager IQcService.CreateSyncHistoryManager()
        {
            return this.CreateSyncHistoryManager();
        }

        /// <summary>
        /// Same cast pattern as CreateSyncHistoryManager; a different implementation from the
        /// factory throws InvalidCastException.
        /// </summary>
        public QcExecutionMonitor CreateExecutionMonitor()
        {
            return (QcExecutionMonitor)this.clientManagersFactory.CreateExecutionMonitor();
        }

        IQcExecutionMonitor IQcService.CreateExecutionMonitor()
        {
            return this.CreateExecutionMonitor();
        }

        /// <summary>
        /// Same cast pattern: the factory's result must be a QcRollbackManager.
        /// </summary>
        public QcRollbackManager CreateRollbackManager()
        {
            return (QcRollbackManager)this.clientManagersFactory.CreateRollbackManager();
        }

        IQcRollbackManager IQcService.CreateRollbackManager()
        {
            return this.CreateRollbackManager();
        }

        /// <summary>
        /// Builds a new Connection from the connector's defaults and makes no service call.
        /// Password sync starts on only when both flags are true. For example,
        /// CanBePasswordSyncTarget true with PasswordSyncIsOnByDefault false leaves it off. The
        /// unique Id attributes are appended to the new connection's list.
        /// </summary>
        public QcConnection CreateConnection(QcConnectorInfo connectorInfo)
        {
            var connection = new Connection
                                 {
                                     ConnectorId = connectorInfo.Id,
                                     Description = connectorInfo.Description
                                 };
            connection.UniqueIdAttributes.AddRange(connectorInfo.UniqueID);
            connection.PasswordSyncOptions.IsPasswordSyncEnabled = connectorInfo.CanBePasswordSyncTarget && connectorInfo.PasswordSyncIsOnByDefault;
            connection.IsShared = connectorInfo.SupportsSharing;

            return new ApiQcConnection(this, connection);
        }

        /// <summary>
        /// Repeats the body of the public overload instead of calling it, because the public one
        /// takes the concrete QcConnectorInfo and this one takes the interface. Any change to how
        /// defaults are copied has to be made in both places.
        /// </summary>
        IQcConnection IQcService.CreateConnection(IQcConnectorInfo connectorInfo)
        {
            var connection = new Connection
                                 {
                                     ConnectorId = connectorInfo.Id,
                                     Description = connectorInfo.Description
                                 };
            connection.UniqueIdAttributes.AddRange(connectorInfo.UniqueID);
            connection.PasswordSyncOptions.IsPasswordSyncEnabled = connectorInfo.CanBePasswordSyncTarget && connectorInfo.PasswordSyncIsOnByDefault;
            connection.IsShared = connectorInfo.SupportsSharing;

            return new ApiQcConnection(this, connection);
        }

        /// <summary>
        /// ToArray makes the result a fixed list of wrappers built from the configurations fetched
        /// at call time. Enumerating it again does not query the service again.
        /// </summary>
        public IEnumerable<QcConnection> GetConnections()
        {
            return this.QcServiceClient.EnumerateConnections().Select(connectionConfig => new ApiQcConnection(this, connectionConfig)).ToArray();
        }

        IEnumerable<IQcConnection> IQcService.GetConnections()
        {
            return this.GetConnections().Cast<IQcConnection>();
        }

        /// <summary>
        /// A null result from the service becomes an ArgumentException that names the id.
        /// </summary>
        public QcConnection GetConnection(Guid connectionId)
        {
            Connection connection = this.QcServiceClient.GetConnectionById(connectionId);
            if (connection == null)
            {
                throw new ArgumentException(string.Format("Connection with id '{0}' is not found.", connectionId));
            }

            return new ApiQcConnection(this, connection);
        }

        IQcConnection IQcService.GetConnection(Guid connectionId)
        {
            return this.GetConnection(connectionId);
        }

        /// <summary>
        /// Whatever the service's name filter matches, only the first element is used and any
        /// others are ignored. A null or empty array throws ArgumentException.
        /// </summary>
        public QcConnection GetConnection(string connectionName)
        {
            Connection[] connectionConfig = this.QcServiceClient.GetConnectionsByNameFilter(connectionName);
            if (null == connectionConfig || connectionConfig.Length < 1)
            {
                throw new ArgumentException(string.Format("Connection with name '{0}' is not found.", connectionName));
            }

            return new ApiQcConnection(this, connectionConfig[0]);
        }

        IQcConnection IQcService.GetConnection(string connectionName)
        {
            return this.GetConnection(connectionName);
        }

        /// <summary>
        /// Passes the id straight to the service. There is no existence check here, unlike the
        /// by-name overload.
        /// </summary>
        public void DeleteConnection(Guid connectionId)
        {
            this.QcServiceClient.DeleteConnection(connectionId);
        }

        /// <summary>
        /// Makes two service calls: a name lookup, then a delete by the Id of the first match. When
        /// nothing matches it throws before any delete.
        /// </summary>
        public void DeleteConnection(string connectionName)
        {
            Connection[] connectionConfig = this.QcServiceClient.GetConnectionsByNameFilter(connectionName);
            if (null == connectionConfig || connectionConfig.Length < 1)
            {
                throw new ArgumentException(string.Format("Connection with name '{0}' is not found.", connectionName));
            }

            this.QcServiceClient.DeleteConnection(connectionConfig[0].Id);
        }

        /// <summary>
        /// Wraps an empty Workflow configuration and makes no service call.
        /// </summary>
        public QcWorkflow CreateWorkflow()
        {
            var workflowConfig = new Workflow();
            return new QcWorkflow(this, workflowConfig);
        }

        IQcWorkflow IQcService.CreateWorkflow()
        {
            return this.CreateWorkflow();
        }

        /// <summary>
        /// Materialised with ToArray, like GetConnections, so the wrappers reflect the service's
        /// state at call time.
        /// </summary>
        public IEnumerable<QcWorkflow> GetWorkflows()
        {
            return this.QcServiceClient.EnumerateWorkflows().Select(workflowConfig => new QcWorkflow(this, workflowConfig)).ToArray();
        }

        IEnumerable<IQcWorkflow> IQcService.GetWorkflows()
        {
            return this.GetWorkflows().Cast<IQcWorkflow>();
        }

        /// <summary>
        /// Like GetConnection by id: a null from the service becomes an ArgumentException.
        /// </summary>
        public QcWorkflow GetWorkflow(Guid workflowId)
        {
            Workflow workflowConfig = this.QcServiceClient.GetWorkflowById(workflowId);
            if (null == workflowConfig)
            {
                throw new ArgumentException(string.Format("Workflow with id '{0}' is not found.", workflowId));
            }

            return new QcWorkflow(this, workflowConfig);
        }

        IQcWorkflow IQcService.GetWorkflow(Guid workflowId)
        {
            return this.GetWorkflow(workflowId);
        }

        /// <summary>
        /// Only the first workflow matched by the name filter is returned. No match throws
        /// ArgumentException.
        /// </summary>
        public QcWorkflow GetWorkflow(string workflowName)
        {
            Workflow[] workflowConfig = this.QcServiceClient.GetWorkflowsByNameFilter(workflowName);

            if (null == workflowConfig || workflowConfig.Length < 1)
            {
                throw new ArgumentException(string.Format("Workflow with name '{0}' is not found.", workflowName));
            }

            return new QcWorkflow(this, workflowConfig[0]);
        }

        IQcWorkflow IQcService.GetWorkflow(string workflowName)
        {
            return this.GetWorkflow(workflowName);
        }

        public void DeleteWorkflow(Guid workflowId)
        {
            this.QcServiceClient.DeleteWorkflow(workflowId);
        }

        /// <summary>
        /// Looks up by name, then deletes the first match by Id. No match throws before any delete
        /// call.
        /// </summary>
        public void DeleteWorkflow(string workflowName)
        {
            Workflow[] workflowConfig = this.QcServiceClient.GetWorkflowsByNameFilter(workflowName);

            if (null == workflowConfig || workflowConfig.Length < 1)
            {
                throw new ArgumentException(string.Format("Workflow with name '{0}' is not found.", workflowName));
            }

            this.QcServiceClient.DeleteWorkflow(workflowConfig[0].Id);
        }

        /// <summary>
        /// Flattens two levels: each linked connections pair gives one QcMappingPair per
        /// object-type pair it holds. For example, two connection pairs holding 3 and 1 type pairs
        /// give 4 results, and each result keeps a reference to its parent pair.
        /// </summary>
        public IEnumerable<QcMappingPair> GetMappingPairs()
        {
            return this.QcServiceClient.EnumerateLinkedConnectionsPairs().SelectMany(linkedConnectionsPair => linkedConnectionsPair.LinkedObjectTypePairs, (linkedConnectionsPair, linkedObjectTypesPair) => new QcMappingPair(this, linkedConnectionsPair, linkedObjectTypesPair)).ToArray();
        }

        IEnumerable<IQcMappingPair> IQcService.GetMappingPairs()
        {
            return this.GetMappingPairs().Cast<IQcMappingPair>();
        }

        /// <summary>
        /// Keeps only the connection pairs where connectionId is on either side, then flattens the
        /// same way as the unfiltered overload.
        /// </summary>
        public IEnumerable<QcMappingPair> GetMappingPairs(Guid connectionId)
        {
            return this.QcServiceClient.EnumerateLinkedConnectionsPairs().Where(pair => pair.Connection1Id == connectionId || pair.Connection2Id == connectionId).SelectMany(linkedConnectionsPair => linkedConnectionsPair.LinkedObjectTypePairs, (linkedConnectionsPair, linkedObjectTypesPair) => new QcMappingPair(this, linkedConnectionsPair, linkedObjectTypesPair)).ToArray();
        }

        IEnumerable<IQcMappingPair> IQcService.GetMappingPairs(Guid connectionId)
        {
            return this.GetMappingPairs(connectionId).Cast<IQcMappingPair>();
        }

        /// <summary>
        /// Also keeps only the type pairs whose object type on the connectionId side equals
        /// objectType, ignoring case. For example, "User" matches "user". A null objectType makes
        /// Equals return false, so nothing matches.
        /// </summary>
        public IEnumerable<QcMappingPair> GetMappingPairs(Guid connectionId, string objectType)
        {
            return this.QcServiceClient.EnumerateLinkedConnectionsPairs().Where(pair => pair.Connection1Id == connectionId || pair.Connection2Id == connectionId).SelectMany(linkedConnectionsPair => linkedConnectionsPair.LinkedObjectTypePairs.Where(typesPair => typesPair.ObjectType[connectionId].Equals(objectType, StringComparison.OrdinalIgnoreCase)), (linkedConnectionsPair, linkedObjectTypesPair) => new QcMappingPair(this, linkedConnectionsPair, linkedObjectTypesPair)).ToArray();
        }

        IEnumerable<IQcMappingPair> IQcService.GetMappingPairs(Guid connectionId, string objectType)
        {
            return this.GetMappingPairs(connectionId, objectType).Cast<IQcMappingPair>();
        }

        /// <summary>
        /// TryGetItem picks the single pair for the two connection ids. If there is none, the
        /// result is empty rather than an exception. Unlike the other overloads this result is not
        /// materialised, so a new set of wrappers is built every time the caller enumerates it.
        /// </summary>
        public IEnumerable<QcMappingPair> GetMappingPairs(Guid connectionId1, Guid connectionId2)
        {
            LinkedConnectionsPair connectionsPair;
            if (LinkedConnectionsPairUtils.TryGetItem(this.QcServiceClient.EnumerateLinkedConnectionsPairs(), connectionId1, connectionId2, out connectionsPair))
            {
                LinkedObjectTypesPairCollection pairsOfSchemaObjectTypes = connectionsPair.LinkedObjectTypePairs;
                return pairsOfSchemaObjectTypes.Select(linkedObjectTypesPair => new QcMappingPair(this, connectionsPair, linkedObjectTypesPair));
            }

            return Enumerable.Empty<QcMappingPair>();
        }

        IEnumerable<IQcMappingPair> IQcService.GetMappingPairs(Guid connectionId1, Guid connectionId2)
        {
            return this.GetMappingPairs(connectionId1, connectionId2).Cast<IQcMappingPair>();
        }

        /// <summary>
        /// Finds or creates the connection pair, then finds or creates the type pair inside it. The
        /// created flag is shared by both calls, so the second call overwrites the first, and the
        /// value is never read. This method makes no save call, so a newly created pair is held
        /// only by the returned object and its parent.
        /// </summary>
        public QcMappingPair GetMappingPair(Guid connectionId1, Guid connectionId2, string objectType1, string objectType2)
        {
            bool created;
            LinkedConnectionsPair[] pairsOfConnections = this.QcServiceClient.EnumerateLinkedConnectionsPairs();
            LinkedConnectionsPair parent = LinkedConnectionsPairUtils.GetExistingOrCreateNewItem(pairsOfConnections, connectionId1, connectionId2, out created);
            LinkedObjectTypesPair pairOfSchemaObjectTypes = parent.LinkedObjectTypePairs.GetExistingOrCreateNewItem(connectionId1, connectionId2, objectType1, objectType2, out created);
            return new QcMappingPair(this, parent, pairOfSchemaObjectTypes);
        }

        IQcMappingPair IQcService.GetMappingPair(Guid connectionId1, Guid connectionId2, string objectType1, string objectType2)
        {
            return this.GetMappingPair(connectionId1, connectionId2, objectType1, objectType2);
        }

        /// <summary>
        /// Does nothing when the type pair is not found. When it is the only type pair under its
        /// parent, the whole linked connections pair is deleted. Otherwise only that type pair is
        /// removed and the parent is saved. For example, a parent with 1 type pair is deleted, and
        /// a parent with 3 is saved with the other 2.
        /// </summary>
        public void DeleteMappingPair(Guid connectionId1, Guid connectionId2, string objectType1, string objectType2)
        {
            LinkedConnectionsPair[] pairsOfConnections = this.QcServiceClient.EnumerateLinkedConnectionsPairs();
            LinkedConnectionsPair parent;
            LinkedObjectTypesPair pairOfSchemaObjectTypes;
            if (LinkedConnectionsPairUtils.TryGetTypesPair(pairsOfConnections, connectionId1, connectionId2, objectType1, objectType2, out pairOfSchemaObjectTypes, out parent))
            {
                if (parent.LinkedObjectTypePairs.Count == 1)
                {
                    this.QcServiceClient.DeleteLinkedConnectionsPair(parent.Id);
                }
                else
                {
                    parent.LinkedObjectTypePairs.Remove(pairOfSchemaObjectTypes.Id);
                    this.QcServiceClient.SaveLinkedConnectionsPair(parent);
                }
            }
        }

        /// <summary>
        /// Wraps a new, empty rule configuration and makes no service call.
        /// </summary>
        public IQcPasswordSynchronizationRule CreatePasswordSyncRule()
        {
            var passwordSyncRuleConfig = new PasswordSynchronizationRule();
            return new QcPasswordSynchronizationRule(this, passwordSyncRuleConfig);
        }

        /// <summary>
        /// Select over the returned dictionary is lazy: new wrappers are made on each enumeration,
        /// in the dictionary's enumeration order. The dictionary itself is fetched once, when this
        /// method is called.
        /// </summary>
        public IEnumerable<IQcPasswordSynchronizationRule> GetPasswordSyncRules()
        {
            Dictionary<Guid, PasswordSynchronizationRule> configs = this.QcServiceClient.GetPasswordSynchronizationRules();
            return configs.Select(s => new QcPasswordSynchronizationRule(this, s.Value));
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing, unlike GetConnection and
        /// GetWorkflow. It checks with ContainsKey and then reads with the indexer, so the key is
        /// looked up twice.
        /// </summary>
        public IQcPasswordSynchronizationRule GetPasswordSyncRule(Guid passwordSyncRuleId)
        {
            Dictionary<Guid, PasswordSynchronizationRule> passwordSyncRules = this.QcServiceClient.GetPasswordSynchronizationRules();
            return passwordSyncRules.ContainsKey(passwordSyncRuleId) ? new QcPasswordSynchronizationRule(this, passwordSyncRules[passwordSyncRuleId]) : null;
        }

        /// <summary>
        /// Passes the id straight to the service with no existence check.
        /// </summary>
        public void DeletePasswordSyncRule(Guid passwordSyncRuleId)
        {
            this.QcServiceClient.DeletePasswordSynchronizationRule(passwordSyncRuleId);
        }

        /// <summary>
        /// Each read calls GetServiceInstanceInfo, so reading ServiceId and then ServiceVersion
        /// makes two service calls.
        /// </summary>
        public Guid ServiceId
        {
            get
            {
                return this.serviceConfigurationClient.Client.GetServiceInstanceInfo().ServiceId;
            }
        }

        public string ServiceVersion
        {
            get
            {
                return this.serviceConfigurationClient.Client.GetServiceInstanceInfo().ServiceVersion;
            }
        }

        /// <summary>
        /// Both DbConfig objects point at the same SqlServer and differ only in Database. With
        /// Windows authentication, IntegratedSecurity is 1 and the user and password are null;
        /// otherwise it is 0 and the SQL user name and password are set.
        /// </summary>
        public void CreateNewConfiguration(QcSqlConfiguration sqlConfiguration, string configurationProfileFile = null, string filePassword = null)
        {
            var configurationDb = new DbConfig
                                      {
                                          Database = sqlConfiguration.ConfigurationDatabase,
                                          DataSource = sqlConfiguration.SqlServer,
                                          IntegratedSecurity = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                          UserId = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserName,
                                          ClearTextPassword = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserPassword,
                                      };

            var executionDb = new DbConfig
                                  {
                                      Database = sqlConfiguration.ExecutionDatabase,
                                      DataSource = sqlConfiguration.SqlServer,
                                      IntegratedSecurity = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                      UserId = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserName,
                                      ClearTextPassword = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserPassword,
                                  };

            // One key is generated and used both for creating the databases and for the profile
            // file, so the file always carries the key the service received.
            string sharedKey = DbWizardUtils.CreateSharedKey();

            this.serviceConfigurationClient.Client.CreateDbsWithSharedKey(configurationDb, executionDb, sharedKey);

            // The profile is written only after CreateDbsWithSharedKey returns, so a failed
            // creation writes no file. With no file path the key is not kept by this method;
            // ExportConfigurationProfile can write it later from the service. filePassword is
            // passed through even when it is null.
            if (configurationProfileFile != null)
            {
                var codeFile = new CodeFile
                                   {
                                       ConfigurationDb = sqlConfiguration.ConfigurationDatabase,
                                       ExecutionDb = sqlConfiguration.ExecutionDatabase,
                                       DataSource = sqlConfiguration.SqlServer,
                                       EncryptionKey = sharedKey,
                                   };
                DbWizardUtils.SaveCodeFile(configurationProfileFile, filePassword, codeFile);
            }
        }

        /// <summary>
        /// The server, the database names and the key all come from the profile file; only the SQL
        /// credentials come from the caller, mapped with the same Windows-authentication rule as
        /// CreateNewConfiguration.
        /// </summary>
        public void ShareExistingConfiguration(string configurationProfileFile, string filePassword, QcSqlCredentials sqlCredentials)
        {
            CodeFile codeFile;
            string sharedKeyResult;
            string errorMessage;
            if (DbWizardUtils.TryReadCodeFile(configurationProfileFile, filePassword, out codeFile, out sharedKeyResult, out errorMessage))
            {
                var configurationDb = new DbConfig
                                          {
                                              Database = codeFile.ConfigurationDb,
                                              DataSource = codeFile.DataSource,
                                              IntegratedSecurity = sqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                              UserId = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserName,
                                              ClearTextPassword = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserPassword,
                                          };

                var executionDb = new DbConfig
                                      {
                                          Database = codeFile.ExecutionDb,
                                          DataSource = codeFile.DataSource,
                                          IntegratedSecurity = sqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                          UserId = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserName,
                                          ClearTextPassword = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserPassword,
                                      };

                // Hands over the key read from the file, not a new one, so both sides use the same
                // key.
                this.serviceConfigurationClient.Client.ShareExistingDbs(configurationDb, executionDb, codeFile.EncryptionKey);
            }
            else
            {
                // A file that cannot be read gives an ApplicationException with the two reader
                // messages joined as "{result}. {error}". For example, "A" and "B" become "A. B".
                throw new ApplicationException(string.Format("{0}. {1}", sharedKeyResult, errorMessage));
            }
        }

        /// <summary>
        /// Same file-reading and DbConfig building as ShareExistingConfiguration, but calls
        /// TakeExistingDbs with the file's key and false.
        /// </summary>
        public void UseAbandonedConfiguration(string configurationProfileFile, string filePassword, QcSqlCredentials sqlCredentials)
        {
            CodeFile codeFile;
            string sharedKeyResult;
            string errorMessage;
            if (DbWizardUtils.TryReadCodeFile(configurationProfileFile, filePassword, out codeFile, out sharedKeyResult, out errorMessage))
            {
                var configurationDb = new DbConfig
                                          {
                                              Database = codeFile.ConfigurationDb,
                                              DataSource = codeFile.DataSource,
                                              IntegratedSecurity = sqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                              UserId = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserName,
                                              ClearTextPassword = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserPassword,
                                          };

                var executionDb = new DbConfig
                                      {
                                          Database = codeFile.ExecutionDb,
                                          DataSource = codeFile.DataSource,
                                          IntegratedSecurity = sqlCredentials.UseWindowsAuthentication ? 1 : 0,
                                          UserId = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserName,
                                          ClearTextPassword = sqlCredentials.UseWindowsAuthentication ? null : sqlCredentials.SqlUserPassword,
                                      };

                this.serviceConfigurationClient.Client.TakeExistingDbs(configurationDb, executionDb, codeFile.EncryptionKey, false);
            }
            else
            {
                throw new ApplicationException(string.Format("{0}. {1}", sharedKeyResult, errorMessage));
            }
        }

        /// <summary>
        /// Uses the server and database names from the given SQL configuration and a newly
        /// generated key, and passes true to TakeExistingDbs. The key is not written anywhere here;
        /// ExportConfigurationProfile reads the current key back from the service to save it.
        /// </summary>
        public void UseAbandonedConfiguration(QcSqlConfiguration sqlConfiguration)
        {
            var configurationDb = new DbConfig
            {
                Database = sqlConfiguration.ConfigurationDatabase,
                DataSource = sqlConfiguration.SqlServer,
                IntegratedSecurity = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? 1 : 0,
                UserId = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserName,
                ClearTextPassword = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserPassword,
            };

            var executionDb = new DbConfig
            {
                Database = sqlConfiguration.ExecutionDatabase,
                DataSource = sqlConfiguration.SqlServer,
                IntegratedSecurity = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? 1 : 0,
                UserId = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserName,
                ClearTextPassword = sqlConfiguration.SqlCredentials.UseWindowsAuthentication ? null : sqlConfiguration.SqlCredentials.SqlUserPassword,
            };

            string sharedKey = DbWizardUtils.CreateSharedKey();

            this.serviceConfigurationClient.Client.TakeExistingDbs(configurationDb, executionDb, sharedKey, true);
        }

        /// <summary>
        /// Makes three reads from the configuration client. DataSource is taken from the
        /// configuration database only, which matches the create path, where both databases share
        /// one server. A null configuration database, which IsConfigured counts as not configured,
        /// raises NullReferenceException when DataSource is read.
        /// </summary>
        public void ExportConfigurationProfile(string configurationProfileFile, string filePassword)
        {
            DbConfig currentConfigurationDb = this.serviceConfigurationClient.Client.GetCurrentConfigurationDb();
            DbConfig currentExecutionDb = this.serviceConfigurationClient.Client.GetCurrentExecutionDb();
            string currentSharedKey = this.serviceConfigurationClient.Client.GetCurrentSharedKey();
            var codeFile = new CodeFile
                               {
                                   DataSource = currentConfigurationDb.DataSource,
                                   ConfigurationDb = currentConfigurationDb.Database,
                                   ExecutionDb = currentExecutionDb.Database,
                                   EncryptionKey = currentSharedKey,
                               };

            DbWizardUtils.SaveCodeFile(configurationProfileFile, filePassword, codeFile);
        }

        /// <summary>
        /// The service counts as configured only when a current configuration database exists; the
        /// execution database is not checked.
        /// </summary>
        public bool IsConfigured()
        {
            DbConfig currentConfigurationDb = this.serviceConfigurationClient.Client.GetCurrentConfigurationDb();
            return currentConfigurationDb != null;
        }

        /// <summary>
        /// Returns the service's array as it is, with no wrapping.
        /// </summary>
        public ExtensionInfo[] EnumerateExtensions()
        {
            return this.QcServiceClient.EnumerateExtensions();
        }

        /// <summary>
        /// Disposes the object-service wrapper first, then the configuration wrapper. Managers
        /// returned by the Create* methods are not tracked here, so this call does not dispose
        /// them.
        /// </summary>
        public void Dispose()
        {
            this.serviceClient.Dispose();
            this.serviceConfigurationClient.Dispose();
        }
    }
}
