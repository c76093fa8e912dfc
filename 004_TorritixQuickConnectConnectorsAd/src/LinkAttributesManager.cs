namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The schema's linked attributes, found by LDAP name or by link ID (forward links are even,
    /// their back links the next odd number).
    /// </summary>
    internal class LinkAttributesManager
    {
        private readonly Dictionary<string, AdAttributeSchemaDefinition> byName = new Dictionary<string, AdAttributeSchemaDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, AdAttributeSchemaDefinition> byLinkId = new Dictionary<int, AdAttributeSchemaDefinition>();

        public void SetAttributes(IEnumerable<AdAttributeSchemaDefinition> attributes)
        {
            byName.Clear();
            byLinkId.Clear();
            foreach (var attribute in attributes)
            {
                byName[attribute.GenericDefinition.Name] = attribute;
                if (attribute.LinkId.HasValue) byLinkId[attribute.LinkId.Value] = attribute;
            }
        }

        public AdAttributeSchemaDefinition GetLinkAttribute(string name)
        {
            AdAttributeSchemaDefinition result;
            return byName.TryGetValue(name, out result) ? result : null;
        }

        public AdAttributeSchemaDefinition GetLinkAttribute(int linkId)
        {
            AdAttributeSchemaDefinition result;
            return byLinkId.TryGetValue(linkId, out result) ? result : null;
        }
    }
}
