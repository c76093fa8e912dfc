/*
 * Holds the settings one migration run needs: the target service, the source format and a shared
 * key. It also holds connection settings for the old and new configuration and execution
 * databases.
 */
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Migration
{
    public class MigrationContext
    {
        public MigrationContext()
        {
            // A new context defaults to the QC52 source and leaves sync history out.
            MigrationSource = MigrationSources.QC52;
            MigrateSyncHistory = false;
        }

		public ServiceInstanceInfo TargetServiceInfo { get; set; }

        public bool MigrateSyncHistory { get; set; }

        public MigrationSources MigrationSource { get; set; }

        public string SharedKey { get; set; }

        public DbConfig OldConfigurationDbConfig { get; set; }

        public DbConfig OldExecutionDbConfig { get; set; }

        public DbConfig NewConfigurationDbConfig { get; set; }

        public DbConfig NewExecutionDbConfig { get; set; }
    }
}
