/*
 * Creates, inspects and maintains the configuration and execution databases described by a
 * DbConfig. It checks for, creates and drops a database over a connection with no initial catalog,
 * runs embedded SQL scripts split on GO, and reads or writes the db-info table and the
 * service-instances table. Methods taking a DbConfig build their own connection provider from it;
 * the parameterless public methods use the configured provider from DbConnectionProvidersManager
 * instead. Each public write method runs its helper call, or a short sequence of them, inside one
 * transaction that is committed only after every step returns.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Data;

using Torritix.QuickConnect.QcDbConnection;

using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.QcProjects.DbConfiguration.Tables;
using Torritix.QuickConnect.QcProjects.TableManagers;
using Torritix.QuickConnect.QcProjects.Tables;
using Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Text;

namespace Torritix.QuickConnect.QcProjects.DbConfiguration
{
   using static Torritix.QuickConnect.QcProjects.DbManagers;

   internal class DbConfigurationManager : IDbConfigurationManager
   {
      #region Private Members

      private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

      /// <summary>
      /// Written into new databases through the $(dbVersion) script placeholder and exposed as
      /// CurrentDbVersion, so callers can compare it with what GetDbVersion reads from an existing
      /// database.
      /// </summary>
      private const long currentDbVersion = 8;

      private DbInfoTable dbInfoTable = new DbInfoTable();
      private ServiceInstancesTable serviceInstancesTable = new ServiceInstancesTable();

      /// <summary>
      /// Lazily captures text up to each "GO" that is followed by whitespace, then consumes that GO
      /// and any whitespace after it. Singleline lets a batch span lines and IgnoreCase also
      /// matches "go". For "A\nGO\nB\nGO\n" the batches are "A\n" and "B\n". Text after the last
      /// GO-plus-whitespace is not matched, so it is never run.
      /// </summary>
      private static readonly Regex splitBatchScript = new Regex("(?'" + "value" + "'.+?)(?=GO\\s)GO\\s*",
         RegexOptions.Singleline | RegexOptions.IgnoreCase);

      #endregion

      #region IDbConfigurationManager Members

      public long CurrentDbVersion
      {
         get { return currentDbVersion; }
      }

      /// <summary>
      /// Runs against master's sysdatabases over a connection with no initial catalog, so it works
      /// before the target database exists. The name goes in as a parameter, and an empty result
      /// gives false through FirstOrDefault.
      /// </summary>
      public bool IsDbExists(DbConfig dbConfig)
      {
         QueryBuilder query = new QueryBuilder(
           @" IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @dbName) SELECT 1 ELSE SELECT 0");
         KeyValuePair<string, object>[] args = { new KeyValuePair<string, object>("@dbName", dbConfig.Database) };

         using (var queryResults = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
         {
            var dbExists = queryResults.GetQueryResult(query.GetParametrizedQuery(), args).Select(r => r.GetInt32(0) > 0).
               FirstOrDefault();

            return dbExists;
         }
      }

      public void CreateDb(DbConfig dbConfig)
      {
         // The name is bracket-quoted with any "]" doubled, e.g. my]db becomes [my]]db]; a null
         // name is treated as an empty string.
         string query = string.Format("create database [{0}]", (dbConfig.Database ?? string.Empty).Replace("]", "]]"));
         using (var dbConnection = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
         {
            dbConnection.ExecuteNonQuery(query);
         }
      }

      public void DropDb(DbConfig dbConfig)
      {
         // Same quoting as CreateDb; runs over a connection with no initial catalog, so it does
         // not depend on connecting to the database being dropped.
         string query = string.Format("drop database [{0}]", (dbConfig.Database ?? string.Empty).Replace("]", "]]"));
         using (var dbConnection = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
         {
            dbConnection.ExecuteNonQuery(query);
         }
      }

      public void CreateDbContent(DbConfig configurationDbConfig, DbConfig executionDbConfig, Guid replicationGroupId,
         ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash)
      {
         // When both configs name the same server and database, the system tables are created
         // once, in the configuration step, and the execution step skips them.
         bool useSharedTables = IsSameDb(configurationDbConfig, executionDbConfig);

         CompositeTransactionExecutor transactionExecutor = new CompositeTransactionExecutor();
         // The table scripts run first because the later steps write into the db-info,
         // service-instance and mail configuration tables. SetSharedKeyHash updates the db-info
         // table without a filter, so it depends on the system script having already filled that
         // table.
         transactionExecutor.AddItem(CreateSqlConnectionProvider(configurationDbConfig),
            conn =>
            {
               CreateDbTables(conn, Properties.Resources.QCConfigurationNew);

               CreateParametrizedDbTables(conn, replicationGroupId, Properties.Resources.QCSystemDb);

               SetSharedKeyHash(conn, sharedKeyHash);

               SetDefaultMailConfiguration(conn);

               SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
            });
         transactionExecutor.AddItem(CreateSqlConnectionProvider(executionDbConfig),
            conn =>
            {
               CreateDbTables(conn, Properties.Resources.QCExecutionDataNew);

               if (!useSharedTables)
                  CreateParametrizedDbTables(conn, replicationGroupId, Properties.Resources.QCSystemDb);
            });
         // Commit is called only after Execute has run both steps; if either step throws, Commit
         // is never reached.
         using (DbUndoableItem undoDbContent = transactionExecutor.Execute())
         {
            undoDbContent.Commit();
         }
      }

      /// <summary>
      /// Any exception, such as a missing database or db-info table, is logged at debug level and
      /// reported as false with dbVersion left at 0. An existing but empty db-info table instead
      /// gives true with 0.
      /// </summary>
      public bool TryGetDbVersion(DbConfig dbConfig, out long dbVersion)
      {
         dbVersion = 0;
         try
         {
            dbVersion = GetDbVersion(dbConfig);
            return true;
         }
         catch (Exception ex)
         {
            log.DebugException("Can't read dbVersion", ex);
         }
         return false;
      }

      public string GetSharedKeyHash(DbConfig dbConfig)
      {
         using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
         {
            // Take(1) comes before the null filter, so only the first row counts. If its hash is
            // NULL, or the table has no rows, the result is null.
            var sharedKeyHash = conn.Select(dbInfoTable.TableName, DbInfoTable.SharedKeyHashColumn).Take(1).Where(
               r => !r.IsDBNull(0)).Select(r => r.GetString(0)).FirstOrDefault();
            return sharedKeyHash;
         }
      }

      public void SetServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey)
      {
         using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
               transaction.Commit();
            }
         }
      }

      /// <summary>
      /// Removes every registered instance, registers this one and overwrites the hash, all in one
      /// transaction committed only after the last write. An empty hash is only logged and is still
      /// written.
      /// </summary>
      public void DeleteAllAndSetThisServiceInstance(DbConfig dbConfig,
         ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash)
      {
         using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               DeleteAllServiceInstances(conn);
               SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
               if(string.IsNullOrEmpty(sharedKeyHash))
                  log.Debug("IsNullOrEmpty(sharedKeyHash) = true");
               SetSharedKeyHash(conn, sharedKeyHash);
               transaction.Commit();
            }
         }
      }

      public void DeleteServiceInstance(DbConfig dbConfig, Guid serviceInstanceId)
      {
         using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               DeleteServiceInstance(conn, serviceInstanceId);
               transaction.Commit();
            }
         }
      }

      #endregion

      #region Public Methods

      /// <summary>
      /// Reads the configured configuration database, not a DbConfig; gives Guid.Empty when the
      /// db-info table has no row.
      /// </summary>
      public Guid GetReplicationGroupId()
      {
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            Guid groupId = conn.Select(dbInfoTable.TableName, DbInfoTable.ReplicationGroupIdColumn).Select(r => r.GetGuid(0)).FirstOrDefault();
            return groupId;
         }
      }

      /// <summary>
      /// Only the id, computer name and version columns are read, so the shared key is never loaded
      /// here; gives null when no row has this id.
      /// </summary>
      public ServiceInstanceInfo GetServiceInstanceById(Guid serviceInstanceId)
      {
         var tableRecordConverter = TableConverters.GetTableRecordToServiceInstanceInfoConverter();
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection() )
         {
            ServiceInstanceInfo serviceInstance = conn.Select(serviceInstancesTable.TableName,
                   new TableColumn[]
                   {
                      ServiceInstancesTable.ServiceIdColumn,
                      ServiceInstancesTable.ComputerNameColumn,
                      ServiceInstancesTable.ServiceVersionColumn
                   },
                     new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId)).Select(
                     tableRecordConverter).FirstOrDefault();
            return serviceInstance;
         }
      }

      public ServiceInstanceInfo[] GetServiceInstances()
      {
         var tableRecordConverter = TableConverters.GetTableRecordToServiceInstanceInfoConverter();
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            var serviceInstances = conn.Select(serviceInstancesTable.TableName,
               new TableColumn[]
               {
                  ServiceInstancesTable.ServiceIdColumn,
                  ServiceInstancesTable.ComputerNameColumn,
                  ServiceInstancesTable.ServiceVersionColumn
               }).
               Select(tableRecordConverter).ToArray();
            return serviceInstances;
         }
      }

      public void DeleteServiceInstance(Guid serviceInstanceId)
      {
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               DeleteServiceInstance(conn, serviceInstanceId);
               transaction.Commit();
            }
         }
      }


      /// <summary>
      /// Returns the stored encrypted key for that instance, or null when no row has this id.
      /// </summary>
      public string GetSharedKeyForServiceInstance(Guid serviceInstanceId)
      {
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            var sharedKey = conn.Select(serviceInstancesTable.TableName,
               ServiceInstancesTable.SharedKeyColumn,
                 new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId)).Select(
                     r => r.GetString(0)).FirstOrDefault();
            return sharedKey;
         }
      }

      public void SetSharedKeyForServiceInstance(Guid serviceInstanceId, string encryptedSharedKey)
      {
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               SetSharedKeyForServiceInstance(conn, serviceInstanceId, encryptedSharedKey);
               transaction.Commit();
            }
         }
      }

      public void ClearSharedKeyForServiceInstance(Guid serviceInstanceId)
      {
         using (var conn = DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
         {
            using (var transaction = conn.BeginTransaction())
            {
               ClearSharedKeyForServiceInstance(conn, serviceInstanceId);
               transaction.Commit();
            }
         }
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// Returns a provider whose factory builds a new connection on each call, decrypting the
      /// password each time. With pooling off, each connection opens its own server session and
      /// closing it ends that session.
      /// </summary>
      private static IQcDbConnectionProvider CreateSqlConnectionProvider(DbConfig dbConfig)
      {
         return new QcDbConnectionProvider(() =>
          {
             SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
             if (!string.IsNullOrEmpty(dbConfig.DataSource))
                connectionStringBuilder.DataSource = dbConfig.DataSource;
             if (!string.IsNullOrEmpty(dbConfig.Database))
                connectionStringBuilder.InitialCatalog = dbConfig.Database;
             connectionStringBuilder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
             if (!string.IsNullOrEmpty(dbConfig.UserId))
                connectionStringBuilder.UserID = dbConfig.UserId;
             if (dbConfig.EncryptedPassword != null)
                connectionStringBuilder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
             // not enlisted in an ambient transaction (see DBConnectionProvider)
             connectionStringBuilder.Enlist = false;
             connectionStringBuilder.Pooling = false;
             return new SqlConnection(connectionStringBuilder.ConnectionString);
          });
      }

      /// <summary>
      /// InitialCatalog is never set, so the login's default database is used; that lets
      /// IsDbExists, CreateDb and DropDb run whether or not the target exists. Pooling keeps the
      /// SqlClient default here.
      /// </summary>
      private static IQcDbConnectionProvider CreateSqlConnectionProviderWithoutDb(DbConfig dbConfig)
      {
         return new QcDbConnectionProvider(() =>
          {
             SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();

             if (!string.IsNullOrEmpty(dbConfig.DataSource))
                connectionStringBuilder.DataSource = dbConfig.DataSource;
             connectionStringBuilder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
             if (!string.IsNullOrEmpty(dbConfig.UserId))
                connectionStringBuilder.UserID = dbConfig.UserId;
             if (dbConfig.EncryptedPassword != null)
                connectionStringBuilder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
             // not enlisted in an ambient transaction (see DBConnectionProvider)
             connectionStringBuilder.Enlist = false;

             return new SqlConnection(connectionStringBuilder.ConnectionString);
          });
      }

      /// <summary>
      /// Runs each GO-separated batch in order on the given connection; a failing batch throws and
      /// the later batches are not run.
      /// </summary>
      private static void CreateDbTables(IQcDbConnection conn, string batchQuery)
      {
         string query;
         foreach (Match match in splitBatchScript.Matches(batchQuery))
         {
            query = match.Groups["value"].Value;
            conn.ExecuteNonQuery(query);
         }
      }

      private static void CreateParametrizedDbTables(IQcDbConnection conn, Guid replicationGroupId, string batchQuery)
      {
         string query;
         QueryBuilder parametrizedQuery;
         foreach (Match match in splitBatchScript.Matches(batchQuery))
         {
            query = match.Groups["value"].Value;
            parametrizedQuery = new QueryBuilder(query);
            // Placeholders are replaced as text with quoted literals: the version 8 becomes '8',
            // and the group id in "B" format becomes a braced GUID inside quotes.
            parametrizedQuery.AddParameter("$(dbVersion)", "'" + currentDbVersion + "'");
            parametrizedQuery.AddParameter("$(replicationGroupId)", "'" + replicationGroupId.ToString("B") + "'");
            conn.ExecuteNonQuery(parametrizedQuery.GetParametrizedQuery());
         }
      }

      /// <summary>
      /// FirstOrDefault gives 0 when the db-info table is empty; a missing database or table
      /// throws, which TryGetDbVersion turns into false.
      /// </summary>
      private long GetDbVersion(DbConfig dbConfig)
      {
         using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
         {
            var version = conn.Select(dbInfoTable.TableName, DbInfoTable.VersionColumn).Select(r => r.GetInt64(0)).FirstOrDefault();
            return version;
         }
      }

      private void SetSharedKeyHash(IQcDbConnection conn, string sharedKeyHash)
      {
         conn.UpdateTable(dbInfoTable.TableName,
            new ColumnWithValue(DbInfoTable.SharedKeyHashColumn, sharedKeyHash));
      }

      /// <summary>
      /// Converts the info to a table record, adds the encrypted key and upserts it keyed on the
      /// service id, so re-registering the same id updates its row rather than adding a second one.
      /// </summary>
      private void SetServiceInstance(IQcDbConnection conn, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey)
      {
         var tableRecordConverter =
                   TableConverters.GetServiceInstanceInfoToTableRecordConverter(serviceInstancesTable);
         TableRecord serviceInstanceTableRecord = tableRecordConverter(serviceInstanceInfo);
         serviceInstanceTableRecord.SetColumnValue(DbConfiguration.Tables.ServiceInstancesTable.SharedKeyColumn, encryptedSharedKey);
         conn.UpdateOrInsertTableRecord(serviceInstancesTable.TableName, serviceInstanceTableRecord,
            DbConfiguration.Tables.ServiceInstancesTable.ServiceIdColumn);
      }

      private void SetDefaultMailConfiguration(IQcDbConnection conn)
      {
         // The default entry uses Guid.Empty as its id and empty SMTP settings. It is saved over
         // the given connection, so in CreateDbContent it is part of the configuration step.
         EmailConfig defaultMailConfiguration = new EmailConfig(Guid.Empty)
         {
            Config = new EmailSmtpConfig(),   
            IsDefault = true,
            ConfigName = "Default"
         };
         InternalMailConfigurationsManager.SaveMailConfig(defaultMailConfiguration, conn);
      }

      private void DeleteAllServiceInstances(IQcDbConnection conn)
      {
         conn.DeleteFrom(serviceInstancesTable.TableName);
      }

      private void DeleteServiceInstance(IQcDbConnection conn, Guid serviceInstanceId)
      {
         conn.DeleteFrom(serviceInstancesTable.TableName, new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
      }

      private void SetSharedKeyForServiceInstance(IQcDbConnection conn, Guid serviceInstanceId, string encryptedSharedKey)
      {
         conn.UpdateTable(serviceInstancesTable.TableName,
            new ColumnWithValue(ServiceInstancesTable.SharedKeyColumn, encryptedSharedKey), 
            new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
      }

      private void ClearSharedKeyForServiceInstance(IQcDbConnection conn, Guid serviceInstanceId)
      {
         conn.UpdateTable(serviceInstancesTable.TableName, new ColumnWithValue(ServiceInstancesTable.SharedKeyColumn), new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
      }

      /// <summary>
      /// Both database and server names must match ignoring case. They are compared as plain text,
      /// so two different spellings of the same server count as different databases.
      /// </summary>
      private bool IsSameDb(DbConfig dbConfig1, DbConfig dbConfig2)
      {
         return string.Equals(dbConfig1.Database, dbConfig2.Database, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(dbConfig1.DataSource, dbConfig2.DataSource, StringComparison.OrdinalIgnoreCase);
      }

      #endregion
   }
}
