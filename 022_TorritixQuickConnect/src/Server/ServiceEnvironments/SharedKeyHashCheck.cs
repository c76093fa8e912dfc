/*
 * Checks that the shared-key hash read from a database equals the hash supplied when the check was
 * created. CreateCheck is the only way to build one, and it always attaches the
 * ExecutionDbAlreadyExistsCheck error string.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServerCommon.Properties;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    internal class SharedKeyHashCheck : DbCheck
    {
        private string sharedKeyHash;

        private SharedKeyHashCheck(DbConfig dbConfig, string sharedKeyHash, string errorMessage) : base(dbConfig, errorMessage)
        {
            this.sharedKeyHash = sharedKeyHash;
        }

        public static SharedKeyHashCheck CreateCheck(DbConfig dbConfig, string sharedKeyHash)
        {
            return new SharedKeyHashCheck(dbConfig, sharedKeyHash, ErrorStrings.ExecutionDbAlreadyExistsCheck);
        }

        public override bool Check(DbConfig dbConfig)
        {
            // A null config fails without querying the database.
            if (dbConfig == null)
                return false;

            string checkkSharedKeyHash = DbConfigurationManager.GetSharedKeyHash(dbConfig);
            // String.Equals compares ordinally and case-sensitively. Two nulls compare equal, so a
            // null expected hash passes when GetSharedKeyHash also returns null.
            if (!String.Equals(sharedKeyHash, checkkSharedKeyHash))
                return false;

            return true;
        }
    }
}
