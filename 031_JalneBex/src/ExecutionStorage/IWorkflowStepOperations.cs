/*
 * Declares the operations of one workflow step run. Operation blanks are read and built operations
 * are saved. Reference attribute values are saved and queried per root operation and reference
 * attribute name. Queries return counts or enumerations and can be narrowed by a
 * QcAttributeOperation, property filters and a topNumber cap.
 */
using System.Collections.Generic;
using JalneBex.ServiceModel;
using JalneBex.ConnectorModel;
using JalneBex.Common.Operations;

namespace JalneBex.ExecutionStorage
{
    /// <summary>
    /// Provides access to the execution session operations.
    /// </summary>
    public interface IWorkflowStepOperations
    {
        IEnumerable<ITestModeOperationBlank> GetOperationBlanks();

        void SaveOperations(IEnumerable<IOperation> operations);

        void SaveReferenceOperationValues(
            IOperation rootOperation, string refAttrName, IEnumerable<IRefAttributeOperationValue> values);

        int GetOperationsCount();

        int GetReferenceOperationValuesCount(IOperation rootOperation, string refAttrName);

        int GetReferenceOperationValuesCount(
            IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation);

        IEnumerable<IOperation> GetOperations();

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName);

        /// <summary>
        /// With an attribute operation given, values come back as system entries rather than
        /// IRefAttributeOperationValue items.
        /// </summary>
        IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, 
            QcAttributeOperation attributeOperation);

        /// <summary>
        /// Operations are filtered with OperationPropertyFilter, unlike the PropertyFilter used for
        /// references.
        /// </summary>
        IEnumerable<IOperation> GetOperations(OperationPropertyFilter[] filters, int topNumber);

        IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, PropertyFilter[] filters, int topNumber);

        IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation,
            PropertyFilter[] filters, int topNumber);
    }
}
