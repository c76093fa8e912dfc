/*
 * Request kind that reports RequestType.Update, with all its data inherited from RequestImpl; only
 * this assembly can construct it.
 */
using JalneBex.ConnectorModel;

namespace JalneBex.Common.Requests
{
    public class UpdateRequest : RequestImpl, IModifyAttributesRequest, IMoveObjectRequest, IRequest
    {
        internal UpdateRequest(){}

        public override RequestType Type
        {
            get { return RequestType.Update; }
        }
    }
}
