/*
 * Creates, checks and drops the service's SQL Server databases, and manages the service-instance
 * rows and shared-key data kept in the configuration database. Public methods that take a DbConfig
 * build a one-off connection provider from it, connecting either to the server alone (existence
 * check, create, drop) or to the named database. The remaining public methods use the global
 * configuration provider from DbManagers. Each write opens one connection and one transaction,
 * calls a private helper that issues the SQL, then commits. CreateDbContent runs embedded table
 * scripts against both databases, splitting them on GO and substituting the schema version and
 * replication group id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using static JalneBex.Common.Cryptography.Encryption;

using JalneBex.ServiceModel.DataContracts.ServiceDb;
using JalneBex.QcDbConnection;
using JalneBex.QcProjects.DbConfiguration.Tables;
using JalneBex.QcProjects.Properties;
using JalneBex.QcProjects.TableManagers;
using JalneBex.QcProjects.Tables;

namespace JalneBex.QcProjects.DbConfiguration
{
    internal class DbConfigurationManager : IDbConfigurationManager
    {
        /// <summary>
        /// These table descriptors supply the table and column names for every query here and are
        /// created once per manager.
        /// </summary>
        private DbInfoTable dbInfoTable = new DbInfoTable();

        private ServiceInstancesTable serviceInstancesTable = new ServiceInstancesTable();

        public DbConfigurationManager()
        {
        }

        public long CurrentDbVersion
        {
            get { return currentDbVersion; }
        }

        /// <summary>
        /// This is the schema version written into new databases by CreateDbTables;
        /// CurrentDbVersion only exposes this constant.
        /// </summary>
        private const long currentDbVersion = 2;

        private static Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The pattern lazily captures each batch up to the next GO followed by whitespace, as
        /// group 'value'. Case is ignored, and '.' spans newlines. Text after the last such GO is
        /// not matched, so a script must end with GO plus whitespace for its final batch to run.
        /// </summary>
        private static Regex splitBatchScript = new Regex("(?'value'.+?)(?=GO\\s)GO\\s*", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public bool IsDbExists(DbConfig dbConfig)
        {
            // Connects without a database and checks the server's database list. The name is sent
            // as a parameter, so it needs no quoting here.
            QueryBuilder qb = new QueryBuilder(" IF EXISTS (SELECT name FROM master.dbo.sysdatabases WHERE name = @dbName) SELECT 1 ELSE SELECT 0");
            var parameters = new[] { new KeyValuePair<string, object>("@dbName", dbConfig.Database) };
            using (IQcDbConnection conn = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
            {
                // The query returns a single row holding 1 or 0, and FirstOrDefault gives false if
                // no row comes back.
                bool isDbExists = conn.GetQueryResult(qb.GetParametrizedQuery(), parameters).Select(r => r.GetInt32(0) > 0).FirstOrDefault();
                return isDbExists;
            }
        }

        public void CreateDb(DbConfig dbConfig)
        {
            // The name is written into the command text inside brackets, with each ']' doubled:
            // "a]b" becomes [a]]b], and a null name becomes [].
            string commandText = string.Format("create database [{0}]", (dbConfig.Database ?? string.Empty).Replace("]", "]]"));
            using (IQcDbConnection conn = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
            {
                conn.ExecuteNonQuery(commandText);
            }
        }

        public void DropDb(DbConfig dbConfig)
        {
            // The name is quoted the same way as in CreateDb.
            string commandText = string.Format("drop database [{0}]", (dbConfig.Database ?? string.Empty).Replace("]", "]]"));
            using (IQcDbConnection conn = CreateSqlConnectionProviderWithoutDb(dbConfig).CreateDbConnection())
            {
                conn.ExecuteNonQuery(commandText);
            }
        }

        public void CreateDbContent(DbConfig configurationDbConfig, DbConfig executionDbConfig, Guid replicationGroupId
            , ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash)
        {
            // The configuration database gets its tables, the shared key hash and this service
            // instance; the execution database gets only its tables. Commit is called once, on the
            // result of Execute.
            CompositeTransactionExecutor transactionExecutor = new CompositeTransactionExecutor();
            transactionExecutor.AddItem(CreateSqlConnectionProvider(configurationDbConfig),
                conn =>
                {
                    CreateDbTables(conn, replicationGroupId, Resources.QCConfigurationNew);
                    SetSharedKeyHash(conn, sharedKeyHash);
                    SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
                });
            transactionExecutor.AddItem(CreateSqlConnectionProvider(executionDbConfig),
                conn =>
                {
                    CreateDbTables(conn, replicationGroupId, Resources.QCExecutionDataNew);
                });
            using (var executionResult = transactionExecutor.Execute())
                executionResult.Commit();
        }

        public bool TryGetDbVersion(DbConfig dbConfig, out long dbVersion)
        {
            // Set first because an out parameter must be assigned before the catch path can
            // return.
            dbVersion = 0;
            try
            {
                // An empty info table yields 0 here and still returns true.
                dbVersion = GetDbVersion(dbConfig);
                return true;
            }
            catch (Exception ex)
            {
                // Any exception while connecting or reading is logged at debug level and reported
                // as false, with dbVersion left at 0.
                log.DebugException("Can't read dbVersion", ex);
                return false;
            }
        }

        public string GetSharedKeyHash(DbConfig dbConfig)
        {
            using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
            {
                // Takes the hash from the first info row; returns null if the table has no rows.
                var hash = conn.Select(dbInfoTable.TableName, DbInfoTable.SharedKeyHashColumn).Select(r => r.GetString(0)).FirstOrDefault();
                return hash;
            }
        }

        public void SetServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey)
        {
            using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
                trx.Commit();
            }
        }

        /// <summary>
        /// All service instance rows are removed before this instance's row is written again.
        /// </summary>
        public void DeleteAllAndSetThisServiceInstance(DbConfig dbConfig, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey, string sharedKeyHash)
        {
            using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                DeleteAllAndSetThisServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
                // A null or empty hash leaves the stored hash unchanged, while the instance rows
                // are always replaced.
                if (!string.IsNullOrEmpty(sharedKeyHash))
                    SetSharedKeyHash(conn, sharedKeyHash);

                trx.Commit();
            }
        }

        public void DeleteServiceInstance(DbConfig dbConfig, Guid serviceInstanceId)
        {
            using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                DeleteServiceInstance(conn, serviceInstanceId);
                trx.Commit();
            }
        }

        public Guid GetReplicationGroupId()
        {
            // Reads from the globally configured database, not from a passed DbConfig; an empty
            // info table yields Guid.Empty.
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            {
                var replicationGroupId = conn.Select(dbInfoTable.TableName, DbInfoTable.ReplicationGroupIdColumn).Select(r => r.GetGuid(0)).FirstOrDefault();
                return replicationGroupId;
            }
        }

        #region IServiceInstanceManager

        public ServiceInstanceInfo GetServiceInstanceById(Guid serviceInstanceId)
        {
            var converter = TableConverters.GetTableRecordToServiceInstanceInfoConverter();
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            {
                // Only id, computer name and version are selected, so the shared key column is
                // never read here; an unknown id gives the default value.
                var serviceInstance = conn.Select(serviceInstancesTable.TableName,
                    new TableColumn[] { ServiceInstancesTable.ServiceIdColumn, ServiceInstancesTable.ComputerNameColumn, ServiceInstancesTable.ServiceVersionColumn }, 
                    new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId)).Select(converter).FirstOrDefault();
                return serviceInstance;
            }
        }

        public ServiceInstanceInfo[] GetServiceInstances()
        {
            var converter = TableConverters.GetTableRecordToServiceInstanceInfoConverter();
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            {
                var serviceInstances = conn.Select(serviceInstancesTable.TableName,
                    new TableColumn[] { ServiceInstancesTable.ServiceIdColumn, ServiceInstancesTable.ComputerNameColumn, ServiceInstancesTable.ServiceVersionColumn }).Select(converter).ToArray();
                return serviceInstances;
            }
        }

        /// <summary>
        /// Same as the DbConfig overload, but it runs against the globally configured database.
        /// </summary>
        public void DeleteServiceInstance(Guid serviceInstanceId)
        {
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                DeleteServiceInstance(conn, serviceInstanceId);
                trx.Commit();
            }
        }

        public string GetSharedKeyForServiceInstance(Guid serviceInstanceId)
        {
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            {
                // Returns the stored encrypted key for the instance, or null when no row matches
                // the id.
                var sharedKey = conn.Select(serviceInstancesTable.TableName,
                    ServiceInstancesTable.SharedKeyColumn,
                    new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId)).Select(r => r.GetString(0)).FirstOrDefault();

                return sharedKey;
            }
        }

        public void SetSharedKeyForServiceInstance(Guid serviceInstanceId, string encryptedSharedKey)
        {
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                SetSharedKeyForServiceInstance(conn, serviceInstanceId, encryptedSharedKey);
                trx.Commit();
            }
        }

        public void ClearSharedKeyForServiceInstance(Guid serviceInstanceId)
        {
            using (var conn = DbManagers.DbConnectionProvidersManager.ConfigurationDbConnectionProvider.CreateDbConnection())
            using (var trx = conn.BeginTransaction())
            {
                ClearSharedKeyForServiceInstance(conn, serviceInstanceId);
                trx.Commit();
            }
        }
        #endregion

        private static IQcDbConnectionProvider CreateSqlConnectionProvider(DbConfig dbConfig)
        {
            // The lambda runs on each connection request, so dbConfig is read and the password
            // decrypted afresh every time.
            return new QcDbConnectionProvider(() =>
            {
                var connStr = new SqlConnectionStringBuilder();

                if (!string.IsNullOrEmpty(dbConfig.DataSource))
                    connStr.DataSource = dbConfig.DataSource;

                if (!string.IsNullOrEmpty(dbConfig.Database))
                    connStr.InitialCatalog = dbConfig.Database;

                connStr.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
                if (!string.IsNullOrEmpty(dbConfig.UserId))
                    connStr.UserID = dbConfig.UserId;

                if (dbConfig.EncryptedPassword != null)
                    connStr.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);

                // With pooling off, closing a connection ends its server session instead of
                // returning it to a pool.
                connStr.Pooling = false;

                return new SqlConnection(connStr.ConnectionString);
            });
        }

        private static IQcDbConnectionProvider CreateSqlConnectionProviderWithoutDb(DbConfig dbConfig)
        {
            // InitialCatalog is omitted so the login's default database is used; this lets
            // IsDbExists, CreateDb and DropDb reach the server whether or not the target database
            // exists. Pooling keeps its default here.
            return new QcDbConnectionProvider(() =>
            {
                var connStr = new SqlConnectionStringBuilder();

                if (!string.IsNullOrEmpty(dbConfig.DataSource))
                    connStr.DataSource = dbConfig.DataSource;

                connStr.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
                if (!string.IsNullOrEmpty(dbConfig.UserId))
                    connStr.UserID = dbConfig.UserId;

                if (dbConfig.EncryptedPassword != null)
                    connStr.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);

                return new SqlConnection(connStr.ConnectionString);
            });
        }

        private static void CreateDbTables(IQcDbConnection conn, Guid replicationGroupId, string batchQuery)
        {
            // Each match is one batch without its GO line, and the batches run one by one in
            // script order.
            foreach (Match match in splitBatchScript.Matches(batchQuery))
            {
                var queryStr = match.Groups["value"].Value;
                var q = new QueryBuilder(queryStr);
                // Placeholders become quoted literals: $(dbVersion) becomes '2', and
                // $(replicationGroupId) becomes the id in braces format inside quotes.
                q.AddParameter("$(dbVersion)", "'" + currentDbVersion + "'");
                q.AddParameter("$(replicationGroupId)", "'" + replicationGroupId.ToString("B") + "'");
                conn.ExecuteNonQuery(q.GetParametrizedQuery());
            }
        }

        private long GetDbVersion(DbConfig dbConfig)
        {
            using (var conn = CreateSqlConnectionProvider(dbConfig).CreateDbConnection())
            {
                // An empty info table yields 0.
                var version = conn.Select(dbInfoTable.TableName, DbInfoTable.VersionColumn).Select(r => r.GetInt64(0)).FirstOrDefault();
                return version;
            }
        }

        private void SetSharedKeyHash(IQcDbConnection conn, string sharedKeyHash)
        {
            // The update has no filter, so every row of the info table receives the hash.
            conn.UpdateTable(dbInfoTable.TableName, new ColumnWithValue(DbInfoTable.SharedKeyHashColumn, sharedKeyHash));
        }

        private void SetServiceInstance(IQcDbConnection conn, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey)
        {
            var converter = TableConverters.GetServiceInstanceInfoToTableRecordConverter(serviceInstancesTable);
            var si = converter(serviceInstanceInfo);
            // The converter fills the instance columns, and the encrypted key is added to the same
            // record before it is written with the service id as key column.
            si.SetColumnValue(ServiceInstancesTable.SharedKeyColumn, encryptedSharedKey);
            conn.UpdateOrInsertTableRecord(serviceInstancesTable.TableName, si, ServiceInstancesTable.ServiceIdColumn);
        }

        private void DeleteAllAndSetThisServiceInstance(IQcDbConnection conn, ServiceInstanceInfo serviceInstanceInfo, string encryptedSharedKey)
        {
            // The unfiltered delete empties the instances table first, so within this transaction
            // only the row written next remains.
            conn.DeleteFrom(serviceInstancesTable.TableName);
            SetServiceInstance(conn, serviceInstanceInfo, encryptedSharedKey);
        }

        private void DeleteServiceInstance(IQcDbConnection conn, Guid serviceInstanceId)
        {
            conn.DeleteFrom(serviceInstancesTable.TableName, new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
        }

        private void SetSharedKeyForServiceInstance(IQcDbConnection conn, Guid serviceInstanceId, string encryptedSharedKey)
        {
            // Only rows whose service id matches are updated; an unknown id changes nothing.
            conn.UpdateTable(serviceInstancesTable.TableName, new ColumnWithValue(ServiceInstancesTable.SharedKeyColumn, encryptedSharedKey),
                new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
        }

        private void ClearSharedKeyForServiceInstance(IQcDbConnection conn, Guid serviceInstanceId)
        {
            // Passes the key column without a value, unlike SetSharedKeyForServiceInstance, and
            // touches only rows for this id.
            conn.UpdateTable(serviceInstancesTable.TableName, new ColumnWithValue(ServiceInstancesTable.SharedKeyColumn),
                new EqualColumnFilter(ServiceInstancesTable.ServiceIdColumn, serviceInstanceId));
        }
    }
}
