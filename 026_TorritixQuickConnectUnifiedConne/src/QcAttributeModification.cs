/*
 * Extends QcAttribute with the QcAttributeOperation to apply. Values go through QcAttribute's
 * untyped conversion, and the operation is only stored and exposed.
 */
using System.Collections;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
    public class QcAttributeModification : QcAttribute
    {
        private readonly QcAttributeOperation operation;

        public QcAttributeModification(string name, QcAttributeType type, ICollection values, QcAttributeOperation operation)
            : base(name, type, values)
        {
            this.operation = operation;
        }

        /// <summary>
        /// Passes secure and encrypted on, so encrypted values must be byte arrays with the String
        /// type.
        /// </summary>
        public QcAttributeModification(string name, QcAttributeType type, ICollection values, QcAttributeOperation operation, bool secure, bool encrypted)
            : base(name, type, values, secure, encrypted)
        {
            this.operation = operation;
        }

        public QcAttributeOperation Operation
        {
            get { return this.operation; }
        }
    }
}
