/*
 * Reads back the reference values and nested operations that the details keeper stored on an
 * operation. It serves them through the IOperationDetailsProvider interface. Each method casts the
 * operation to SingleObjectOperation, throws InvalidOperationException for any other type, and
 * delegates the call. Missing names or cookies produce empty sequences, as SingleObjectOperation's
 * own lookups return.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Server.OperationAppliers;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class SingleObjectOperationDetailsProvider : IOperationDetailsProvider
    {
        /// <summary>
        /// Typed as the interface and stateless, so callers share this one instance.
        /// </summary>
        public static readonly IOperationDetailsProvider Instance = new SingleObjectOperationDetailsProvider();

        public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
        {
            var op = rootOperation as SingleObjectOperation;
            // Only SingleObjectOperation carries these stored values, so any other operation type
            // is rejected here.
            if(op == null)
                throw new InvalidOperationException();
            return op.GetReferenceOperationValues(refAttrName, attributeOperation);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName)
        {
            var op = rootOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            return op.GetReferenceOperationValues(refAttrName);
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation)
        {
            var op = rootOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            return op.GetBackSyncReferenceOperationValues(refAttrName, attributeOperation);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName)
        {
            var op = rootOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            return op.GetBackSyncReferenceOperationValues(refAttrName);
        }

        /// <summary>
        /// Returns the operations stored under the cookie by KeepNestedOperations, or an empty
        /// sequence if none were stored.
        /// </summary>
        public IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie)
        {
            var op = parentOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            return op.GetNestedOperations(cookie);
        }
    }
}
