using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Provides access to identity management data.
    /// </summary>
    public class QcReferenceAttributeOperation
    {
        private readonly IRefAttributeOperationValue internalOperation;

        internal QcReferenceAttributeOperation(IRefAttributeOperationValue operation)
        {
            this.internalOperation = operation;
        }

        /// <summary>
        /// Gets referenced object by value
        /// </summary>
        public SystemEntry Value
        {
            // Reads through to the wrapped operation each time, so nothing is cached here.
            get { return this.internalOperation.ValueSystemEntry; }
        }

        /// <summary>
        /// Gets reference to object operation
        /// </summary>
        public QcAttributeOperation Operation
        {
            // Returns the wrapped attribute operation as is, not a copy.
            get { return this.internalOperation.AttributeOperation; }
        }
    }
}
