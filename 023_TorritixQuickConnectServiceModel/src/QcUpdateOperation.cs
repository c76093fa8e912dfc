/*
 * Public wrapper for an update operation. The constructor accepts only that operation type. The
 * request is offered as three overlapping views: attributes, move and rename. Each view re-reads
 * the request and returns the same object only when its part is filled in.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    public class QcUpdateOperation : QcOperation
    {
        internal QcUpdateOperation(IOperation updateOperation)
            : base(updateOperation)
        {
            // A wrong type throws ArgumentException. QcOperationFactory routes only Updating
            // operations here.
            if (updateOperation.Type != OperationType.Updating)
            {
                throw new ArgumentException("Invalid operation type.", "updateOperation");
            }
        }

        public override QcOperationType Type
        {
            get { return QcOperationType.Update; }
        }

        /// <summary>
        /// Null when there is no request or when it has zero attributes. For example, a pure rename
        /// gives null here and a non-null RenameRequest.
        /// </summary>
        public IModifyAttributesRequest ModifyAttributesRequest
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
        /// A non-empty ParentPath marks a move; an empty or null one gives null.
        /// </summary>
        public IMoveRequest MoveRequest
        {
            get
            {
                var updateRequest = Request;

                if ((updateRequest == null) || String.IsNullOrEmpty(updateRequest.ParentPath))
                {
                    return null;
                }

                return updateRequest;
            }
        }

        /// <summary>
        /// A non-empty Name marks a rename, so a request can be a move and a rename at once.
        /// </summary>
        public IRenameRequest RenameRequest
        {
            get
            {
                var updateRequest = Request;

                if ((updateRequest == null) || String.IsNullOrEmpty(updateRequest.Name))
                {
                    return null;
                }

                return updateRequest;
            }
        }

        /// <summary>
        /// Returns an empty collection rather than null when no request is present.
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
        /// Evaluated on every property access through AsUpdateRequest; the result is null when the
        /// operation has no request.
        /// </summary>
        private Torritix.QuickConnect.ServiceModel.UpdateRequest Request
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
