/*
 * Pairs a request status, fixed when the object is constructed, with an operation id that can be
 * set later and an object identifier.
 */
using System;

namespace JalneBex.ConnectorModel
{
	[Obsolete]
    public class RequestResult
    {
        private readonly RequestStatus status;
        private string operationId;
        /// <summary>
        /// Created along with each result, so ObjectId never returns null, and this reference
        /// cannot be replaced after construction.
        /// </summary>
        private readonly QcObjectIdentifier objectId = new QcObjectIdentifier();

        public RequestResult(RequestStatus status)
        {
            this.status = status;
        }

        public RequestResult(RequestStatus status, string operationId) :
            this(status)
        {
            this.operationId = operationId;
        }

        public RequestStatus Status
        {
            get
            {
                return status;
            }
        }

        public string OperationId
        {
            get
            {
                return operationId;
            }
            set
            {
                operationId = value;
            }
        }

        public QcObjectIdentifier ObjectId
        {
            get
            {
                return objectId;
            }
        }
    }
}
