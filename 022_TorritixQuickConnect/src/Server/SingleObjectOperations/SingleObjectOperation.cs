/*
 * Holds the details computed for one object's synchronization operation: reference attribute
 * values for the forward direction, values for the back-sync direction, and nested operations
 * grouped by a cookie string. The details keeper stores values through the Keep methods, and the
 * details provider reads them back through the Get methods. Lookups for a name or cookie that was
 * never stored return an empty sequence instead of failing. All three maps use case-insensitive
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.Server.SingleObjectOperations
{
    public class SingleObjectOperation : OperationBase, IOperation
    {
        /// <summary>
        /// Maps a reference attribute name to the per-value operations computed for the forward
        /// direction.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<IRefAttributeOperationValue>> refValues = new Dictionary<string, IEnumerable<IRefAttributeOperationValue>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Same shape as refValues, but filled only with the back-sync direction results.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<IRefAttributeOperationValue>> backSyncRefValues = new Dictionary<string, IEnumerable<IRefAttributeOperationValue>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keyed by a caller-supplied cookie. Each entry is the group of operations stored under
        /// that cookie by the parent operation.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<IOperation>> nestedOperations = new Dictionary<string, IEnumerable<IOperation>>(StringComparer.OrdinalIgnoreCase);

        public void KeepReferenceOperationValues(string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            // ToArray snapshots the input, so later enumeration does not re-run a lazy source.
            // Storing again under the same name, in any letter case, replaces the earlier values.
            refValues[refAttrName] = values.ToArray();
        }

        public void KeepBackSyncReferenceOperationValues(string refAttrName, IEnumerable<IRefAttributeOperationValue> values)
        {
            backSyncRefValues[refAttrName] = values.ToArray();
        }

        public void KeepNestedOperations(string cookie, IEnumerable<IOperation> values)
        {
            nestedOperations[cookie] = values.ToArray();
        }

        public IEnumerable<SystemEntry> GetReferenceOperationValues(string refAttrName, QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValues(refValues, refAttrName, attributeOperation);
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(string refAttrName)
        {
            return GetReferenceOperationValues(refValues, refAttrName);
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(string refAttrName, QcAttributeOperation attributeOperation)
        {
            return GetReferenceOperationValues(backSyncRefValues, refAttrName, attributeOperation);
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(string refAttrName)
        {
            return GetReferenceOperationValues(backSyncRefValues, refAttrName);
        }

        public IEnumerable<IOperation> GetNestedOperations(string cookie)
        {
            IEnumerable<IOperation> values;
            // An unknown cookie yields an empty sequence rather than null, so callers can
            // enumerate without checking.
            if(!nestedOperations.TryGetValue(cookie, out values))
                return EmptyArray<IOperation>.Instance;
            return values;
        }

        /// <summary>
        /// Returns only the referenced entries whose AttributeOperation equals the requested one.
        /// For example, with stored values [add A, remove B, add C] and an add request, it yields A
        /// and C. The filter is lazy and runs each time the result is enumerated.
        /// </summary>
        private static IEnumerable<SystemEntry> GetReferenceOperationValues(IDictionary<string, IEnumerable<IRefAttributeOperationValue>> refValues, string refAttrName, QcAttributeOperation attributeOperation)
        {
            IEnumerable<IRefAttributeOperationValue> values;
            if (refValues.TryGetValue(refAttrName, out values))
                return values.Where(refValue => refValue.AttributeOperation == attributeOperation).Select(refValue => refValue.ValueSystemEntry);
            return EmptyArray<SystemEntry>.Instance;
        }

        /// <summary>
        /// Returns the stored values for the name as they are, or an empty sequence when nothing
        /// was stored under it.
        /// </summary>
        private static IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IDictionary<string, IEnumerable<IRefAttributeOperationValue>> refValues, string refAttrName)
        {
            IEnumerable<IRefAttributeOperationValue> values;
            if (refValues.TryGetValue(refAttrName, out values))
                return values;
            return EmptyArray<IRefAttributeOperationValue>.Instance;
        }
    }
}
