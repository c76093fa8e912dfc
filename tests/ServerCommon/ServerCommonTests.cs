using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using ServerCommon.ServiceHostConfiguration;
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServerCommon.ErrorHandling;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServerCommon.ServiceSecurity;
using Xunit;

namespace Torritix.QuickConnect.Tests.ServerCommon
{
    [ServiceContract]
    public interface IProbe
    {
        [OperationContract, FaultContract(typeof(ProbeFault))]
        string Call(string text);
    }

    [DataContract]
    public class ProbeFault
    {
        public ProbeFault(string details) { Details = details; }

        [DataMember]
        public string Details { get; set; }
    }

    public class ProbeService : IProbe
    {
        public string Call(string text)
        {
            if (text == "fail")
            {
                throw new ApplicationException("outer", new InvalidOperationException("inner"));
            }
            if (text == "authorize")
            {
                // A denial logs the caller's Windows SID, which Mono does not implement: an
                // exception there refuses the call just as false does.
                try { return new QcAuthorizationManager().CheckAccess(OperationContext.Current).ToString(); }
                catch (NotImplementedException) { return bool.FalseString; }
            }
            return text;
        }
    }

    /// <summary>Adds the probe endpoint, and any behaviors, to every host the wrapper builds.</summary>
    internal class EndpointCustomizer : IServiceHostCustomizer
    {
        private readonly Uri address;
        private readonly IServiceBehavior[] behaviors;
        public int Applied;

        public EndpointCustomizer(Uri address, params IServiceBehavior[] behaviors)
        {
            this.address = address;
            this.behaviors = behaviors;
        }

        public ServiceHost ApplyCustomization(ServiceHost serviceHost)
        {
            Applied++;
            serviceHost.AddServiceEndpoint(typeof(IProbe), new NetTcpBinding(SecurityMode.None), address);
            foreach (var behavior in behaviors) serviceHost.Description.Behaviors.Add(behavior);
            return serviceHost;
        }
    }

    /// <summary>Stands in for the transport security: hands the request a system-issued claim set.</summary>
    internal class ClaimsInjector : IServiceBehavior, IDispatchMessageInspector, IAuthorizationPolicy
    {
        private readonly ClaimSet claims;

