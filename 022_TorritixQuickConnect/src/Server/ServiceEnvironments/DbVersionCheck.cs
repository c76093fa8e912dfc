/*
 * Checks that a database reports exactly the version this build supports. Two factories build the
 * check for the configuration or the execution database, and they differ only in which
 * error-string template receives the database name. Check fails on a null config, on a version
 * that cannot be read, or on any version other than CurrentDbVersion.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.QcProjects.DBConnection;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    internal class DbVersionCheck : DbCheck
    {
        /// <summary>
        /// Read once per instance when the check is constructed.
        /// </summary>
        private long supportedDbVersion = DbConfigurationManager.CurrentDbVersion;

        private DbVersionCheck(DbConfig dbConfig, string errorMessage) : base(dbConfig, errorMessage)
        {
        }

        public static DbVersionCheck CreateConfigurationDbCheck(DbConfig dbConfig)
        {
            // A null config still yields a check with a message, formatted with an empty database
            // name. Check then returns false for it.
            String database = dbConfig != null ? dbConfig.Database : String.Empty;
            String errorMessage = String.Format(ErrorStrings.ConfigurationDbVersionCheck, database);
            return new DbVersionCheck(dbConfig, errorMessage);
        }

        public static DbVersionCheck CreateExecutionDbCheck(DbConfig dbConfig)
        {
            String database = dbConfig != null ? dbConfig.Database : String.Empty;
            String errorMessage = String.Format(ErrorStrings.ExecutionDbVersionCheck, database);
            return new DbVersionCheck(dbConfig, errorMessage);
        }

        public override bool Check(DbConfig dbConfig)
        {
            long dbVersion = -1;
            
            if (dbConfig == null)
                return false;

            if (!DbConfigurationManager.TryGetDbVersion(dbConfig, out dbVersion))
            {
                dbVersion = -1;
                
                return false;
            }

            // Only an exact match passes: with a supported version of 5, a stored 4 and a stored 6
            // both fail.
            if (dbVersion != supportedDbVersion)
                return false;

            return true;
        }
    }
}
