/*
 * Reads back details of a root operation: reference values for a named attribute, either forward
 * or back-sync, and nested operations selected by cookie. Its signatures mirror those of
 * IOperationDetailsKeeper.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.OperationAppliers
{
    public interface IOperationDetailsProvider
    {
        /// <summary>
        /// Overloads that take an attribute operation return the referenced entries themselves
        /// rather than the full operation values.
        /// </summary>
        IEnumerable<SystemEntry> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation);

        IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName,
            QcAttributeOperation attributeOperation);

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName);

        IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(
            IOperation rootOperation,
            string refAttrName);

        IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie);
    }
}
