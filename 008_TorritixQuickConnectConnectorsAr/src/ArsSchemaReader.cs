namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Linq;

    using Torritix.QuickConnect.AdsiHelpers;

    /// <summary>
    /// An attribute of the directory schema as the reference strategy needs it: its LDAP name and,
    /// for linked attributes, its linkID (forward links odd... even IDs are back links).
    /// </summary>
    internal class ArsAttributeSchemaDefinition
    {
        public ArsAttributeSchemaDefinition(string name, int? linkId)
        {
            this.Name = name;
            this.LinkId = linkId;
        }

        public string Name { get; private set; }

        public int? LinkId { get; private set; }
    }

    /// <summary>
    /// Linked attributes of the schema, found by LDAP name or by linkID.
    /// </summary>
    internal class LinkAttributesManager
    {
        private readonly Dictionary<string, ArsAttributeSchemaDefinition> byName =
            new Dictionary<string, ArsAttributeSchemaDefinition>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<int, ArsAttributeSchemaDefinition> byLinkId = new Dictionary<int, ArsAttributeSchemaDefinition>();

        public void SetAttributes(IEnumerable<ArsAttributeSchemaDefinition> attributes)
        {
            this.byName.Clear();
            this.byLinkId.Clear();
            foreach (var attribute in attributes.Where(a => a.LinkId.HasValue))
            {
                this.byName[attribute.Name] = attribute;
                this.byLinkId[attribute.LinkId.Value] = attribute;
            }
        }

        public ArsAttributeSchemaDefinition GetLinkAttribute(string name)
        {
            ArsAttributeSchemaDefinition attribute;
            return this.byName.TryGetValue(name, out attribute) ? attribute : null;
        }

        public ArsAttributeSchemaDefinition GetLinkAttribute(int linkId)
        {
            ArsAttributeSchemaDefinition attribute;
            return this.byLinkId.TryGetValue(linkId, out attribute) ? attribute : null;
        }
    }

    /// <summary>
    /// Reads the attributeSchema objects of the schema naming context.
    /// </summary>
    internal class ArsSchemaReader : ISchemaReader
    {
        private readonly BindingInfo bindingInfo;

        public ArsSchemaReader(BindingInfo bindingInfo)
        {
            this.bindingInfo = bindingInfo;
        }

        public IList<ArsAttributeSchemaDefinition> GetAttributes()
        {
            return this.Read("(objectClass=attributeSchema)");
        }

        public IList<ArsAttributeSchemaDefinition> GetLinkAttributes()
        {
            return this.Read("(&(objectClass=attributeSchema)(linkID=*))");
        }

        private IList<ArsAttributeSchemaDefinition> Read(string filter)
        {
            var result = new List<ArsAttributeSchemaDefinition>();
            var native = NativeOperations.Current;
            string schemaDn = native.GetSchemaConfigurationNamingContext(this.bindingInfo);
            using (IAdsiProviderEntry schema = native.CreateAdsiProviderEntry(this.bindingInfo, schemaDn))
            using (IAdsiSearcher searcher = native.CreateAdsiSearcher(
                schema, filter, new[] { AttributeNames.ldapDisplayName, AttributeNames.linkID, AttributeNames.isDefunct }, SearchScope.OneLevel))
            using (IAdsiSearchResults results = searcher.FindAll())
            {
                foreach (IAdsiSearchResult item in results)
                {
                    var defunct = item.GetPropertyValues(AttributeNames.isDefunct);
                    if (defunct != null && defunct.Cast<object>().Any(v => Convert.ToBoolean(v)))
                    {
                        continue;
                    }

                    var names = item.GetPropertyValues(AttributeNames.ldapDisplayName);
                    var links = item.GetPropertyValues(AttributeNames.linkID);
                    string name = names == null ? null : names.Cast<object>().Select(v => v.ToString()).FirstOrDefault();
                    object link = links == null ? null : links.Cast<object>().FirstOrDefault();
                    if (name != null)
                    {
                        result.Add(new ArsAttributeSchemaDefinition(name, link == null ? null : Convert.ToInt32(link)));
                    }
                }
            }

            return result;
        }
    }
}
