using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using ServerCommon.ServiceHostConfiguration;
using Torritix.QuickConnect.RemoteConnectorsServer;
using Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;
using Xunit;
using RemoteConnectorsProvider = Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy.RemoteConnectorsProvider;

namespace Torritix.QuickConnect.Tests.RemoteConnectors
{
    /// <summary>The connector the hosts serve in these tests: installed beside a host copy.</summary>
    public class EchoConnector : IConnect, IBrowse
    {
        private bool connected;
        public void Connect(IConnectionParameterCollection connectionParameters) { connected = connectionParameters != null; }
        public bool IsConnected() { return connected; }
        public void Disconnect() { connected = false; }
        public ContainerEntry LookupContainerById(string containerId) { return null; }
        public ContainerEntry LookupContainerByPath(string path) { return null; }
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry root) { return Enumerable.Range(0, 3).Select(i => new ContainerEntry()); }
        public bool IsParent(ContainerEntry parent, ContainerEntry child) { return false; }
        public bool IsParent(ContainerEntry parent, SystemEntry child) { return false; }
    }

    public class RemoteConnectorsTests
    {
        private const string HostPath = "net.tcp://localhost:{0}/Torritix.QuickConnect.RemoteConnectorsServer/{1}";

        [Fact]
        public void ConsoleHostServesConnectorsUntilEnter()
        {
            int[] ports;
            var exe = CopyHost("030_TorritixQuickConnect", "Torritix.QuickConnect.RemoteConnectorsHosts.Console.exe", out ports);
            var host = Process.Start(new ProcessStartInfo("mono", exe) { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
            try
            {
                Assert.Contains("EchoConnector", WaitForConnectors(ports[0]).Select(c => c.Id));
                var proxy = new RemoteConnectorProxyClient(new InstanceContext(new NoValues()), new NetTcpBinding(), new EndpointAddress(string.Format(HostPath, ports[1], "RemoteConnectorProxy")));
                KnownTypesSerializerBehavior.Apply(proxy.Endpoint);
                proxy.SetConnector("EchoConnector");
                proxy.Connect(new Connection().ConnectionParameters);
                Assert.True(proxy.IsConnected());
                proxy.Abort();

                host.StandardInput.WriteLine();
                Assert.True(host.WaitForExit(30000));
            }
            finally
            {
                if (!host.HasExited) host.Kill();
                Directory.Delete(Path.GetDirectoryName(exe), true);
            }
        }

        [Fact]
        public void ServiceHostRunsUnderMonoService()
        {
            int[] ports;
            var exe = CopyHost("027_TorritixQuickConnect", "Torritix.QuickConnect.RemoteConnectorsHosts.Service.exe", out ports);
            var lockFile = exe + ".lock";
            Process.Start("mono-service", string.Format("-l:{0} -d:{1} {2}", lockFile, Path.GetDirectoryName(exe), Path.GetFileName(exe))).WaitForExit();
            var pid = Retry(() => File.ReadAllText(lockFile).Trim());
            try
            {
                Assert.Contains("EchoConnector", WaitForConnectors(ports[0]).Select(c => c.Id));
                Process.Start("kill", pid).WaitForExit();
                Assert.True(Retry(() => Directory.Exists("/proc/" + pid) ? throw new TimeoutException() : true));
            }
            finally
            {
                if (Directory.Exists("/proc/" + pid)) Process.Start("kill", "-9 " + pid).WaitForExit();
                Directory.Delete(Path.GetDirectoryName(exe), true);
            }
        }

        [Fact]
        public void FailedOpenClosesTheOpenedHostsAndReportsWhy()
        {
            var factory = new FakeWrapperFactory { Failures = { { "RemoteConnectorProxy", new AddressAlreadyInUseException() } } };
            var manager = new QCRemoteConnectorsServiceHostManager(factory);

            Assert.False(manager.Open());
            Assert.False(factory.Wrappers[0].IsInOpenedState);
            Assert.Equal(new[] { ServiceHostOpeningResult.OtherError, ServiceHostOpeningResult.AddressAlreadyInUse }, manager.GetHostStatuses().Select(s => s.Result).ToArray());

            factory.Failures.Clear();
            Assert.True(manager.Open());
            Assert.All(manager.GetHostStatuses(), s => Assert.Equal(ServiceHostOpeningResult.Success, s.Result));
        }

        [Fact]
        public void MissingCapabilitiesAnswerEmpty()
        {
            var connector = new RemoteConnector(new OnlyConnect());

            Assert.False(connector.IsSupportedIInitialization);
            Assert.Empty(connector.Import(new ImportContext()));
            Assert.Empty(connector.GetClasses());
            Assert.Null(connector.LookupContainerById("x"));
            Assert.Null(connector.Create(null, new QcAttributeNameCollection()));
            Assert.False(connector.IsParent(new ContainerEntry(), new ContainerEntry()));
        }

        [Fact]
        public void BrowseNextFlagsTheLastPage()
        {
            var proxy = new RemoteConnectorProxy(new FixedProvider());
            Assert.Throws<InvalidOperationException>(() => proxy.BrowseInit(new ContainerEntry()));
            proxy.SetConnector("EchoConnector");
            bool isLast;

            proxy.BrowseInit(new ContainerEntry());
            Assert.Equal(2, proxy.BrowseNext(2, out isLast).Count);
            Assert.False(isLast);
            Assert.Single(proxy.BrowseNext(2, out isLast));
            Assert.True(isLast);
            Assert.Empty(proxy.BrowseNext(2, out isLast));
            Assert.True(isLast);
        }

        [Theory]
        [InlineData(0, 1)]
        [InlineData(13, 2)]
        [InlineData(20, 3)]
        public void ReferenceValuesArePulledPageByPage(int total, int calls)
        {
            var callback = new PagedValues(total);
            Assert.Equal(total, RemoteConnectorProxy.ReadValues(callback, Guid.NewGuid()).Count());
            Assert.Equal(calls, callback.Calls);
        }

        [Fact]
        public void ProviderRefusesATypeThatIsNoConnector()
        {
            var info = XmlTools.CreateFromXmlString<QcConnectorInfo>("<ConnectorInfo><Id>x</Id><ImplementationDll>mscorlib</ImplementationDll><ImplementationType>System.Object</ImplementationType></ConnectorInfo>");
            var provider = new RemoteConnectorsProvider(new FixedInfos(info));

            Assert.Throws<InvalidOperationException>(() => provider.GetConnectorById("x"));
        }

        [Fact]
        public void TheServerAddressesTheEnumeratorOnTheGivenPortAndTheProxyOnTheNext()
        {
            var factory = new QcRemoteConnectorsClientFactory(new QcServiceConnectionParameters("localhost", 9000));
            var enumerator = (ClientBase<IQcConnectorsEnumeratorService>)factory.CreateQcConnectorsEnumeratorServiceClient().Client;
            var proxy = (ClientBase<IRemoteConnectorProxy>)factory.CreateRemoteConnectorProxyClient(new InstanceContext(new NoValues())).Client;

            Assert.Equal(string.Format(HostPath, 9000, "QcConnectorsEnumerator"), enumerator.Endpoint.Address.Uri.ToString());
            Assert.Equal(string.Format(HostPath, 9001, "RemoteConnectorProxy"), proxy.Endpoint.Address.Uri.ToString());
        }

        private static List<QcConnectorInfo> WaitForConnectors(int port)
        {
            return Retry(() => new QcConnectorsEnumeratorServiceClient(new NetTcpBinding(), new EndpointAddress(string.Format(HostPath, port, "QcConnectorsEnumerator"))).EnumerateConnectors());
        }

        /// <summary>Retries while a started host is not up yet, for up to 30 seconds.</summary>
        private static T Retry<T>(Func<T> attempt)
        {
            for (var deadline = DateTime.Now.AddSeconds(30); ; Thread.Sleep(500))
            {
                try { return attempt(); }
                catch (Exception) when (DateTime.Now < deadline) { }
            }
        }

        /// <summary>
        /// Copies a built host to a temp folder with free ports in its configuration and
        /// EchoConnector installed in a sub-folder, as a connector is installed.
        /// </summary>
        private static string CopyHost(string part, string exeName, out int[] ports)
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (root != null && !Directory.Exists(Path.Combine(root.FullName, part))) root = root.Parent;
            var bin = Path.Combine(root?.FullName ?? Environment.GetEnvironmentVariable("QC_ROOT"), part, "bin", "Debug");
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            foreach (var file in Directory.GetFiles(bin)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));

            ports = new[] { FreePort(), FreePort() };
            var config = Path.Combine(dir, exeName + ".config");
            File.WriteAllText(config, File.ReadAllText(config).Replace(":8080/", ":" + ports[0] + "/").Replace(":8081/", ":" + ports[1] + "/"));

            var connectorDir = Directory.CreateDirectory(Path.Combine(dir, "EchoConnector")).FullName;
            var testAssembly = typeof(EchoConnector).Assembly;
            File.Copy(testAssembly.Location, Path.Combine(connectorDir, Path.GetFileName(testAssembly.Location)));
            File.WriteAllText(Path.Combine(connectorDir, ConnectorInfoProvider.ConnectorConfigFile), string.Format(
                "<ConnectorInfo><Id>EchoConnector</Id><Name>Echo</Name><ImplementationDll>{0}</ImplementationDll><ImplementationType>{1}</ImplementationType></ConnectorInfo>",
                testAssembly.GetName().Name, typeof(EchoConnector).FullName));
            return Path.Combine(dir, exeName);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private class OnlyConnect : IConnect
        {
            public void Connect(IConnectionParameterCollection connectionParameters) { }
            public bool IsConnected() { return true; }
            public void Disconnect() { }
        }

        private class FixedProvider : IRemoteConnectorsProvider
        {
            public IRemoteConnector GetConnectorById(string connectorId) { return new RemoteConnector(new EchoConnector()); }
        }

        private class FixedInfos : IConnectorInfoProvider
        {
            private readonly QcConnectorInfo info;
            public FixedInfos(QcConnectorInfo info) { this.info = info; }
            public List<QcConnectorInfo> GetConnectorInfos() { return new List<QcConnectorInfo> { info }; }
            public QcConnectorInfo GetConnectorInfoById(string id) { return info; }
        }

        private class NoValues : IConnectorProxyReferenceAttributesCallback
        {
            public IList<SystemEntry> GetReferenceAttributeValuesToUpdate(Guid cookie, int pageSize) { return new List<SystemEntry>(); }
        }

        private class PagedValues : IConnectorProxyReferenceAttributesCallback
        {
            private int left;
            public int Calls;
            public PagedValues(int total) { left = total; }

            public IList<SystemEntry> GetReferenceAttributeValuesToUpdate(Guid cookie, int pageSize)
            {
                Calls++;
                var page = Enumerable.Range(0, Math.Min(pageSize, left)).Select(i => new SystemEntry()).ToList();
                left -= page.Count;
                return page;
            }
        }

        private class FakeWrapperFactory : IServiceHostWrapperFactory
        {
            public readonly Dictionary<string, Exception> Failures = new Dictionary<string, Exception>();
            public readonly List<FakeWrapper> Wrappers = new List<FakeWrapper>();

            public IServiceHostWrapper CreateServiceHostWrapper(string name, Func<ServiceHost> serviceHostFactory, IServiceHostCustomizer customizer)
            {
                var wrapper = new FakeWrapper(name, this);
                Wrappers.Add(wrapper);
                return wrapper;
            }

            public IServiceHostWrapper CreateServiceHostWrapper(string name, Type serviceType, IServiceHostCustomizer customizer) { throw new NotSupportedException(); }
            public IServiceHostWrapper CreateServiceHostWrapper(string name, object serviceInstance, IServiceHostCustomizer customizer) { throw new NotSupportedException(); }
        }

        private class FakeWrapper : IServiceHostWrapper
        {
            private readonly FakeWrapperFactory factory;
            public FakeWrapper(string name, FakeWrapperFactory factory) { Name = name; this.factory = factory; }
            public string Name { get; private set; }
            public Exception Error { get; private set; }
            public bool IsInErrorState { get { return Error != null; } }
            public bool IsInOpenedState { get; private set; }
            public ServiceHost ServiceHost { get { return null; } }

            public bool Open()
            {
                Exception error;
                factory.Failures.TryGetValue(Name, out error);
                Error = error;
                IsInOpenedState = error == null;
                return IsInOpenedState;
            }

            public void Close() { IsInOpenedState = false; }
        }
    }
}
