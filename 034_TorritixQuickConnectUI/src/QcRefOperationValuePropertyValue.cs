/*
 * Marks a request attribute as a reference value by holding the request's operation instead of any
 * attribute values. Text and count stay at the base null and zero.
 */
namespace Torritix.QuickConnect.UI
{
    #region Using directives.

    using Torritix.QuickConnect.ServiceModel.Internal;

    #endregion

    public class QcRefOperationValuePropertyValue : QcPropertyValue
    {
        private readonly IOperation rootOperation;

        public QcRefOperationValuePropertyValue(IOperation rootOperation)
        {
            this.rootOperation = rootOperation;
        }

        public override bool IsReferenceAttributeValue
        {
            get { return true; }
        }

        public IOperation RootOperation
        {
            get { return rootOperation; }
        }
    }
}
