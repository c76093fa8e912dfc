/*
 * Base of every request kind. Subclasses fix Type, and each instance starts with a fresh Guid
 * RequestId that only this assembly can replace.
 */
using System.Xml.Serialization;
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    public abstract class RequestBase: IRequest
    {
        public abstract RequestType Type { get; }

        private System.Guid requestId = System.Guid.NewGuid();

        public System.Guid RequestId
        {
            get { return requestId; }
            internal set { requestId = value; }
        }
    }
}
