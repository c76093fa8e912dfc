using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ExecutionStorage
{
    /// <summary>
    /// Defines operation related to workflow step
    /// </summary>
    public interface IWorkflowStepOperations
    {
        /// <summary>
        /// Gets operations to save into them
        /// </summary>
        /// <returns></returns>
        IEnumerable<TestModeOperation> GetOperationBlanks();

        /// <summary>
        /// Save operations
        /// </summary>
        /// <param name="operations"></param>
        void SaveOperations(IEnumerable<IOperation> operations);

        /// <summary>
        /// Save reference attribute operation values
        /// </summary>
        /// <param name="rootOperation">Operation to save values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="values">Operation values</param>
        void SaveReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        /// <summary>
        /// Save back sync reference attribute operation values
        /// </summary>
        /// <param name="rootOperation">Operation to save values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="values">Operation values</param>
        void SaveBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        /// <summary>
        /// Save nested operations
        /// </summary>
        /// <param name="parentOperation"></param>
        /// <param name="cookie"></param>
        /// <param name="values"></param>
        void SaveNestedOperations(IOperation parentOperation, string cookie, IEnumerable<IOperation> values);

        #region Data retrieval
        
        /// <summary>
        /// Gets count of all operations
        /// </summary>
        /// <returns></returns>
        int GetOperationsCount();

        /// <summary>
        /// Gets total count of reference attribute operation values
        /// </summary>
        /// <param name="rootOperation">Operation to get count for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <returns></returns>
        int GetReferenceOperationValuesCount(IOperation rootOperation, string refAttrName);

        /// <summary>
        /// Gets count of reference attribute operation values with specified operation
        /// </summary>
        /// <param name="rootOperation">Operation to get count for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation in operation values</param>
        /// <returns></returns>
        int GetReferenceOperationValuesCount(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation);

        /// <summary>
        /// Gets total count of back sync reference attribute operation values
        /// </summary>
        /// <param name="rootOperation"></param>
        /// <param name="refAttrName"></param>
        /// <returns></returns>
        int GetBackSyncReferenceOperationValuesCount(IOperation rootOperation, string refAttrName);

        /// <summary>
        /// Gets count of back sync reference attribute operation values with specified operation
        /// </summary>
        /// <param name="rootOperation">Operation to get count for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation in operation values</param>
        /// <returns></returns>
        int GetBackSyncReferenceOperationValuesCount(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation);

        /// <summary>
        /// Gets all operations
        /// </summary>
        /// <returns></returns>
        IEnumerable<IOperation> GetOperations();

        /// <summary>
        /// Get reference attribute operation values
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <returns></returns>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName);

        /// <summary>
        /// Gets back sync reference attribute operation values
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <returns></returns>
        IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName);

        /// <summary>
        /// Gets reference attribute operation values with specified operation
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName,
            QcAttributeOperation attributeOperation);

        /// <summary>
        /// Gets back sync reference attribute operation values with specified operation
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation</param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName,
            QcAttributeOperation attributeOperation);

        /// <summary>
        /// Gets reference attribute values for source objects that are not mapped
        /// </summary>
        /// <param name="rootEntry"></param>
        /// <param name="refAttrName"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetSourceReferenceAttributeValuesNotMapped(SystemEntry rootEntry, string refAttrName,
           PropertyFilter[] filters);

        /// <summary>
        /// Gets all operations with filters applied
        /// </summary>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IOperation> GetOperations(OperationPropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get reference attribute operation values with filters applied
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName,
           PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets back sync reference attribute operation values with filters applied
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName,
           PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets reference attribute operation values with specified operation with filters applied
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation</param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName,
           QcAttributeOperation attributeOperation, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Gets back sync reference attribute operation values with specified operation with filters applied
        /// </summary>
        /// <param name="rootOperation">Operation to get values for</param>
        /// <param name="refAttrName">Reference attribute name</param>
        /// <param name="attributeOperation">Attribute operation</param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName,
           QcAttributeOperation attributeOperation, PropertyFilter[] filters, int topNumber);

        /// <summary>
        /// Get nested operations by parent operation
        /// </summary>
        /// <param name="parentOperation">Parent operation</param>
        /// <param name="cookie">Cookie are used to sort nested oerations</param>
        /// <param name="filters"></param>
        /// <param name="topNumber"></param>
        /// <returns></returns>
        IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie, OperationPropertyFilter[] filters,
            int topNumber = -1);

        /// <summary>
        /// Get nested operations by parent operation
        /// </summary>
        /// <param name="parentOperation">Parent operation</param>
        /// <param name="cookie">Cookie are used to sort nested oerations</param>
        /// <returns></returns>
        IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie);
        #endregion

    }
}
