using System;
using System.Threading.Tasks;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects.DBConnection;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;

namespace Torritix.QuickConnect.Tests.SqlServerStandIn
{
    /// <summary>The storage code's own jobs on the SQL Server stand-in: the databases are made and filled by
    /// DbConfigurationManager, and a connection saved by the connection manager is read back.</summary>
    public class ConfigurationDatabaseTests
    {
        static DbConfig Db(string name) => new DbConfig { DataSource = StandInDatabase.Server, Database = name, UserId = "qc" };

        [Fact]
        public void DatabasesAreCreatedAndASavedConnectionIsReadBack()
        {
            // On a thread of its own: under Mono, a WCF host or channel that another test opened leaves an ambient
            // System.Transactions transaction on its thread, and SqlClient would enlist the storage code's connections in it.
            Task.Factory.StartNew(CreateFillAndReadBack, TaskCreationOptions.LongRunning).GetAwaiter().GetResult();
        }

        static void CreateFillAndReadBack()
        {
            var configuration = Db("qc_test_configuration");
            var execution = Db("qc_test_execution");
            var manager = ConfigManagers.DbConfigurationManager;
            var group = Guid.NewGuid();
            var id = Guid.NewGuid();
            try
            {
                foreach (var db in new[] { configuration, execution })
                {
                    if (manager.IsDbExists(db)) manager.DropDb(db);
                    manager.CreateDb(db);
                    Assert.True(manager.IsDbExists(db));
                }
                manager.CreateDbContent(configuration, execution, group,
                    new ServiceInstanceInfo { ServiceId = Guid.NewGuid(), ComputerName = "host", ServiceVersion = "6.0" }, "key", "hash");
                long version;
                Assert.True(manager.TryGetDbVersion(execution, out version));
                Assert.Equal(manager.CurrentDbVersion, version);
                Assert.Equal("hash", manager.GetSharedKeyHash(configuration));

                DBConnectionProvider.ResetConfigurationDb(configuration);
                DBConnectionProvider.ResetExecutionDb(execution);
                Assert.Equal(group, manager.GetReplicationGroupId());
                ConfigManagers.ConnectionConfigManager.SaveConnection(new Connection(id) { Name = "LDAP", ConnectorId = "GenericLDAP" });
                ConfigManagers.ConnectionConfigManager.SaveConnection(new Connection(id) { Name = "LDAP 2", ConnectorId = "GenericLDAP" });

                Assert.Equal("LDAP 2", ConfigManagers.ConnectionConfigManager.GetConnectionById(id).Name);
                Assert.Single(ConfigManagers.ConnectionConfigManager.GetConnectionsByNameFilter("LDAP%"));
            }
            finally
            {
                foreach (var db in new[] { configuration, execution })
                    if (manager.IsDbExists(db)) manager.DropDb(db);
            }
        }
    }
}
