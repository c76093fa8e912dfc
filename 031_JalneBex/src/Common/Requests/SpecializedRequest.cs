/*
 * Holds a typed request and a Request wrapping that same instance, so edits made through Request
 * show up when SerializableRequest is serialized.
 */
namespace JalneBex.Common.Requests
{
    public class SpecializedRequest<T> where T : RequestBase
    {
        public T Request { get; private set; }

        public Request SerializableRequest { get; private set; }

        public SpecializedRequest(T request)
        {
            Request = request;
            SerializableRequest = new Request(request);
        }
    }
}
