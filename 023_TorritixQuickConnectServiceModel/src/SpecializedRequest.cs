using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Represents a specialized type of request
    /// </summary>
    public class SpecializedRequest<T> where T : RequestBase
    {
        /// <summary>
        /// Gets the Request
        /// </summary>
        /// <value>The Request</value>
        public T Request { get; private set; }

        /// <summary>
        /// Gets the SerializableRequest
        /// </summary>
        /// <value>The SerializableRequest</value>
        public Request SerializableRequest { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpecializedRequest&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        public SpecializedRequest(T request)
        {
            // Keeps the typed request alongside the Request envelope built from it, so callers get
            // typed access and a transferable form from one object.
            Request = request;
            SerializableRequest = new Request(request);
        }
    }
}
