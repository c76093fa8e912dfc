using System.DirectoryServices;
using Torritix.QuickConnect.AdsiHelpers;
using Torritix.QuickConnect.AdsiHelpers.Extensions;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies;

namespace Torritix.QuickConnect.Connectors.AdConnectorBase.ObjectCreationStrategies
{
    /// <summary>
    /// Creates the object as a child of its parent container, writes the given attributes and
    /// commits them in one step.
    /// </summary>
    public class CommonObjectCreationStrategy : IObjectCreationStrategy
    {
        /// <summary>
        /// The naming attribute used when the schema does not tell one.
        /// </summary>
        public const string DefaultNamingAttribute = "cn";

        public virtual SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            namingAttribute = string.IsNullOrEmpty(namingAttribute) ? DefaultNamingAttribute : namingAttribute;

            using (DirectoryEntry parent = AdsiUtility.CreateDirectoryEntry(bindingInfo, parentPath))
            using (DirectoryEntry entry = parent.AddChildEntry(AdParser.BuildRdnS(namingAttribute, name), objectType))
            {
                foreach (QcAttribute attribute in attributes)
                {
                    // The naming value is given by the RDN already
                    if (attribute.Values.Count == 0 ||
                        string.Equals(attribute.Name, namingAttribute, System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    PropertyValueCollection property = entry.Properties[attribute.Name];
                    foreach (object value in attribute.Values)
                    {
                        property.Add(value);
                    }
                }

                string dn = AdParser.BuildDnS(namingAttribute, name, parentPath);

                try
                {
                    entry.CommitChanges();
                }
                catch (System.Exception ex)
                {
                    if (AdsiUtility.DirectoryEntryExists(bindingInfo, dn))
                    {
                        throw new ObjectAlreadyExistException(name, ex);
                    }

                    throw;
                }

                return Utils.MakeSystemEntryForDirectoryEntry(objectType, dn, entry, attributesToLoad);
            }
        }
    }
}
