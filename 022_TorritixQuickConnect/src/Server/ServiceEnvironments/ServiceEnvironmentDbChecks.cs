/*
 * Defines four database checks, each a DbCheck whose Check method returns true when its condition
 * holds and false otherwise; a null DbConfig always yields false. Private constructors force
 * creation through static factories, which pair the DbConfig with a configuration-database or
 * execution-database message from ErrorStrings. The availability and already-exists checks both
 * call DbConfigurationManager.IsDbExists but invert its result, so for a non-null config they give
 * opposite outcomes.
 */
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    internal class RegistrySettingsCheck : DbCheck
    {
        private RegistrySettingsCheck(DbConfig dbConfig, string errorMessage)
            : base(dbConfig, errorMessage)
        { }

        /// <summary>
        /// The message here is a fixed resource string, unlike DbIsAvailableCheck, which formats
        /// the database name into its message.
        /// </summary>
        public static RegistrySettingsCheck CreateConfigurationDbCheck(DbConfig dbConfig)
        {
            return new RegistrySettingsCheck(
                dbConfig,
                ErrorStrings.ConfigurationDbRegistrySettingsCheck);
        }

        public static RegistrySettingsCheck CreateExecutionDbCheck(DbConfig dbConfig)
        {
            return new RegistrySettingsCheck(
                dbConfig,
                ErrorStrings.ExecutionDbRegistrySettingsCheck);
        }

        /// <summary>
        /// Only tests that a config was supplied; no individual setting is read or validated here.
        /// </summary>
        public override bool Check(DbConfig dbConfig)
        {
            if (dbConfig == null)
            {
                return false;
            }
            return true;
        }
    }

    internal class DbIsAvailableCheck : DbCheck
    {
        private DbIsAvailableCheck(DbConfig dbConfig, string errorMessage)
            : base(dbConfig, errorMessage)
        { }

        public static DbIsAvailableCheck CreateConfigurationDbCheck(DbConfig dbConfig)
        {
            // A null config still gets a message, with an empty database name formatted into it,
            // so the factory does not throw on null input.
            string database = dbConfig != null ? dbConfig.Database : string.Empty;
            string errorMessage = string.Format(ErrorStrings.ConfigurationDbIsAvailableCheck, database);
            return new DbIsAvailableCheck(dbConfig, errorMessage);
        }

        public static DbIsAvailableCheck CreateExecutionDbCheck(DbConfig dbConfig)
        {
            string database = dbConfig != null ? dbConfig.Database : string.Empty;
            string errorMessage = string.Format(ErrorStrings.ExecutionDbIsAvailableCheck, database);
            return new DbIsAvailableCheck(dbConfig, errorMessage);
        }

        public override bool Check(DbConfig dbConfig)
        {
            // Short-circuit evaluation matters here: IsDbExists is reached only for a non-null
            // config.
            if (dbConfig == null || !ConfigManagers.DbConfigurationManager.IsDbExists(dbConfig))
            {
                return false;
            }
            return true;
        }
    }

    internal class DbOwnershipCheck : DbCheck
    {
        private DbOwnershipCheck(DbConfig dbConfig, string errorMessage)
            : base(dbConfig, errorMessage)
        { }

        /// <summary>
        /// Only a configuration-database factory exists for this check.
        /// </summary>
        public static DbOwnershipCheck CreateConfigurationDbCheck(DbConfig dbConfig)
        {
            return new DbOwnershipCheck(
                dbConfig,
                ErrorStrings.ConfigurationDbOwnershipCheckNotAdded);
        }

        public override bool Check(DbConfig dbConfig)
        {
            bool result = false;
            if (dbConfig != null)
            {
                // Ownership is decided by whether the configuration store holds an instance entry
                // for this service's ID; the passed config is only null-checked and its contents
                // are not used.
                ServiceInstanceInfo serviceInstanceInfo = ConfigManagers.DbConfigurationManager.GetServiceInstanceById(ServiceEnvironment.Instance.ServiceId);
                if (serviceInstanceInfo != null)
                {
                    result = true;
                }
            }

            return result;
        }
    }

    internal class DbAlreadyExistsCheck : DbCheck
    {
        private DbAlreadyExistsCheck(DbConfig dbConfig, string errorMessage)
            : base(dbConfig, errorMessage)
        { }

        public static DbAlreadyExistsCheck CreateConfigurationDbCheck(DbConfig dbConfig)
        {
            return new DbAlreadyExistsCheck(
                dbConfig,
                ErrorStrings.ConfigurationDbAlreadyExistsCheck);
        }

        public static DbAlreadyExistsCheck CreateExecutionDbCheck(DbConfig dbConfig)
        {
            return new DbAlreadyExistsCheck(
                dbConfig,
                ErrorStrings.ExecutionDbAlreadyExistsCheck);
        }

        public override bool Check(DbConfig dbConfig)
        {
            // Inverted existence test: the check passes only when IsDbExists reports the target
            // database absent.
            if (dbConfig == null || ConfigManagers.DbConfigurationManager.IsDbExists(dbConfig))
            {
                return false;
            }
            return true;
        }
    }
}
