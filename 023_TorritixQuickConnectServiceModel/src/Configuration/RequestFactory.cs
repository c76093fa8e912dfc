using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Creates requests already wrapped for serialization, with the typed request reachable only
    /// through the As methods.
    /// </summary>
    public static class RequestFactory
    {
        public static Request CreateProvisionRequest()
        {
            return new Request(new ProvisionRequest());
        }

        public static Request CreateUpdateRequest()
        {
            return new Request(new UpdateRequest());
        }

        public static Request CreateDeprovisionRequest()
        {
            return new Request(new DeprovisionRequest());
        }
    };
}
