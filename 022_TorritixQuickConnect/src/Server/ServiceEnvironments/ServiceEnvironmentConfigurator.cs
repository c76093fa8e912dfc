/*
 * Prepares the server's database connections and encryption algorithm from settings read through
 * Managers.RegistrySettingsManager. ConfigurateDb runs a fixed list of checks and stops at the
 * first failure. Only when every check passes does it point DBConnectionProvider at the configs
 * just read, and it then reports the outcome through DbAvailableSetter. CreateEncryptionAlgorithm
 * builds an AlgorithmWrapper from the stored algorithm type and sizes, falling back to
 * AlgorithmFactory.CreateAes256Algorithm.
 */
using System;
using static Torritix.QuickConnect.Server.Managers;
using Torritix.QuickConnect.ServiceModel.Internal;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ServiceModelPublic;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.QcProjects.DBConnection;

namespace Torritix.QuickConnect.Server.ServiceEnvironments
{
    /// <summary>
    /// Class to configurate DB.
    /// </summary>
    internal class ServiceEnvironmentConfigurator
    {
        /// <summary>
        /// Optional callback that gets the result and the failing check's message, which is empty
        /// when all checks pass. It is called on every ConfigurateDb run, whether it passes or
        /// fails.
        /// </summary>
        public Action<bool, string> DbAvailableSetter { get; set; }

        /// <summary>
        /// Configuration DB.
        /// </summary>
        /// <returns>True if databases was configurated successfully.</returns>
        public bool ConfigurateDb()
        {
            // Locking on the instance makes concurrent calls run the read, check and reset
            // sequence one at a time.
            lock (this)
            {
                bool dbAvailable = true;
                string errorMessage = String.Empty;

                DbConfig configurationDbConfig = Managers.RegistrySettingsManager.ReadConfigurationDbConfig();
                DbConfig executionDbConfig = Managers.RegistrySettingsManager.ReadExecutionDbConfig();

                // Order matters: the two registry-settings checks run before the two availability
                // checks. A config that is missing its settings is therefore reported with the
                // registry message, not the availability one.
                IDbCheck[] checks = new IDbCheck[] { RegistrySettingsCheck.CreateConfigurationDbCheck(configurationDbConfig), RegistrySettingsCheck.CreateExecutionDbCheck(executionDbConfig),
                    DbIsAvailableCheck.CreateConfigurationDbCheck(configurationDbConfig), DbIsAvailableCheck.CreateExecutionDbCheck(executionDbConfig) };

                foreach (IDbCheck check in checks)
                {
                    bool passed;
                    // A database server that can't be reached fails the check as a missing database
                    // does, so the start goes on and opens the service hosts.
                    try
                    {
                        passed = check.Check();
                    }
                    catch (Exception)
                    {
                        passed = false;
                    }

                    // The first failing check's message is kept, and the checks after it are not
                    // run.
                    if (!passed)
                    {
                        dbAvailable = false;
                        errorMessage = check.Message;
                        break;
                    }
                }

                // DBConnectionProvider is not reset when any check failed.
                if (dbAvailable)
                {
                    DBConnectionProvider.ResetConfigurationDb(configurationDbConfig);
                    DBConnectionProvider.ResetExecutionDb(executionDbConfig);
                }

                if (DbAvailableSetter != null)
                    DbAvailableSetter(dbAvailable, errorMessage);

                return dbAvailable;
            }
        }

        public AlgorithmWrapper CreateEncryptionAlgorithm()
        {
            AlgorithmWrapper algorithm = null;
            // A null setting, or a type other than Aes, Rijndael or RSA, leaves algorithm null and
            // falls through to the default below.
            EncryptionAlgorithm encryptionAlgorithm = Managers.RegistrySettingsManager.ReadEncryptionAlgorithm();

            if (encryptionAlgorithm != null)
            {
                if (encryptionAlgorithm.AlgorithmType == AlgorithmTypes.Aes)
                {
                    algorithm = AlgorithmFactory.CreateAes256Algorithm();
                    // The stored sizes overwrite the ones the factory set, so the final key size
                    // need not match the 256 in the factory's name.
                    algorithm.AesAlgorithm.KeySize = encryptionAlgorithm.KeySize;
                    algorithm.AesAlgorithm.BlockSize = encryptionAlgorithm.BlockSize;
                    algorithm.AesAlgorithm.FeedbackSize = encryptionAlgorithm.FeedbackSize;
                }
                else if (encryptionAlgorithm.AlgorithmType == AlgorithmTypes.Rijndael)
                {
                    algorithm = AlgorithmFactory.CreateRijndael256Algorithm();
                    algorithm.RijndaelAlgorithm.KeySize = encryptionAlgorithm.KeySize;
                    algorithm.RijndaelAlgorithm.BlockSize = encryptionAlgorithm.BlockSize;
                    algorithm.RijndaelAlgorithm.FeedbackSize = encryptionAlgorithm.FeedbackSize;
                }
                else if (encryptionAlgorithm.AlgorithmType == AlgorithmTypes.RSA)
                {
                    // Only KeySize is copied for RSA; block and feedback sizes are not applied.
                    algorithm = AlgorithmFactory.CreateRSA1024Algorithm();
                    algorithm.RSAAlgorithm.KeySize = encryptionAlgorithm.KeySize;
                }
            }

            if (algorithm == null)
            {
                algorithm = AlgorithmFactory.CreateAes256Algorithm();
            }

            return algorithm;
        }
    }
}
