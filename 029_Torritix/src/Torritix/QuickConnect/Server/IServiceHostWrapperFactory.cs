using System;
using System.ServiceModel;
using ServerCommon.ServiceHostConfiguration;

namespace Torritix.QuickConnect.Server
{
    public interface IServiceHostWrapperFactory
    {
        IServiceHostWrapper CreateServiceHostWrapper(string name, Func<ServiceHost> serviceHostFactory, IServiceHostCustomizer customizer);

        IServiceHostWrapper CreateServiceHostWrapper(string name, Type serviceType, IServiceHostCustomizer customizer);

        IServiceHostWrapper CreateServiceHostWrapper(string name, object serviceInstance, IServiceHostCustomizer customizer);
    }
}
