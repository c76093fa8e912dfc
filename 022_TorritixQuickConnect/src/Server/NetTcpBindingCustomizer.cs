using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using ServerCommon.ServiceHostConfiguration;
using Torritix.QuickConnect.Server.ServiceEnvironments;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// Rewrites net.tcp endpoints that have no explicit port to the port configured for the
    /// service; other schemes and explicit ports are left unchanged.
    /// </summary>
    internal class NetTcpBindingCustomizer : IServiceHostCustomizer
    {
        public ServiceHost ApplyCustomization(ServiceHost serviceHost)
        {
            ApplyConfiguredListenUris(serviceHost);
            // Mono's serializers get the contracts' [ServiceKnownType] types only through this behavior.
            KnownTypesSerializerBehavior.Apply(serviceHost);
            foreach (var endpoint in serviceHost.Description.Endpoints.Where(e => e.Address.Uri.Scheme == Uri.UriSchemeNetTcp))
            {
                // Only endpoints without a port in their URI are changed, so a port set in the
                // host's own configuration wins over the shared setting.
                if(endpoint.Address.Uri.IsDefaultPort)
                {
                    int? port = ServiceEnvironment.Instance.NetTcpBindingPort;
                    // The builder keeps identity and headers of the original address and replaces
                    // only the URI.
                    var builder = new EndpointAddressBuilder(endpoint.Address)
                    {
                        Uri = ChangeUriPort(endpoint.Address.Uri, port)
                    };
                    // Mono keeps the listen URI it read from the configuration even when the address
                    // changes; .NET listens on the address unless a listenUri was given.
                    if (endpoint.ListenUri == endpoint.Address.Uri)
                        endpoint.ListenUri = builder.Uri;
                    endpoint.Address = builder.ToEndpointAddress();
                }
            }
            return serviceHost;
        }

        /// <summary>
        /// Mono's ServiceHost leaves out the listenUri that the host's configuration gives an
        /// endpoint (.NET applies it itself); it is set here from the same service element.
        /// </summary>
        private static void ApplyConfiguredListenUris(ServiceHost serviceHost)
        {
            var services = System.Configuration.ConfigurationManager.GetSection("system.serviceModel/services") as ServicesSection;
            var service = services == null ? null : services.Services.Cast<ServiceElement>()
                .FirstOrDefault(s => s.Name == (string.IsNullOrEmpty(serviceHost.Description.ConfigurationName)
                                                ? serviceHost.Description.ServiceType.FullName
                                                : serviceHost.Description.ConfigurationName));
            if (service == null)
                return;
            foreach (ServiceEndpointElement element in service.Endpoints)
            {
                if (element.ListenUri == null)
                    continue;
                foreach (var endpoint in serviceHost.Description.Endpoints.Where(e => e.Contract.ConfigurationName == element.Contract))
                {
                    endpoint.ListenUri = element.ListenUri;
                }
            }
        }

        private static Uri ChangeUriPort(Uri uri, int? port)
        {
            var builder = new UriBuilder(uri);
            // With no configured port the URI is rebuilt unchanged.
            if(port.HasValue)
                builder.Port = port.Value;
            return builder.Uri;
        }
    }
}
