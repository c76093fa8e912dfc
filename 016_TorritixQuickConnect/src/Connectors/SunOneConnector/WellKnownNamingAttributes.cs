/*
 * Builds a fixed table pairing four LDAP object classes with the attribute that names their
 * entries: cn for both group classes, uid for inetOrgPerson and ou for organizationalUnit. The
 * static constructor fills the table once.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.Connectors.GenericLDAPConnector;

namespace Torritix.QuickConnect.Connectors.SunOneConnector
{
    internal static class WellKnownNamingAttributes
    {
        private static readonly List<NamingAttributeConfiguration> namingAttributes;

        static WellKnownNamingAttributes()
        {
            namingAttributes = new List<NamingAttributeConfiguration>();
            namingAttributes.Add(new NamingAttributeConfiguration { ObjectType = "groupOfNames", AttributeName = "cn" });
            namingAttributes.Add(new NamingAttributeConfiguration { ObjectType = "groupOfUniqueNames", AttributeName = "cn" });
            namingAttributes.Add(new NamingAttributeConfiguration { ObjectType = "inetOrgPerson", AttributeName = "uid" });
            namingAttributes.Add(new NamingAttributeConfiguration { ObjectType = "organizationalUnit", AttributeName = "ou" });
        }

        /// <summary>
        /// Returns the shared list itself, so an entry that any caller adds or removes is seen by
        /// every later caller.
        /// </summary>
        public static IList<NamingAttributeConfiguration> NamingAttributes
        {
            get { return namingAttributes; }
        }
    }
}
