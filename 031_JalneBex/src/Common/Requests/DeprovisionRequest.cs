/*
 * Request kind that reports RequestType.Deprovision, with all its data inherited from RequestImpl;
 * only this assembly can construct it.
 */
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    public class DeprovisionRequest: RequestImpl, IModifyAttributesRequest, IMoveObjectRequest, IRequest
    {
        internal DeprovisionRequest(){}

        public override RequestType Type
        {
            get { return RequestType.Deprovision; }
        }
    }
}
