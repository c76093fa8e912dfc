/*
 * Public wrapper for a password synchronization operation. It accepts only that operation type and
 * reads the request as an update request to expose the modified attributes.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using QCData = Torritix.QuickConnect.UnifiedConnectorModel;
using Internal = Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcPasswordSyncOperation : QcOperation
    {
        internal QcPasswordSyncOperation(IOperation pwdSynOperation)
            : base(pwdSynOperation)
        {
            // A null operation fails earlier than this check, because the type is read here after
            // the base constructor has stored it.
            if (pwdSynOperation.Type != OperationType.PasswordSynchronization)
            {
                throw new ArgumentException("Invalid operation type.", "pwdSynOperation");
            }
        }

        public override QcOperationType Type
        {
            get { return QcOperationType.PasswordSynchronization; }
        }

        /// <summary>
        /// Null both when there is no request and when the request carries zero attributes, so
        /// callers see null rather than an empty change.
        /// </summary>
        public QCData.IModifyAttributesRequest ModifyAttributesRequest
        {
            get
            {
                var updateRequest = Request;

                if ((updateRequest == null) || (updateRequest.Attributes.Count == 0))
                {
                    return null;
                }

                return updateRequest;
            }
        }

        /// <summary>
        /// Password sync requests are converted with AsUpdateRequest, the same conversion
        /// QcUpdateOperation uses.
        /// </summary>
        private UpdateRequest Request
        {
            get
            {
                if (InternalOperation.OperationRequest == null)
                {
                    return null;
                }
                return InternalOperation.OperationRequest.AsUpdateRequest();
            }
        }
    }
}
