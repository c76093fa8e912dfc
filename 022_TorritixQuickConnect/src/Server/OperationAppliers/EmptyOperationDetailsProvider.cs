/*
 * Provides an IOperationDetailsProvider whose every query, for reference values, back-sync
 * reference values or nested operations, ignores its arguments and returns the shared
 * EmptyArray<T>.Instance for its element type.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;


namespace Torritix.QuickConnect.Server.OperationAppliers{
    public class EmptyOperationDetailsProvider : IOperationDetailsProvider{
        #region Class members

        /// <summary>
        /// The class keeps no fields, so this one shared object can serve every caller that needs a
        /// provider with nothing to report.
        /// </summary>
        public static readonly IOperationDetailsProvider Instance = new EmptyOperationDetailsProvider();

        #endregion

        #region IOperationDetailsProvider Members

        /// <summary>
        /// Each query comes in two overloads, with and without a QcAttributeOperation argument, and
        /// each overload returns the same empty value.
        /// </summary>
        public IEnumerable<SystemEntry> GetReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation){
            return EmptyArray<SystemEntry>.Instance;
        }

        public IEnumerable<IRefAttributeOperationValue> GetReferenceOperationValues(IOperation rootOperation, string refAttrName){
            return EmptyArray<IRefAttributeOperationValue>.Instance;
        }

        public IEnumerable<SystemEntry> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName, QcAttributeOperation attributeOperation){
            return EmptyArray<SystemEntry>.Instance;
        }

        public IEnumerable<IRefAttributeOperationValue> GetBackSyncReferenceOperationValues(IOperation rootOperation, string refAttrName){
            return EmptyArray<IRefAttributeOperationValue>.Instance;
        }

        public IEnumerable<IOperation> GetNestedOperations(IOperation parentOperation, string cookie){
            return EmptyArray<IOperation>.Instance;
        }

        #endregion
    }

}
