/*
 * Builds a SQL Server connection string from a DbConfig and wraps it in a connection provider that
 * creates a new SqlConnection each time one is needed. Blank fields leave the builder's defaults
 * in place, and an encrypted password is decrypted before use.
 */
namespace Torritix.QuickConnect.Migration.DBManagers
{
    using System.Data.SqlClient;
    using JalneBex.QcDbConnection;
    using Torritix.QuickConnect.ServiceModel.Internal;
    using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;

    internal static class DbConnectionProviderFactory50
    {
        public static IQcDbConnectionProvider CreateDbConnectionProvider(DbConfig dbConfig)
        {
            var connectionStringBuilder = new SqlConnectionStringBuilder();

            // Null or empty values are skipped, so the builder keeps its own default instead of an
            // empty setting.
            if (!string.IsNullOrEmpty(dbConfig.DataSource))
            {
                connectionStringBuilder.DataSource = dbConfig.DataSource;
            }

            if (!string.IsNullOrEmpty(dbConfig.Database))
            {
                connectionStringBuilder.InitialCatalog = dbConfig.Database;
            }

            // Any positive value turns on Windows authentication; zero or a negative value turns
            // it off.
            connectionStringBuilder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
            // No ambient transaction is joined (see DbConnectionProviderFactory).
            connectionStringBuilder.Enlist = false;

            if (!string.IsNullOrEmpty(dbConfig.UserId))
            {
                connectionStringBuilder.UserID = dbConfig.UserId;
            }

            // The encrypted password takes precedence; the clear-text one is used only when no
            // encrypted value is set.
            if (dbConfig.EncryptedPassword != null)
            {
                connectionStringBuilder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
            }
            else if (dbConfig.ClearTextPassword != null)
            {
                connectionStringBuilder.Password = dbConfig.ClearTextPassword;
            }

            // The string is captured once here, so every connection the provider creates uses
            // these settings even if dbConfig changes later.
            var connectionString = connectionStringBuilder.ConnectionString;
            return new QcDbConnectionProvider(() => new SqlConnection(connectionString));
        }
    }
}
