/*
 * Turns a DbConfig into a provider of SQL Server connections. Each field that is set is copied
 * into a SqlConnectionStringBuilder, and the password is either decrypted or taken as clear text.
 * The finished string is captured by a factory that opens a new SqlConnection for each request.
 */
using System.Data.SqlClient;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ServiceModel.Internal.Encryption;

namespace Torritix.QuickConnect.Migration
{
    public static class DbConnectionProviderFactory
    {
        public static IQcDbConnectionProvider CreateDbConnectionProvider(DbConfig dbConfig)
        {
            var builder = new SqlConnectionStringBuilder();
            // Null or empty fields are skipped, so the builder keeps its default for that keyword.
            if (!string.IsNullOrEmpty(dbConfig.DataSource))
            {
                builder.DataSource = dbConfig.DataSource;
            }
            if (!string.IsNullOrEmpty(dbConfig.Database))
            {
                builder.InitialCatalog = dbConfig.Database;
            }
            // Any positive value turns integrated security on; zero or a negative value leaves it
            // off.
            builder.IntegratedSecurity = dbConfig.IntegratedSecurity > 0;
            // The migration joins no ambient transaction: Mono's WCF leaves one open on the thread
            // that opened a channel, and the migration reads and writes its databases on that thread.
            builder.Enlist = false;
            if (!string.IsNullOrEmpty(dbConfig.UserId))
            {
                builder.UserID = dbConfig.UserId;
            }

            // The encrypted password wins when both are set. When neither is set, the string
            // carries no password.
            if (dbConfig.EncryptedPassword != null)
            {
                builder.Password = LocalEncryption.DecryptString(dbConfig.EncryptedPassword);
            }
            else if (dbConfig.ClearTextPassword != null)
            {
                builder.Password = dbConfig.ClearTextPassword;
            }

            // The string is built once here, so later edits to dbConfig do not reach the provider.
            string connectionString = builder.ConnectionString;
            return new QcDbConnectionProvider(() => new SqlConnection(connectionString));
        }
    }
}
