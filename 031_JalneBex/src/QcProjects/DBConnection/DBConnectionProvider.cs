/*
 * Holds process-wide connection strings for the configuration and execution databases and hands
 * out new SqlConnection objects built from them. A Reset method builds one string from a DbConfig,
 * and the matching Get method then reads it. Get throws DbNotConfiguredException until Reset has
 * run with a non-null config, and again after Reset is called with null. The two Reset/Get pairs
 * are independent and follow the same rules; they differ only in which static field they use.
 */
using System.Data.SqlClient;
using NLog;

using JalneBex.ServiceModel.DataContracts.ServiceDb;
using static JalneBex.Common.Cryptography.Encryption;
using JalneBex.QcProjects.Exceptions;

namespace JalneBex.QcProjects.DBConnection
{
    public static class DBConnectionProvider
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// This field is null until ResetConfigurationDb runs and empty after it runs with null;
        /// both states make GetQCConfigurationSqlConnection throw.
        /// </summary>
        private static string connectionStringQCConfiguration;
        public static string QCConfigurationConnectionString
        {
            get { return connectionStringQCConfiguration; }
        }

        private static string connectionStringQCExecutionData;
        public static string QCExecutionDataConnectionString
        {
            get { return connectionStringQCExecutionData; }
        }

        /// <summary>
        /// call this method for get new connection to configuration database. 
        /// 
        /// Example of usage
        /// using(var conn = DBConnectionProvider.GetQCConfigurationSqlConnection())
        /// {
        ///     ... many code here
        ///     conn.Close();
        /// }
        /// </summary>
        public static SqlConnection GetQCConfigurationSqlConnection()
        {
            if (string.IsNullOrEmpty(QCConfigurationConnectionString))
                throw new DbNotConfiguredException("Configuration DB is not configured");

            // Each call returns a fresh, unopened SqlConnection, which the caller owns and must
            // dispose.
            return new SqlConnection(QCConfigurationConnectionString);
        }

        /// <summary>
        /// call this method for get new connection to executioin data. 
        /// 
        /// Example of usage:
        /// using(var conn = DBConnectionProvider.GetQCExecutionDataSqlConnection())
        /// {
        ///     ... many code here
        ///     conn.Close();
        /// }
        /// </summary>
        public static SqlConnection GetQCExecutionDataSqlConnection()
        {
            if (string.IsNullOrEmpty(QCExecutionDataConnectionString))
                throw new DbNotConfiguredException("Execution DB is not configured");

            // This connection is built from whatever string the last ResetExecutionDb call stored.
            return new SqlConnection(QCExecutionDataConnectionString);
        }

        /// <summary>
        /// call this methode, when you want to change settings for database. 
        /// </summary>
        public static void ResetConfigurationDb(DbConfig dbConfig)
        {
            // A null config clears the string instead of keeping the old one, so later Get calls
            // throw rather than reach the previously configured server.
            if (dbConfig == null)
            {
                connectionStringQCConfiguration = string.Empty;
                return;
            }

            var builder = new SqlConnectionStringBuilder();

            // The guard skips building the debug lines when debug logging is off; the password is
            // not among the logged fields.
            if (log.IsDebugEnabled)
            {
                log.Debug("Reset Configuration database");
                log.Debug("DataSource: {0}", dbConfig.DataSource);
                log.Debug("Database: {0}", dbConfig.Database);
                log.Debug("IntegratedSecurity: {0}", dbConfig.IntegratedSecurity);
                log.Debug("UserID: {0}", dbConfig.UserId);
            }
                

            // Null or empty fields are left unset, so the builder keeps its defaults for them.
            if (!string.IsNullOrEmpty(dbConfig.DataSource))
                builder.DataSource = dbConfig.DataSource;

            if (!string.IsNullOrEmpty(dbConfig.Database))
                builder.InitialCatalog = dbConfig.Database;

            // Any positive value turns integrated security on; zero or a negative value turns it
            // off.
            builder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
            if (!string.IsNullOrEmpty(dbConfig.UserId))
                builder.UserID = dbConfig.UserId;

            // The stored password is decrypted here, so the resulting connection string carries it
            // in plain text.
            if (dbConfig.EncryptedPassword != null)
            {
                builder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
            }

            // The previous string is replaced in one assignment; connections created earlier keep
            // the string they were built with.
            connectionStringQCConfiguration = builder.ConnectionString;
        }

        /// <summary>
        /// call this methode, when you want to change settings for database. 
        /// </summary>
        public static void ResetExecutionDb(DbConfig dbConfig)
        {
            // ResetExecutionDb follows the same steps as ResetConfigurationDb but writes the
            // execution-data string, with the same null handling.
            if (dbConfig == null)
            {
                connectionStringQCExecutionData = string.Empty;
                return;
            }

            var builder = new SqlConnectionStringBuilder();

            if (log.IsDebugEnabled)
            {
                log.Debug("Reset Execution database");
                log.Debug("DataSource: {0}", dbConfig.DataSource);
                log.Debug("Database: {0}", dbConfig.Database);
                log.Debug("IntegratedSecurity: {0}", dbConfig.IntegratedSecurity);
                log.Debug("UserID: {0}", dbConfig.UserId);
            }


            if (!string.IsNullOrEmpty(dbConfig.DataSource))
                builder.DataSource = dbConfig.DataSource;

            if (!string.IsNullOrEmpty(dbConfig.Database))
                builder.InitialCatalog = dbConfig.Database;

            builder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
            if (!string.IsNullOrEmpty(dbConfig.UserId))
                builder.UserID = dbConfig.UserId;

            if (dbConfig.EncryptedPassword != null)
            {
                builder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
            }

            connectionStringQCExecutionData = builder.ConnectionString;
        }
    }
}
