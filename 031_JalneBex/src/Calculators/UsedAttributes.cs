/*
 * Holds the two results of a used-attribute calculation: schema entries for the attributes found,
 * and the attribute names chosen for import. Only the constructor assigns them.
 */
using JalneBex.Common.Schema;
using JalneBex.ConnectorModel;

namespace JalneBex.Calculators
{
    public class UsedAttributes
    {
        public UsedAttributes(AttributeSchemaCollection usedAttributes, QcAttributeNameCollection attributesForImport)
        {
            UsedAttributesSchema = usedAttributes;
            AttributesForImport = attributesForImport;
        }

        public AttributeSchemaCollection UsedAttributesSchema { get; private set; }
        public QcAttributeNameCollection AttributesForImport { get; private set; }
    }
}
