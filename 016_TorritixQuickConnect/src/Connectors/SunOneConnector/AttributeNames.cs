/*
 * Collects the attribute names used by SunOne connector code as string constants, so callers refer
 * to them by member name instead of repeating literals. The two password constants carry a fixed
 * suffix, so newPassword's value differs from userPassword's.
 */
namespace Torritix.QuickConnect.Connectors.SunOneConnector
{
    internal static class AttributeNames
    {
        public const string cn = "cn";

        public const string entryDn = "entryDn";
        public const string entryId = "entryId";

        public const string namingContexts = "namingContexts";
        public const string newPassword = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";

        public const string nsUniqueId = "nsUniqueId";

        public const string objectCategory = "objectCategory";
        public const string objectClass = "objectClass";

        public const string oldPassword = "oldPassword_C582DC29-4195-47a1-9753-074AA70F7B6F";
        public const string ou = "ou";
        public const string pwdLastSet = "pwdLastSet";

        public const string uid = "uid";
        public const string userAccountControl = "userAccountControl";
        public const string userPassword = "userPassword";
    }
}
