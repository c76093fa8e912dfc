using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.UI.UICommon
{
    /// <summary>
    /// Labels for schema items that show the technical name beside the display name when the two
    /// differ, and lookups of an attribute by name or by the matching attribute of the other side.
    /// </summary>
    public static class SchemaRepresentationHelper
    {
        /// <summary>
        /// "Last Name (sn)" when the display name differs, else the name alone.
        /// </summary>
        public static string GetAttributeRepresentation(string attributeName, AttributeSchemaDefinition attributeSchema)
        {
            if (attributeSchema != null && !string.IsNullOrEmpty(attributeSchema.DisplayName) && attributeSchema.DisplayName != attributeName)
            {
                return string.Format("{0} ({1})", attributeSchema.DisplayName, attributeName);
            }

            return attributeName;
        }

        public static string GetClassRepresentation(string className, ClassSchemaDefinition classSchema)
        {
            if (classSchema != null && !string.IsNullOrEmpty(classSchema.DisplayName) && classSchema.DisplayName != className)
            {
                return string.Format("{0} ({1})", classSchema.DisplayName, className);
            }

            return className;
        }

        /// <summary>
        /// The attribute with this name (case ignored), or null.
        /// </summary>
        public static AttributeSchemaDefinition GetAttributeSchemaByName(string attributeName, IEnumerable<AttributeSchemaDefinition> attributes)
        {
            if (attributeName == null || attributes == null)
            {
                return null;
            }

            return attributes.FirstOrDefault(a => string.Equals(a.Name, attributeName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The attribute of the other side that matches the given one: same name first, else same
        /// display name; null when none does.
        /// </summary>
        public static AttributeSchemaDefinition GetAttributeSchemaByAnotherSideAttributeSchema(AttributeSchemaDefinition anotherSideAttribute, IEnumerable<AttributeSchemaDefinition> attributes)
        {
            if (anotherSideAttribute == null || attributes == null)
            {
                return null;
            }

            return GetAttributeSchemaByName(anotherSideAttribute.Name, attributes)
                ?? (string.IsNullOrEmpty(anotherSideAttribute.DisplayName) ? null
                    : attributes.FirstOrDefault(a => string.Equals(a.DisplayName, anotherSideAttribute.DisplayName, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
