using System.ServiceModel;

namespace ServerCommon.ServiceHostConfiguration
{
    /// <summary>
    /// Adjusts a freshly built service host before it is opened, and returns the host to open.
    /// </summary>
    public interface IServiceHostCustomizer
    {
        ServiceHost ApplyCustomization(ServiceHost serviceHost);
    }
}
