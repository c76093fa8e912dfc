namespace Torritix.QuickConnect.Connectors.AdConnector
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.Connectors.ArsConnector;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Reads attribute definitions from the schema naming context of the bound directory.
    /// </summary>
    internal class AdSchemaReader
    {
        private readonly BindingInfo bindingInfo;

        public AdSchemaReader(BindingInfo bindingInfo)
        {
            this.bindingInfo = bindingInfo;
        }

        /// <summary>
        /// The attributes that carry a linkID (forward and back links).
        /// </summary>
        public IList<AdAttributeSchemaDefinition> GetLinkAttributes()
        {
            var result = new List<AdAttributeSchemaDefinition>();
            var schemaDn = Convert.ToString(Utils.GetRootDseProperty(bindingInfo, "schemaNamingContext"));
            var native = NativeOperations.Current;
            using (var schema = native.CreateAdsiProviderEntry(bindingInfo, schemaDn))
            using (var searcher = native.CreateAdsiSearcher(schema, "(&(objectClass=attributeSchema)(linkID=*))",
                new[] { "lDAPDisplayName", "linkID", "isSingleValued", "adminDisplayName" }, SearchScope.OneLevel))
            using (var found = searcher.FindAll())
            {
                foreach (var res in found)
                {
                    var name = Convert.ToString(AdUtils.GetFirstSearchResultValue(res, "lDAPDisplayName", true));
                    var definition = new AttributeSchemaDefinition
                    {
                        Name = name,
                        DisplayName = Convert.ToString(AdUtils.GetFirstSearchResultValue(res, "adminDisplayName") ?? name),
                        IsObjectReference = true,
                        IsSingleValued = string.Equals(Convert.ToString(AdUtils.GetFirstSearchResultValue(res, "isSingleValued")), "true", StringComparison.OrdinalIgnoreCase),
                        Type = QcAttributeType.ObjectReference
                    };
                    result.Add(new AdAttributeSchemaDefinition(definition, Convert.ToInt32(AdUtils.GetFirstSearchResultValue(res, "linkID", true))));
                }
            }
            return result;
        }
    }
}
