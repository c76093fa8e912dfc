using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Torritix.QuickConnect.CaptureAgentService;
using Torritix.QuickConnect.EventLogging;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.Tests.AdConnectors;
using Torritix.QuickConnect.Tests.ArsConnector;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Xunit;

namespace Torritix.QuickConnect.Tests.CaptureAgent
{
    /// <summary>
    /// The capture agent's path for a captured password: connection points in the domain (saved by the
    /// server through its directory connector), replication groups, the password service, the event log.
    /// </summary>
    [Collection(Ldap.Collection)]
    public class CaptureAgentTests
    {
        private class RecordingService : IQcPasswordService
        {
            public readonly List<string> Calls = new List<string>();
            public string Url;
            public Exception Failure;

            public void SyncPassword(DateTime utcTime, string id, string objectType, string password, IList<Guid> connectionIds)
            {
                if (Failure != null) throw Failure;
                Calls.Add(string.Join("|", Url, id, objectType, password, string.Join(",", connectionIds.OrderBy(g => g))));
            }

            public void SyncPasswords(IList<ChangePasswordEntry> entries, IList<Guid> connectionIds) { throw new NotSupportedException(); }
        }

        private class RecordingWriter : IEventLogWriter
        {
            public readonly List<long> Ids = new List<long>();
            public string Log { get; set; }
            public string MachineName { get; set; }
            public string Source { get; set; }
            public long MaximumKilobytes { get; set; }
            public int MinimumRetentionDays { get; private set; }
            public void ModifyOverflowPolicy(OverflowAction overflowAction, int retentionDays) { }
            public void WriteEvent(EventInstance eventInstance, params object[] values) { Ids.Add(eventInstance.InstanceId); }
        }

        private readonly RecordingWriter log = new RecordingWriter();
        private readonly RecordingService service = new RecordingService();

        public CaptureAgentTests()
        {
            // the agent writes through the process-wide QCEventLog; point it at a recording writer
            typeof(LogProviders).GetField("qcEventLog", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new QCEventLog(log));
        }

        private PasswordEventProcessor Agent(IList<IConnectionPointDescription> configured)
        {
            var environment = new CaptureAgentEnvironment();
            environment.BindingInfo.ServerName = Ldap.Server + ":389";
            var agent = new PasswordEventProcessor(environment,
                new ConnectionPointManager(new CaptureAgentService.ConfigurationManager { ConnectionPoints = configured }, new ConnectionPointHelper()),
                url => { service.Url = url; return service; });
            agent.Subscribe(new EventLogManager());
            return agent;
        }

        [Fact]
        public void CapturedPasswordGoesToThePasswordServiceOfTheDomainsConnectionPoint()
        {
            var connector = Ldap.Load("ArsConnector", "ArsConnector");
            connector.Connect(ArsConnectorTests.ArsConnection().ConnectionParameters);
            var point = ArsConnectorTests.Point(Guid.NewGuid());
            var user = Guid.NewGuid();
            ((IConnectionPointSupport)connector).SaveConnectionPoint(point);
            try
            {
                Assert.Equal(1, Agent(null).ProcessPassword(DateTime.UtcNow, user, "user", "New-pass1"));
            }
            finally
            {
                ((IConnectionPointSupport)connector).DeleteConnectionPoint(point);
                connector.Disconnect();
            }

            Assert.Contains(string.Join("|", point.ServiceURL, user.ToString("B"), "user", "New-pass1", point.ConnectionId), service.Calls);
            Assert.Contains(10304L, log.Ids);
            Assert.Contains(10306L, log.Ids);
        }

        [Fact]
        public void OneCallPerReplicationGroupStalePointsSkippedAndFailuresLogged()
        {
            var group = Guid.NewGuid();
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            var points = new List<ConnectionPointDescription> { ArsConnectorTests.Point(a), ArsConnectorTests.Point(b), ArsConnectorTests.Point(Guid.NewGuid()) };
            points[0].ReplicationGroupId = points[1].ReplicationGroupId = group;
            points[2].LastUpdated = DateTime.UtcNow.AddDays(-2);

            Assert.Equal(1, Agent(points.ToList<IConnectionPointDescription>()).ProcessPassword(DateTime.UtcNow, Guid.Empty, "user", "pw"));
            Assert.Equal(string.Join(",", new[] { a, b }.OrderBy(g => g)), service.Calls.Single().Split('|').Last());
            Assert.Equal(new[] { 10304L, 10304L, 10305L, 10306L }, log.Ids);

            service.Failure = new TimeoutException("down");
            log.Ids.Clear();
            Assert.Equal(0, Agent(points.Take(1).ToList<IConnectionPointDescription>()).ProcessPassword(DateTime.UtcNow, Guid.Empty, "user", "pw"));
            Assert.Equal(new[] { 10304L, 10307L }, log.Ids);
        }

        [Theory]
        [InlineData(ServiceExecutionStage.Started, 10301L)]
        [InlineData(ServiceExecutionStage.Stopped, 10302L)]
        [InlineData(ServiceExecutionStage.StartingFailed, 10303L)]
        [InlineData(ServiceExecutionStage.Running, 0L)]
        public void ServiceStagesReachTheEventLog(ServiceExecutionStage stage, long messageId)
        {
            new EventLogManager().ServiceExecutionProgress(this, new CaptureAgentService.ServiceExecutionEventArgs(stage, "boom"));

            Assert.Equal(messageId == 0 ? new long[0] : new[] { messageId }, log.Ids);
        }
            [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class HostedService : RecordingService { }

        [Fact]
        public void TheAgentsOwnClientReachesAPasswordServiceHostOverNetTcp()
        {
            var hosted = new HostedService();
            var url = "net.tcp://127.0.0.1:" + new Random().Next(20000, 30000) + "/Torritix.QuickConnect.Server/QcPasswordService";
            var host = new ServiceHost(hosted);
            host.AddServiceEndpoint(typeof(IQcPasswordService), new NetTcpBinding(), url);
            host.Open();
            var point = ArsConnectorTests.Point(Guid.NewGuid());
            point.ServiceURL = url;
            var saved = Managers.ConfigurationManager;
            Managers.ConfigurationManager = new CaptureAgentService.ConfigurationManager { ConnectionPoints = new List<IConnectionPointDescription> { point } };
            try
            {
                Assert.Equal(1, new PasswordEventProcessor().ProcessPassword(DateTime.UtcNow, Guid.Empty, "user", "pw"));
            }
            finally
            {
                Managers.ConfigurationManager = saved;
                host.Close();
            }

            Assert.EndsWith("|pw|" + point.ConnectionId, hosted.Calls.Single());
        }
    }
}
