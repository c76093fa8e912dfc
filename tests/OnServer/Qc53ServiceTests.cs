using System;
using System.Linq;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Xunit;
using Qc53 = JalneBex.Common.Configuration;

namespace Torritix.QuickConnect.Tests.OnServer
{
    /// <summary>The server's 5.3 contract (JalneBex.ServiceModel.IQcService on MainWCFService) through the 5.3 client class, QcServiceClient.</summary>
    [Collection(RunningServer.Name)]
    public class Qc53ServiceTests
    {
        private readonly RunningServer server;

        public Qc53ServiceTests(RunningServer server) { this.server = server; }

        private static global::JalneBex.ServiceModel.QcServiceClient Client53() =>
            new global::JalneBex.ServiceModel.QcServiceClient(
                new NetTcpBinding { MaxReceivedMessageSize = 20971520, ReaderQuotas = { MaxStringContentLength = 20971520 } },
                new EndpointAddress(new Uri("net.tcp://localhost:8733/Torritix.QuickConnect.Server/QcService53"), EndpointIdentity.CreateSpnIdentity(string.Empty)));

        [Fact]
        public void A53ClientSavesAConnectionAndListsConnectionsAndWorkflows()
        {
            var connection = new Qc53.Connection { Name = "h5 5.3 " + server.Tag, ConnectorId = "H5.NoConnector" };
            connection.ConnectionParameters.Add("server", "dir.example.local");
            RunningServer.Call(() => { using (var client = Client53()) client.SaveConnection(connection); });

            // a workflow as the current console saves it, with a step on that connection
            var workflow = new Workflow { Name = "h5 5.3 " + server.Tag };
            workflow.Steps.Add(new WorkflowStep { Name = "users", SourceConnectionId = connection.Id, TargetConnectionId = connection.Id, SourceObjectType = "user", TargetObjectType = "user", StepSyncSettings = SyncSettingsFactory.CreateUpdateSyncSettings() });
            RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) client.Client.SaveWorkflow(workflow); });

            Qc53.Connection[] connections = RunningServer.Call(() => { using (var client = Client53()) return client.EnumerateConnections(); });
            Qc53.Connection listed = Assert.Single(connections, c => c.Id == connection.Id);
            Assert.Equal(new[] { connection.Name, "H5.NoConnector", "dir.example.local" }, new[] { listed.Name, listed.ConnectorId, listed.ConnectionParameters["server"].Value });
            Assert.Equal(connection.Name, RunningServer.Call(() => { using (var client = server.Clients.CreateQcServiceClient()) return client.Client.GetConnectionById(connection.Id); }).Name);

            Qc53.Workflow[] workflows = RunningServer.Call(() => { using (var client = Client53()) return client.EnumerateWorkflows(); });
            Qc53.WorkflowStep step = Assert.Single(Assert.Single(workflows, w => w.Id == workflow.Id).Steps.Cast<Qc53.WorkflowStep>());
            Assert.Equal(new object[] { "users", connection.Id, "user" }, new object[] { step.Name, step.TargetConnectionId, step.SourceObjectType });
        }

        private static T Call53<TContract, T>(string service, Func<TContract, T> call) => RunningServer.Call(() =>
        {
            using (var factory = new ChannelFactory<TContract>(new NetTcpBinding(), new EndpointAddress(new Uri("net.tcp://localhost:8733/Torritix.QuickConnect.Server/" + service), EndpointIdentity.CreateSpnIdentity(string.Empty))))
                return call(factory.CreateChannel());
        });

        [Fact]
        public void TheServersOther53ServicesAnswer53Clients()
        {
            Assert.Equal(server.ConfigurationDb.Database, Call53<global::JalneBex.ServiceModel.IQcServiceConfiguration, string>("QcServiceConfiguration53", c => c.GetCurrentConfigurationDb().Database));
            Assert.NotNull(Call53<global::JalneBex.ServiceModel.IQcDataProvider, object>("QcDataProvider53", c => c.GetAllAvailableConnections().ToList()));
        }
    }
}
