/*
 * Records details of a root operation. Reference values for a named attribute are kept separately
 * for forward sync and back-sync, and nested operations are grouped under a cookie string.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Calculators
{
    public interface IOperationDetailsKeeper
    {
        void KeepReferenceOperationValues(
            IOperation rootOperation, 
            string refAttrName,
            IEnumerable<IRefAttributeOperationValue> values);

        void KeepBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            IEnumerable<IRefAttributeOperationValue> values);

        void KeepNestedOperations(IOperation parentOperation, 
            string cookie, 
            IEnumerable<IOperation> nestedOperations);
    }
}
