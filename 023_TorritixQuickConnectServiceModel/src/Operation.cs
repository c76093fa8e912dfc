/*
 * Exposes internal sync operations as public, read-only objects. QcOperation forwards the source
 * and target fields of the wrapped IOperation. Each subclass checks the operation type in its
 * constructor and offers typed views of the request. In QcDeprovisionOperation, every view
 * re-reads the request, converted to a deprovision request, and returns it only when the relevant
 * part is filled in; otherwise it returns null. UpdatedReferenceAttributes returns an empty
 * collection when there is no request.
 */
using System;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    public abstract class QcOperation
    {
        /// <summary>
        /// Internal, so instances come only from inside this assembly, such as QcOperationFactory.
        /// </summary>
        internal QcOperation(IOperation operation)
        {
            internalOperation = operation;
        }

        private readonly IOperation internalOperation;

        public Guid SourceConnectionId
        {
            get { return internalOperation.SourceConnectionId; }
        }

        public SystemEntry SourceObject
        {
            get { return internalOperation.SourceObject; }
        }

        public Guid TargetConnectionId
        {
            get { return internalOperation.TargetConnectionId; }
        }

        public SystemEntry TargetObject
        {
            get { return internalOperation.TargetObject; }
        }

        /// <summary>
        /// True only when the wrapped object is a SyncHistoryOperation with a non-zero
        /// OriginalOperationId. Every other IOperation implementation reports false.
        /// </summary>
        public bool IsRollback
        {
            get
            {
                var opeartion = internalOperation as SyncHistoryOperation;
                if ((opeartion != null) && (opeartion.OriginalOperationId != 0L))
                {
                    return true;
                }
                return false;
            }
        }
        
        public abstract QcOperationType Type { get; }
        internal IOperation InternalOperation { get { return internalOperation; } }
    }

    public class QcDeprovisionOperation : QcOperation
    {
        internal QcDeprovisionOperation(IOperation deprovisionOperation)
            : base(deprovisionOperation)
        {
            // A mismatched type throws, so the case in QcOperationFactory's switch and this check
            // must stay in agreement.
            if (deprovisionOperation.Type != OperationType.Deprovisioning)
            {
                throw new ArgumentException("Invalid operation type.", "deprovisionOperation");
            }
        }

        public override QcOperationType Type
        {
            get { return QcOperationType.Deprovision; }
        }

        /// <summary>
        /// This view, MoveRequest and RenameRequest all return the same request object when they
        /// return one. For example, a request with two attributes and an empty Name yields this
        /// view non-null and RenameRequest null.
        /// </summary>
        public IModifyAttributesRequest ModifyAttributesRequest
        {
            get
            {
                var deprovisionRequest = Request;

                if ((deprovisionRequest == null) || (deprovisionRequest.Attributes.Count == 0))
                {
                    return null;
                }

                return deprovisionRequest;
            }
        }

        public IMoveRequest MoveRequest
        {
            get
            {
                var deprovisionRequest = Request;

                if ((deprovisionRequest == null) || String.IsNullOrEmpty(deprovisionRequest.ParentPath))
                {
                    return null;
                }

                return deprovisionRequest;
            }
        }

        public IRenameRequest RenameRequest
        {
            get
            {
                var deprovisionRequest = Request;

                if ((deprovisionRequest == null) || String.IsNullOrEmpty(deprovisionRequest.Name))
                {
                    return null;
                }

                return deprovisionRequest;
            }
        }

        /// <summary>
        /// Returns an empty collection rather than null when there is no request, so callers can
        /// iterate without checking.
        /// </summary>
        public QcAttributeNameCollection UpdatedReferenceAttributes
        {
            get
            {
                var deprovisionRequest = Request;
                if (deprovisionRequest == null)
                {
                    return new QcAttributeNameCollection();
                }

                return deprovisionRequest.UpdatedRefAttributes;
            }
        }

        /// <summary>
        /// Evaluated on every access, so each public property converts the request separately. The
        /// result is null when the operation carries no request.
        /// </summary>
        private Torritix.QuickConnect.ServiceModel.Internal.DeprovisionRequest Request
        {
            get
            {
                if (InternalOperation.OperationRequest == null)
                {
                    return null;
                }
                return InternalOperation.OperationRequest.AsDeprovisionRequest();
            }
        }
    }
}