        public ClaimsInjector(ClaimSet claims) { this.claims = claims; }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            request.Properties.Security = new SecurityMessageProperty
            {
                ServiceSecurityContext = new ServiceSecurityContext(new ReadOnlyCollection<IAuthorizationPolicy>(new IAuthorizationPolicy[] { this }))
            };
            return null;
        }

        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            evaluationContext.AddClaimSet(this, claims);
            return true;
        }

        public ClaimSet Issuer { get { return ClaimSet.System; } }
        public string Id { get { return "probe"; } }
        public void BeforeSendReply(ref Message reply, object correlationState) { }
        public void AddBindingParameters(ServiceDescription d, ServiceHostBase h, Collection<ServiceEndpoint> e, BindingParameterCollection p) { }
        public void Validate(ServiceDescription d, ServiceHostBase h) { }

        public void ApplyDispatchBehavior(ServiceDescription d, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                foreach (var endpoint in dispatcher.Endpoints)
                    endpoint.DispatchRuntime.MessageInspectors.Add(this);
        }
    }

    public class ServerCommonTests
    {
        private const string ClaimPrefix = "urn:claimType-quickconnect-com:ActiveRolesServer:QuickConnect:";
        private const string CallAction = "http://tempuri.org/IProbe/Call";

        private static Uri FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new Uri("net.tcp://localhost:" + port + "/probe");
        }

        private static string Call(Uri address, string text)
        {
            var factory = new ChannelFactory<IProbe>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            try { return factory.CreateChannel().Call(text); }
            finally { factory.Abort(); }
        }

        [Fact]
        public void WrapperOpensCustomizedHostClosesAndReopensWithFreshHost()
        {
            var address = FreeAddress();
            var customizer = new EndpointCustomizer(address);
            var wrapper = new ServiceHostWrapperFactory().CreateServiceHostWrapper("Probe", () => new ServiceHost(typeof(ProbeService)), customizer);

            Assert.True(wrapper.Open());
            Assert.Equal("ping", Call(address, "ping"));
            Assert.Throws<InvalidOperationException>(() => wrapper.Open());
            var firstHost = wrapper.ServiceHost;

            wrapper.Close();
            Assert.False(wrapper.IsInOpenedState);
            Assert.Null(wrapper.ServiceHost);
            Assert.Equal(CommunicationState.Closed, firstHost.State);

            Assert.True(wrapper.Open());
            Assert.NotSame(firstHost, wrapper.ServiceHost);
            Assert.Equal(2, customizer.Applied);
            Assert.Equal("pong", Call(address, "pong"));
            wrapper.Close();
        }

        [Fact]
        public void WrapperKeepsOpenFailureAsErrorAndRetriesOnNextOpen()
        {
            var address = FreeAddress();
            var factory = new ServiceHostWrapperFactory();
            var first = factory.CreateServiceHostWrapper("First", typeof(ProbeService), new EndpointCustomizer(address));
            var second = factory.CreateServiceHostWrapper("Second", typeof(ProbeService), new EndpointCustomizer(address));
            Assert.True(first.Open());

            Assert.False(second.Open());
            Assert.True(second.IsInErrorState);
            Assert.NotNull(second.Error);
            second.Close();
            Assert.True(second.IsInErrorState);

            first.Close();
            Assert.True(second.Open());
            Assert.Null(second.Error);
            Assert.Equal("ping", Call(address, "ping"));
            second.Close();
        }

        [Fact]
        public void ErrorHandlingBehaviorPutsOneHandlerOnEveryDispatcher()
        {
            var host = new ServiceHost(typeof(ProbeService));
            host.AddServiceEndpoint(typeof(IProbe), new NetTcpBinding(SecurityMode.None), FreeAddress());
            host.AddServiceEndpoint(typeof(IProbe), new NetTcpBinding(SecurityMode.None), FreeAddress());
            host.Description.Behaviors.Add(new EnforceErrorHandlingBehavior());
            host.Open();
            try
            {
                var handlers = host.ChannelDispatchers.Cast<ChannelDispatcher>()
                    .Select(d => d.ErrorHandlers.OfType<SimpleErrorHandler>().Single()).ToList();
                Assert.Equal(2, handlers.Count);
                Assert.Same(handlers[0], handlers[1]);
                Assert.True(handlers[0].HandleError(new Exception("logged")));
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void TypedErrorHandlerTurnsServiceExceptionIntoTypedFault()
        {
            var address = FreeAddress();
            var behavior = new EnforceTypedErrorHandlingBehavior<TypedErrorHandler<ProbeFault>, EnforceErrorHandlingBehavior>();
            var wrapper = new ServiceHostWrapperFactory().CreateServiceHostWrapper("Probe", typeof(ProbeService), new EndpointCustomizer(address, behavior));
            Assert.True(wrapper.Open());
            try
            {
                var fault = Assert.Throws<FaultException<ProbeFault>>(() => Call(address, "fail"));
                Assert.Equal("outer" + Environment.NewLine + "inner", fault.Message);
                Assert.StartsWith("System.ApplicationException: outer ---> System.InvalidOperationException: inner", fault.Detail.Details);
            }
            finally
            {
                wrapper.Close();
            }
        }

        [Theory]
        [InlineData(null, null)]
        [InlineData("A", "A")]
        [InlineData("A|a", "A|a")]
        [InlineData("A|B|b|c|A", "A|B|c|A")]
        public void BuildExceptionMessageListsChainSkippingRepeatedInnerMessages(string chain, string expected)
        {
            Exception error = null;
            if (chain != null)
            {
                foreach (var message in chain.Split('|').Reverse())
                {
                    error = new Exception(message, error);
                }
            }

            var built = Torritix.QuickConnect.ServerCommon.Utils.BuildExceptionMessage(error);

            Assert.Equal(expected, built == null ? null : built.Replace(Environment.NewLine, "|"));
        }

        [Theory]
        [InlineData(true, "Administrator", "anything", true)]
        [InlineData(true, "AllowedOperation", CallAction, true)]
        [InlineData(true, "AllowedOperation", "http://tempuri.org/IProbe/CALL", false)]
        [InlineData(false, "Administrator", "anything", false)]
        public void AuthorizationManagerGrantsOnlySystemIssuedAdministratorOrMatchingOperationClaims(bool systemIssued, string claimType, string resource, bool granted)
        {
            var claim = new Claim(ClaimPrefix + claimType, resource, Rights.PossessProperty);
            var issuer = systemIssued ? ClaimSet.System : ClaimSet.Windows;
            var address = FreeAddress();
            var wrapper = new ServiceHostWrapperFactory().CreateServiceHostWrapper("Probe", typeof(ProbeService),
                new EndpointCustomizer(address, new ClaimsInjector(new DefaultClaimSet(issuer, claim))));
            Assert.True(wrapper.Open());
            try
            {
                Assert.Equal(granted.ToString(), Call(address, "authorize"));
            }
            finally
            {
                wrapper.Close();
            }
        }

        [Fact]
        public void AttributeNotFoundMessageComesFromErrorStrings()
        {
            var error = new AttributeNotFoundInSchemaException("mail");

            Assert.Equal("Attribute mail is not found in the schema.", error.Message);
            Assert.Equal("mail", error.AttributeName);
        }

        [Fact]
        public void ConnectorsBesideTheAssemblyAreEnumeratedAndFoundById()
        {
            var id = "Probe-" + Guid.NewGuid();
            var root = Path.GetDirectoryName(typeof(ConnectorInfoProvider).Assembly.Location);
            var connectorDir = Path.Combine(root, id);
            var otherDir = Path.Combine(root, id + "-empty");
            Directory.CreateDirectory(connectorDir);
            Directory.CreateDirectory(otherDir);
            File.WriteAllText(Path.Combine(connectorDir, ConnectorInfoProvider.ConnectorConfigFile),
                "<ConnectorInfo><Id>" + id + "</Id><Name>Probe connector</Name><ConnectorPath>elsewhere</ConnectorPath></ConnectorInfo>");
            try
            {
                var found = new ConnectorInfoProvider().GetConnectorInfoById(id);
                Assert.Equal("Probe connector", found.Name);
                Assert.Equal(connectorDir, found.ConnectorPath);
                Assert.Single(new QcConnectorsEnumerator().EnumerateConnectors(), info => info.Id == id);
                Assert.Throws<ApplicationException>(() => new ConnectorInfoProvider().GetConnectorInfoById(id + "-empty"));
            }
            finally
            {
                Directory.Delete(connectorDir, true);
                Directory.Delete(otherDir, true);
            }
        }
    }
}
