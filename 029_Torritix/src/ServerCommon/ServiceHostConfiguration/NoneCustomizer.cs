/*
 * Customizer that changes nothing and returns the same host it was given.
 */
using System.ServiceModel;

namespace ServerCommon.ServiceHostConfiguration
{
    public class NoneCustomizer : IServiceHostCustomizer
    {
        public ServiceHost ApplyCustomization(ServiceHost serviceHost)
        {
            return serviceHost;
        }
    }
}
