/*
 * Stores computed reference values and nested operations on an operation, through the
 * IOperationDetailsKeeper interface. Each method casts the operation to SingleObjectOperation,
 * throws InvalidOperationException when the cast fails, and otherwise forwards the call unchanged.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.Server.Calculators;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class SingleObjectOperationDetailsKeeper : IOperationDetailsKeeper
    {
        /// <summary>
        /// Holds no state, so one shared instance serves all callers.
        /// </summary>
        public static readonly SingleObjectOperationDetailsKeeper Instance = new SingleObjectOperationDetailsKeeper();

        public void KeepReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            var op = rootOperation as SingleObjectOperation;
            // Any other IOperation implementation is rejected, because only SingleObjectOperation
            // has the storage these calls write to.
            if (op == null)
                throw new InvalidOperationException();
            op.KeepReferenceOperationValues(refAttrName, values);
        }

        public void KeepBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            var op = rootOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            op.KeepBackSyncReferenceOperationValues(refAttrName, values);
        }

        public void KeepNestedOperations(IOperation parentOperation, string cookie, IEnumerable<IOperation> nestedOperations)
        {
            var op = parentOperation as SingleObjectOperation;
            if (op == null)
                throw new InvalidOperationException();
            op.KeepNestedOperations(cookie, nestedOperations);
        }
    }
}
