/*
 * Public entry points for creating requests, since the request classes have internal constructors.
 */
namespace JalneBex.Common.Requests
{
    /// <summary>
    /// Returns each new request already wrapped in a serializable Request, which exposes the
    /// concrete kind only through its As methods.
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

    /// <summary>
    /// Returns a SpecializedRequest, giving typed access to the new request alongside a Request
    /// wrapper around the same instance.
    /// </summary>
    public static class SpecializedRequestFactory
    {
        public static SpecializedRequest<ProvisionRequest> CreateProvisionRequest()
        {
            return new SpecializedRequest<ProvisionRequest>(new ProvisionRequest());
        }

        public static SpecializedRequest<UpdateRequest> CreateUpdateRequest()
        {
            return new SpecializedRequest<UpdateRequest>(new UpdateRequest());
        }

        public static SpecializedRequest<DeprovisionRequest> CreateDeprovisionRequest()
        {
            return new SpecializedRequest<DeprovisionRequest>(new DeprovisionRequest());
        }
    };
}
