/*
 * Public wrapper for a provisioning operation. The constructor accepts only that operation type.
 * The request is exposed as a create request along with the reference attributes it updated.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcProvisionOperation : QcOperation
    {
        internal QcProvisionOperation(IOperation provisionOperation)
            : base(provisionOperation)
        {
            if (provisionOperation.Type != OperationType.Provisioning)
            {
                throw new ArgumentException("Invalid operation type.", "provisionOperation");
            }
        }

        public override QcOperationType Type
        {
            get { return QcOperationType.Provision; }
        }

        /// <summary>
        /// Unlike the update views, this returns the request even when it carries no attributes. It
        /// is null only when there is no request.
        /// </summary>
        public ICreateRequest CreateRequest
        {
            get { return Request; }
        }

        /// <summary>
        /// An empty collection stands in for a missing request, so callers can iterate without a
        /// null check.
        /// </summary>
        public QcAttributeNameCollection UpdatedReferenceAttributes
        {
            get
            {
                var updateRequest = Request;
                if (updateRequest == null)
                {
                    return new QcAttributeNameCollection();
                }

                return updateRequest.UpdatedRefAttributes;
            }
        }

        /// <summary>
        /// Re-read and converted on every access; the result is null when the operation has no
        /// request.
        /// </summary>
        private ProvisionRequest Request
        {
            get
            {
                if (InternalOperation.OperationRequest == null)
                {
                    return null;
                }
                return InternalOperation.OperationRequest.AsProvisionRequest();
            }
        }    
    }
}
