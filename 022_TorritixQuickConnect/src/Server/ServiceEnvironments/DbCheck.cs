/*
 * Base for database checks. It stores one DbConfig and an error message at construction. The
 * parameterless Check runs the subclass's Check(DbConfig) against that stored config, and Message
 * gives the text reported when it fails.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.QcProjects.DBConnection;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    internal abstract class DbCheck : IDbCheck
    {
        private string errorMessage;
        private DbConfig dbConfig;

        public DbCheck(DbConfig dbConfig, string errorMessage)
        {
            this.dbConfig = dbConfig;
            this.errorMessage = errorMessage;
        }

        public bool Check()
        {
            return Check(dbConfig);
        }

        /// <summary>
        /// The message is fixed at construction and does not depend on the result.
        /// ServiceEnvironmentConfigurator reads it only after a check fails.
        /// </summary>
        public string Message
        {
            get { return errorMessage; }
        }

        /// <summary>
        /// Takes the config as an argument, so a subclass instance can also be run against a config
        /// other than the stored one.
        /// </summary>
        public abstract bool Check(DbConfig dbConfig);
    }
}
