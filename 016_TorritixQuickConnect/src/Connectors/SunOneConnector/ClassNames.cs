/*
 * String constants for the four LDAP object class names that SunOne connector code refers to.
 */
namespace Torritix.QuickConnect.Connectors.SunOneConnector
{
    internal static class ClassNames
    {
        public const string groupOfNames = "groupOfNames";
        public const string groupOfUniqueNames = "groupOfUniqueNames";
        public const string inetOrgPerson = "inetOrgPerson";
        public const string organizationalUnit = "organizationalUnit";
    }
}
