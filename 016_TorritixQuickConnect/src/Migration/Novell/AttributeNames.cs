/*
 * Holds attribute, schema and password field names used by Novell migration code as string
 * constants. Besides the names also found in the SunOne lists, it adds attributeTypes,
 * objectClasses and subschemaSubentry. Its password constants carry the same suffix as the SunOne
 * ones, so their values are identical across these classes.
 */
namespace Torritix.QuickConnect.Migration.Novell
{
    internal static class AttributeNames
    {
        public const string attributeTypes = "attributeTypes";
        public const string cn = "cn";

        public const string entryDn = "entryDn";
        public const string entryId = "entryId";

        public const string namingContexts = "namingContexts";
        public const string newPassword = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";

        public const string nsUniqueId = "nsUniqueId";

        public const string objectCategory = "objectCategory";

        public const string objectClass = "objectClass";

        public const string objectClasses = "objectClasses";

        public const string oldPassword = "oldPassword_C582DC29-4195-47a1-9753-074AA70F7B6F";

        public const string ou = "ou";
        public const string pwdLastSet = "pwdLastSet";
        public const string uid = "uid";
        public const string userAccountControl = "userAccountControl";

        public const string userPassword = "userPassword";
        public const string subschemaSubentry = "subschemaSubentry";
    }
}
