/*
 * Extends the class schema definition with a list of attribute definitions. The list is created
 * once per instance and returned by reference, so callers fill it in place.
 */
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Connectors.AdsiConnector
{
    internal class AdsiClassSchemaDefinition : ClassSchemaDefinition
    {
        private readonly IList<AttributeSchemaDefinition> attributes;

        public AdsiClassSchemaDefinition()
               : this(0)
        { /* do nothing */ }

        /// <summary>
        /// The capacity only presizes the list and does not limit how many attributes can be added.
        /// </summary>
        public AdsiClassSchemaDefinition(int attributesCountCapacity)
        {
            this.attributes = new List<AttributeSchemaDefinition>(attributesCountCapacity);
        }

        public IList<AttributeSchemaDefinition> Attributes { get { return this.attributes; } }
    }
}
