/*
 * Repeats the four SunOne object class name constants, with the same values, for use by migration
 * code.
 */
namespace Torritix.QuickConnect.Migration.SunOne
{
    internal static class ClassNames
    {
        public const string groupOfNames = "groupOfNames";
        public const string groupOfUniqueNames = "groupOfUniqueNames";
        public const string inetOrgPerson = "inetOrgPerson";
        public const string organizationalUnit = "organizationalUnit";
    }
}
