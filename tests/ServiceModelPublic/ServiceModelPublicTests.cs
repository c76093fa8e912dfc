using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModelPublic;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServiceModelPublic
{
    public class ServiceModelPublicTests
    {
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class FakeService : IQCWorkflowServiceContract, IQCObjectsReaderContract
        {
            public long StartWorkflowRun(string workflowName) { return workflowName.Length; }
            public string GetWorkflowStatus(string workflowName) { return "Idle:" + workflowName; }
            public Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter) { return Guid.Empty; }
            public Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry) { return Guid.Empty; }
            public IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize) { return new List<QCObjectEntry>(); }
            public IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize) { return new List<QCObjectEntry> { new QCObjectEntry("mapped", channelId, null) }; }
            public bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage) { errorMessage = null; return true; }
            public bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage) { errorMessage = "not mapped"; return false; }
            public bool CloseSyncHistoryChannel(Guid channelId) { return false; }
        }

        private static T RoundTrip<T>(T value)
        {
            var serializer = new DataContractSerializer(typeof(T));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                stream.Position = 0;
                return (T)serializer.ReadObject(stream);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void FactoryClientsCallTheServiceOverTheGivenBindingAndAddress()
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://localhost:" + FreePort() + "/qc");
            var host = new ServiceHost(new FakeService());
            host.AddServiceEndpoint(typeof(IQCWorkflowServiceContract), binding, address.Uri + "/workflow");
            host.AddServiceEndpoint(typeof(IQCObjectsReaderContract), binding, address.Uri + "/objects");
            host.Open();
            try
            {
                var factory = new ClientFactory();
                var workflows = factory.CreateQCWorkflowService(binding, new EndpointAddress(address.Uri + "/workflow"));
                var objects = factory.CreateQCObjectsReader(binding, new EndpointAddress(address.Uri + "/objects"));
                string error;

                Assert.Same(binding, workflows.Endpoint.Binding);
                Assert.Equal(4, workflows.StartWorkflowRun("sync"));
                Assert.Equal("Idle:sync", workflows.GetWorkflowStatus("sync"));
                Assert.Equal("mapped", Assert.Single(objects.GetMappedObjectsPage(Guid.NewGuid(), 10)).ConnectionName);
                Assert.False(objects.UnmapObjects(null, null, out error));
                Assert.Equal("not mapped", error);
                workflows.Close();
                objects.Close();
            }
            finally
            {
                host.Abort();
            }
        }

        [Fact]
        public void RunsFilterLeavesUnsetBoundsOpenAcrossTheWire()
        {
            var startedBefore = new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc);

            var filter = RoundTrip(new FilterForRuns(3, startedBefore));

            Assert.Equal(3, filter.LastN);
            Assert.Equal(startedBefore, filter.StartedBefore);
            Assert.Equal(DateTime.MinValue, filter.StartedAfter);
            Assert.Equal(DateTime.MaxValue, filter.EndedBefore);
            Assert.Equal(DateTime.MinValue, filter.EndedAfter);
        }

        [Fact]
        public void OperationsFilterKeepsGivenTablesAndLeavesTheOthersNull()
        {
            var filter = RoundTrip(new FilterForOperations(5, new Hashtable { { "cn", "john*" } }));

            Assert.Equal(5, filter.NumberOfObjects);
            Assert.Equal("john*", filter.SrcFilter["cn"]);
            Assert.Null(filter.DstFilter);
            Assert.Null(filter.RequestFilter);
        }
    }
}
