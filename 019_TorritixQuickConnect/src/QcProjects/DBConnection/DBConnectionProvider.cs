/*
 * Holds the two process-wide connection strings, one for the configuration database and one for
 * the execution data database, and hands out new SqlConnection objects built from them.
 * ResetConfigurationDb or ResetExecutionDb must run before the matching Get...SqlConnection call.
 * Until then, or after a reset with null, that getter throws DbNotConfiguredException. Both
 * strings live in static fields, so a reset changes what every later caller in the process gets,
 * while connections already handed out keep their old string.
 */
using System.Data.SqlClient;
using Torritix.QuickConnect.QcProjects.Exceptions;
using System.Diagnostics;
using Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;

namespace Torritix.QuickConnect.QcProjects.DBConnection
{
   public static class DBConnectionProvider
   {
      static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

      #region Fields

      /// <summary>
      /// Null before the first reset and empty after a reset with null; string.IsNullOrEmpty treats
      /// both as "not configured".
      /// </summary>
      private static string connectionStringQCConfiguration;
      private static string connectionStringQCExecutionData;

      #endregion

      #region Public Properties

      public static string QCConfigurationConnectionString
      {
         get { return connectionStringQCConfiguration; }
      }

      public static string QCExecutionDataConnectionString
      {
         get { return connectionStringQCExecutionData; }
      }

      #endregion;

      #region Public Methods

      /// <summary>
      /// Each call builds a new connection object from the current string; the caller owns it and
      /// must open and dispose it.
      /// </summary>
      public static SqlConnection GetQCConfigurationSqlConnection()
      {
         if (string.IsNullOrEmpty(QCConfigurationConnectionString))
         {
            throw new DbNotConfiguredException("Configuration DB is not configured");            
         }
         else
         {
            return new SqlConnection(QCConfigurationConnectionString);
         }
      }

      public static SqlConnection GetQCExecutionDataSqlConnection()
      {
         if (string.IsNullOrEmpty(QCExecutionDataConnectionString))
         {
            throw new DbNotConfiguredException("Execution DB is not configured");
         }
         else
         {
            return new SqlConnection(QCExecutionDataConnectionString);
         }
      }

      /// <summary>
      /// A null config clears the string, so later GetQCConfigurationSqlConnection calls throw
      /// until a non-null config is applied.
      /// </summary>
      public static void ResetConfigurationDb(DbConfig dbConfig)
      {
         if (dbConfig == null)
         {
            connectionStringQCConfiguration = string.Empty;
            return;
         }
         SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
         // Only the server, database, authentication flag and user id are logged; the password is
         // never passed to the logger.
         if (log.IsDebugEnabled)
         {
            log.Debug("Reset Configuration database");
            log.Debug("DataSource: {0}", dbConfig.DataSource);
            log.Debug("Database: {0}", dbConfig.Database);
            log.Debug("IntegratedSecurity: {0}", dbConfig.IntegratedSecurity);
            log.Debug("UserID: {0}", dbConfig.UserId);
         }
         // Empty or null fields are not set on the builder, so the connection string simply omits
         // them and SqlClient defaults apply.
         if (!string.IsNullOrEmpty(dbConfig.DataSource))
            connectionStringBuilder.DataSource = dbConfig.DataSource;
         if (!string.IsNullOrEmpty(dbConfig.Database))
            connectionStringBuilder.InitialCatalog = dbConfig.Database;
         // The flag is numeric: any value above 0 turns on Windows authentication, while 0 or a
         // negative value leaves SQL login.
         connectionStringBuilder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
         if (!string.IsNullOrEmpty(dbConfig.UserId))
            connectionStringBuilder.UserID = dbConfig.UserId;
         // The password is stored encrypted in DbConfig and decrypted here only when present,
         // before it goes into the connection string.
         if (dbConfig.EncryptedPassword != null)
            connectionStringBuilder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
         // The DB layer keeps its own transactions; Mono's WCF leaves an ambient one on threads that opened hosts or channels.
         connectionStringBuilder.Enlist = false;
         connectionStringQCConfiguration = connectionStringBuilder.ConnectionString;
      }

      /// <summary>
      /// Same steps as ResetConfigurationDb, applied to the execution data string; both may point
      /// to the same server and database.
      /// </summary>
      public static void ResetExecutionDb(DbConfig dbConfig)
      {
         if (dbConfig == null)
         {
            connectionStringQCExecutionData = string.Empty;
            return;
         }
         SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder();
         if (log.IsDebugEnabled)
         {
            log.Debug("Reset Execution database");
            log.Debug("DataSource: {0}", dbConfig.DataSource);
            log.Debug("Database: {0}", dbConfig.Database);
            log.Debug("IntegratedSecurity: {0}", dbConfig.IntegratedSecurity);
            log.Debug("UserID: {0}", dbConfig.UserId);
         }
         if (!string.IsNullOrEmpty(dbConfig.DataSource))
            connectionStringBuilder.DataSource = dbConfig.DataSource;
         if (!string.IsNullOrEmpty(dbConfig.Database))
            connectionStringBuilder.InitialCatalog = dbConfig.Database;
         connectionStringBuilder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
         if (!string.IsNullOrEmpty(dbConfig.UserId))
            connectionStringBuilder.UserID = dbConfig.UserId;
         if (dbConfig.EncryptedPassword != null)
            connectionStringBuilder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
         // The DB layer keeps its own transactions; Mono's WCF leaves an ambient one on threads that opened hosts or channels.
         connectionStringBuilder.Enlist = false;
         connectionStringQCExecutionData = connectionStringBuilder.ConnectionString;
      }

      #endregion
   }
}
