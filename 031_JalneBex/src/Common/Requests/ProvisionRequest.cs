/*
 * Request kind that reports RequestType.Provision and adds ObjectType, which RequestSerializer
 * writes and reads as the ObjectType attribute; only this assembly can construct it.
 */
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    public class ProvisionRequest : RequestImpl, ICreateRequest, IRequest
    {
        internal ProvisionRequest() { }

        public override RequestType Type
        {
            get { return RequestType.Provision; }
        }

        private string objectType;

        public string ObjectType
        {
            get { return objectType; }
            set { objectType = value; }
        }
    }
}
