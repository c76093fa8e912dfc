using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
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
            foreach (var operation in serviceHost.Description.Endpoints.SelectMany(e => e.Contract.Operations))
            {
                if (operation.Behaviors.Find<RequestReadErrorsAsOperationErrors>() == null)
                    operation.Behaviors.Add(new RequestReadErrorsAsOperationErrors());
            }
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

        /// <summary>
        /// Mono's dispatcher makes a fault (through the hosts' error handlers) only of an exception that the operation
        /// throws; when a request's parameters can't be read, it logs the error and sends no reply, and the client
        /// waits out its send timeout. The request formatter's error is handed on as the operation's. Added after the
        /// serializer behavior, so that it wraps the formatter that one sets.
        /// </summary>
        private class RequestReadErrorsAsOperationErrors : IOperationBehavior, IDispatchMessageFormatter
        {
            private IDispatchMessageFormatter formatter;

            public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
            {
                dispatchOperation.Formatter = new RequestReadErrorsAsOperationErrors { formatter = dispatchOperation.Formatter };
            }

            public void DeserializeRequest(Message message, object[] parameters)
            {
                try
                {
                    formatter.DeserializeRequest(message, parameters);
                }
                catch (Exception e)
                {
                    throw new TargetInvocationException(e);
                }
            }

            public Message SerializeReply(MessageVersion messageVersion, object[] parameters, object result)
            {
                return formatter.SerializeReply(messageVersion, parameters, result);
            }

            public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
            {
            }

            public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
            {
            }

            public void Validate(OperationDescription operationDescription)
            {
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
