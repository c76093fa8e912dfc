using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Represents parent object property value. Supports parent and children objects.
    /// </summary>
    public class QcParentObjectPropertyValue : QcPropertyValue
    {
        private readonly SystemEntry parent;

        /// <summary>
        /// Initializes QcParentObjectPropertyValue instance.
        /// </summary>
        /// <param name="parent">System entry that serves as parent for a group of properties. </param>
        public QcParentObjectPropertyValue(SystemEntry parent)
        {
            // Stored with no null check; Parent returns whatever was passed in.
            this.parent = parent;
        }

        /// <summary>
        /// Gets a value indicating whether value of the property represents reference to a system entry object.
        /// </summary>
        /// <value>
        /// Alway returns <c>true</c>
        /// </value>
        public override bool IsReferenceAttributeValue
        {
            // Always true, so QcPropertyView prints this value as "(values...)" instead of its
            // FirstValue, and flags it as an object reference.
            get { return true; }
        }

        /// <summary>
        /// Gets the system entry that serves as parent for a group of properties.
        /// </summary>
        /// <value>
        /// The system entry that serves as parent for a group of properties.
        /// </value>
        public SystemEntry Parent
        {
            get { return parent; }
        }
    }
}
