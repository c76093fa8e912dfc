namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices;
    using System.Globalization;
    using System.Linq;

    using Interop.ArsAdsi;

    using Torritix.QuickConnect.AdsiHelpers;
    using Torritix.QuickConnect.AdsiHelpers.Extensions;
    using Torritix.QuickConnect.Connectors.AdsiConnector;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ControlsStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ModificationObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.MoveObjectStrategies;
    using Torritix.QuickConnect.Connectors.AdsiConnector.ObjectCreationStrategies;
    using Torritix.QuickConnect.UnifiedConnectorModel;

    /// <summary>
    /// Sends the client's host, locale and version with every change, as the management service's
    /// request controls (edsvaClientHost, edsvaClientLocale, edsvaClientVersion).
    /// </summary>
    internal class ControlsStrategy : IControlsStrategy
    {
        public void ApplyControls(DirectoryEntry dirEntry)
        {
            IEDM edm = dirEntry.GetEdmObject();
            edm.set_Control(AttributeNames.edsvaClientHost, false, Environment.MachineName);
            edm.set_Control(AttributeNames.edsvaClientLocale, false, CultureInfo.CurrentCulture.LCID);
            edm.set_Control(AttributeNames.edsvaClientVersion, false, SolutionWideGlobals.ProductVersionWithBuildAndRevisionNumber);
        }
    }

    /// <summary>
    /// Creates an object as the common strategy does, with the connection's controls applied before the commit.
    /// </summary>
    internal class ArsCommonObjectCreationStrategy : CommonObjectCreationStrategy
    {
        protected readonly IControlsStrategy controlsStrategy;

        public ArsCommonObjectCreationStrategy(IControlsStrategy controlsStrategy)
        {
            this.controlsStrategy = controlsStrategy;
        }

        public override SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            namingAttribute = string.IsNullOrEmpty(namingAttribute) ? DefaultNamingAttribute : namingAttribute;
            string dn = AdParser.BuildDnS(namingAttribute, name, parentPath);

            using (DirectoryEntry parent = AdsiUtility.CreateDirectoryEntry(bindingInfo, parentPath))
            using (DirectoryEntry entry = parent.AddChildEntry(AdParser.BuildRdnS(namingAttribute, name), objectType))
            {
                foreach (QcAttribute attribute in attributes)
                {
                    if (attribute.Values.Count == 0 || string.Equals(attribute.Name, namingAttribute, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    PropertyValueCollection property = entry.Properties[attribute.Name];
                    foreach (object value in attribute.Values)
                    {
                        property.Add(value);
                    }
                }

                this.controlsStrategy.ApplyControls(entry);
                try
                {
                    entry.CommitChanges();
                }
                catch (Exception ex)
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

    /// <summary>
    /// Creates a user: the account settings that the service applies once the account exists
    /// (password, its options, enabling) are written by a second commit after the object is created.
    /// </summary>
    internal class ArsUserCreationStrategy : ArsCommonObjectCreationStrategy
    {
        private static readonly string[] afterCreation =
        {
            AttributeNames.edsaPassword, AttributeNames.edsaPasswordNeverExpires,
            AttributeNames.edsaUserCannotChangePassword, AttributeNames.edsaAccountIsDisabled, AttributeNames.pwdLastSet
        };

        public ArsUserCreationStrategy(IControlsStrategy controlsStrategy)
            : base(controlsStrategy)
        {
        }

        public override SystemEntry CreateObject(BindingInfo bindingInfo, string objectType, string parentPath, string name, QcAttributeCollection attributes, string namingAttribute, QcAttributeNameCollection attributesToLoad)
        {
            var first = new QcAttributeCollection();
            var later = new List<QcAttribute>();
            foreach (QcAttribute attribute in attributes)
            {
                if (afterCreation.Contains(attribute.Name, StringComparer.OrdinalIgnoreCase))
                {
                    later.Add(attribute);
                }
                else
                {
                    first.Add(attribute);
                }
            }

            SystemEntry created = base.CreateObject(bindingInfo, objectType, parentPath, name, first, namingAttribute, attributesToLoad);
            if (later.Count == 0)
            {
                return created;
            }

            using (DirectoryEntry entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, created.Path))
            {
                foreach (QcAttribute attribute in later.Where(a => a.Values.Count > 0))
                {
                    AdsiUtility.SetPropertyValues(entry, attribute.Name, attribute.Values);
                }

                this.controlsStrategy.ApplyControls(entry);
                entry.CommitChanges();
                return Utils.MakeSystemEntryForDirectoryEntry(objectType, created.Path, entry, attributesToLoad);
            }
        }
    }

    /// <summary>
    /// Moves or renames an object as the common strategy does; the controls go with the request.
    /// </summary>
    internal class ArsMoveObjectStrategy : CommonMoveObjectStrategy
    {
        private readonly IControlsStrategy controlsStrategy;

        public ArsMoveObjectStrategy(IControlsStrategy controlsStrategy)
        {
            this.controlsStrategy = controlsStrategy;
        }

        public override SystemEntry MoveObject(BindingInfo bindingInfo, SystemEntry targetObject, string newParentPath, string newName, QcAttributeNameCollection attributesToLoad)
        {
            using (DirectoryEntry entry = AdsiUtility.CreateDirectoryEntry(bindingInfo, targetObject.Path))
            {
                this.controlsStrategy.ApplyControls(entry);
            }

            return base.MoveObject(bindingInfo, targetObject, newParentPath, newName, attributesToLoad);
        }
    }

    /// <summary>
    /// Modifies an object as the common strategy does, with the connection's controls applied before the commit.
    /// </summary>
    internal class ArsCommonObjectModificationStrategy : CommonObjectModificationStrategy
    {
        private readonly IControlsStrategy controlsStrategy;

        public ArsCommonObjectModificationStrategy(IControlsStrategy controlsStrategy)
        {
            this.controlsStrategy = controlsStrategy;
        }

        protected override void CommitChanges(DirectoryEntry obj)
        {
            this.controlsStrategy.ApplyControls(obj);
            base.CommitChanges(obj);
        }
    }

    /// <summary>
    /// Reads the display names of classes and attributes from the displaySpecifier objects of the
    /// configuration naming context (CN=409,CN=DisplaySpecifiers); none where that container is missing.
    /// </summary>
    internal class ArsDisplaySpecifiersStrategy : DisplaySpecifiersStrategy
    {
        public override Dictionary<string, ClassDisplaySpecifiers> GetDisplaySpecifiers(BindingInfo bindingInfo)
        {
            var result = new Dictionary<string, ClassDisplaySpecifiers>(StringComparer.OrdinalIgnoreCase);
            string configuration = Utils.GetConfigurationNamingContext(bindingInfo);
            string container = "CN=409,CN=DisplaySpecifiers," + configuration;
            if (string.IsNullOrEmpty(configuration) || !AdsiUtility.DirectoryEntryExists(bindingInfo, container))
            {
                return result;
            }

            using (DirectoryEntry root = AdsiUtility.CreateDirectoryEntry(bindingInfo, container))
            using (DirectorySearcher searcher = AdsiUtility.CreateDirectorySearcher(
                root, "(objectClass=displaySpecifier)", new[] { "cn", "classDisplayName", "attributeDisplayNames" }, SearchScope.OneLevel))
            using (SearchResultCollection found = searcher.FindAll())
            {
                foreach (SearchResult item in found)
                {
                    // cn is "<class>-Display"
                    string cn = AdsiUtility.GetStringForSearchResultProperty(item, "cn") ?? string.Empty;
                    int dash = cn.LastIndexOf("-Display", StringComparison.OrdinalIgnoreCase);
                    var specifiers = new ClassDisplaySpecifiers { name = dash > 0 ? cn.Substring(0, dash) : cn };
                    specifiers.displayName = AdsiUtility.GetStringForSearchResultProperty(item, "classDisplayName") ?? specifiers.name;
                    if (item.Properties.Contains("attributeDisplayNames"))
                    {
                        // "attribute,Display Name"
                        foreach (object value in item.Properties["attributeDisplayNames"])
                        {
                            string[] pair = value.ToString().Split(new[] { ',' }, 2);
                            if (pair.Length == 2)
                            {
                                specifiers.propertySpecifiers[pair[0]] = pair[1];
                            }
                        }
                    }

                    result[specifiers.name] = specifiers;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Syntaxes that the management service's provider reports beyond the directory's own.
    /// </summary>
    internal static class Syntaxes
    {
        public static readonly IDictionary<string, QcAttributeType> Map =
            new Dictionary<string, QcAttributeType>(StringComparer.OrdinalIgnoreCase)
            {
                { "LargeInteger", QcAttributeType.LargeInteger },
                { "NTSecurityDescriptor", QcAttributeType.Binary },
            };
    }

    internal static class ErrorStrings
    {
        public const string NotConnected = "The connector is not connected.";
        public const string ConnectionFailed = "Can't connect to the management service: {0}";
    }

    internal static class ArsUtils
    {
        /// <summary>
        /// The values of one attribute of the object at dn; null for an empty dn or an attribute the object lacks.
        /// </summary>
        public static T[] ReadAttributeValues<T>(BindingInfo bindingInfo, string dn, string propertyName)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return null;
            }

            using (var providerEntry = NativeOperations.Current.CreateAdsiProviderEntry(bindingInfo, dn))
            {
                providerEntry.RefreshCache(new[] { propertyName });
                return providerEntry.ContainsProperty(propertyName)
                           ? providerEntry.GetPropertyValue(propertyName).Cast<T>().ToArray()
                           : null;
            }
        }
    }
}
