/*
 * Extends the base class schema definition with a growable list of attribute definitions that
 * callers fill in through the Attributes property; the constructor argument only pre-sizes that
 * list.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase
{
    class AdClassSchemaDefinition : ClassSchemaDefinition
    {
        readonly IList<AttributeSchemaDefinition> attributes;

        public AdClassSchemaDefinition() : this(0) { }
        public AdClassSchemaDefinition(int attributesCountCapacity)
        {
            attributes = new List<AttributeSchemaDefinition>(attributesCountCapacity);
        }

        public IList<AttributeSchemaDefinition> Attributes
        {
            get { return attributes; }
        }
    }
}
