using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using ServerCommon.ServiceHostConfiguration;
using Torritix.QuickConnect.Server.ServiceEnvironments;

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
                    endpoint.Address = builder.ToEndpointAddress();
                }
            }
            return serviceHost;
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
