/*
 * Holds two collections side by side: the schema of the attributes in use and the names of the
 * attributes chosen for import. Only the constructor sets them, because the setters are private.
 */
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;

namespace Torritix.QuickConnect.Calculators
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
