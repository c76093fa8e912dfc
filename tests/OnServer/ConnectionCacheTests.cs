using System;
using System.Data.SqlClient;
using System.Linq;
using Torritix.QuickConnect.ConnectorSpace;
using Torritix.QuickConnect.QcDbConnection;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The public API's connection cache (QcService, QcConnection.Cache) on the running server's QcConnectionCache service.</summary>
    [Collection(RunningServer.Name)]
    public class ConnectionCacheTests
    {
        private readonly RunningServer server;

        public ConnectionCacheTests(RunningServer server) { this.server = server; }

        [Fact]
        public void AConnectionsCacheServesWhatTheServiceImportedFromItPageByPage()
        {
            RunningServer.Call(() =>
            {
                using (var qc = new QcService("localhost", 8733))
                {
                    Guid id;
                    using (var created = qc.CreateConnection(qc.GetConnectors().First()))
                    {
                        created.Name = "h3 cache " + server.Tag;
                        created.SaveConfiguration();
                        id = created.Id;
                    }
                    try
                    {
                        // what an import leaves: the connection's connector space in the execution database, through 019's own manager
                        var spaces = (IConnectorSpaceManager)Activator.CreateInstance(typeof(IConnectorSpaceManager).Assembly.GetType("Torritix.QuickConnect.ConnectorSpace.ConnectorSpaceManager"),
                            new QcDbConnectionProvider(() => new SqlConnection($"Data Source={RunningServer.SqlServer};Initial Catalog={server.ExecutionDb.Database};User ID=sa;Password=x;Enlist=false")));
                        IConnectorSpace space = spaces.GetConnectorSpace(id, true);
                        for (int i = 0; i < 12; i++)
                        {
                            var user = new SystemEntry { Name = "u" + i, ObjectType = "user", Path = "cn=u" + i + ",dc=example,dc=local" };
                            user.Attributes.Add("department", i == 3 ? "sales" : "it");
                            space.AddObject(Guid.NewGuid(), user);
                        }
                        space.AddObject(Guid.NewGuid(), new SystemEntry { Name = "g", ObjectType = "group", Path = "cn=g,dc=example,dc=local" });

                        using (var connection = qc.GetConnection(id))
                        {
                            IQcConnectionCache cache = connection.Cache;
                            Assert.Equal(new[] { "group", "user" }, cache.AvailableObjectTypes().OrderBy(t => t));
                            Assert.Equal(12, cache.GetObjectsCount("user"));
                            // the client reads the server's channel 10 at a time until a page comes back short
                            Assert.Equal(Enumerable.Range(0, 12).Select(i => "u" + i).OrderBy(n => n), cache.GetObjects("user", null).Select(e => e.Name).OrderBy(n => n));
                            var sales = new QcEntryFilter();
                            sales["department"] = "sales";
                            Assert.Equal("cn=u3,dc=example,dc=local", cache.GetObjects("user", sales).Single().Path);
                            Assert.Equal("u7", cache.GetObjects("user", new QcEntryFilter { Name = "u7" }).Single().Name);
                            Assert.Equal(5, cache.GetObjects("user", null, 5).Count());
                        }
                    }
                    finally
                    {
                        qc.DeleteConnection(id);
                    }
                }
            });
        }

        [Fact]
        public void TheCacheOfAConnectionTheServiceDoesNotHoldIsRefused()
        {
            var fault = ServerCalls.Fault(() =>
            {
                using (var qc = new QcService("localhost", 8733))
                using (var unsaved = qc.CreateConnection(qc.GetConnectors().First()))
                    Assert.NotNull(unsaved.Cache);
            });
            Assert.Contains("is not found", fault.Message);
        }
    }
}
