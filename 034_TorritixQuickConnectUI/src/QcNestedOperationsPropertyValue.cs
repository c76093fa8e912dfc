/*
 * Pairs a request operation with the nested-operations descriptor whose cookie matched a property
 * name. It carries no values, so FirstValue and ValuesCount keep the base null and zero.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    using Torritix.QuickConnect.ServiceModel;
    using Torritix.QuickConnect.ServiceModel.Internal;

    #endregion

    public class QcNestedOperationsPropertyValue : QcPropertyValue
    {
        private readonly IOperation rootOperation;
        private readonly NestedOperationsDescriptor nestedOperationsDescriptor;

        public QcNestedOperationsPropertyValue(
            IOperation rootOperation,
            NestedOperationsDescriptor nestedOperationsDescriptor)
        {
            this.rootOperation = rootOperation;
            this.nestedOperationsDescriptor = nestedOperationsDescriptor;
        }

        /// <summary>
        /// Both this flag and IsNestedOperations are true. QcRefOperationValuePropertyValue also
        /// holds an operation, but it reports only this flag.
        /// </summary>
        public override bool IsReferenceAttributeValue
        {
            get { return true; }
        }

        public override bool IsNestedOperations
        {
            get { return true; }
        }

        public IOperation RootOperation
        {
            get { return rootOperation; }
        }

        public NestedOperationsDescriptor Descriptor
        {
            get { return nestedOperationsDescriptor; }
        }
    }
}
