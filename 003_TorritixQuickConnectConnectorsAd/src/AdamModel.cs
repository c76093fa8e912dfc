/*
 * Defines, as string constants in two static classes, the directory attribute names and object
 * class names the connector uses. AttributeNames supplies the lookup keys that
 * AdamUserCreationStrategy uses to pull six special entries out of the incoming attribute
 * collection. Those six are written through separate steps instead of being copied as given.
 * ClassNames supplies the object class keys of the naming-attribute map.
 */
namespace Torritix.QuickConnect.Connectors.AdamConnector
{
    /// <summary>
    /// These strings are the exact keys used to look up attributes in the creation strategy, so
    /// editing one changes which incoming attribute gets special handling.
    /// </summary>
    internal static class AttributeNames
    {
        public const string cannotChangePassword = "cagsmvYlvumcAfcbhtoo_P318DW55-3187-85s4-6095-694BC71V0O8P";
        public const string changePasswordAtNextLogon = "chafvhRbydnykmCmEkceTegyh_D004QP75-4261-56g1-6104-390UR05T2L0U";
        public const string configurationNamingContext = "configurationNamingContext";
        public const string msDSUserAccountAutoLocked = "ms-DS-UserAccountAutoLocked";
        public const string msDSUserAccountDisabled = "msDS-UserAccountDisabled";
        public const string msDSUserDontExpirePassword = "msDS-UserDontExpirePassword";
        public const string msDSUserEncryptedTextPasswordAllowed = "ms-DS-UserEncryptedTextPasswordAllowed";
        public const string msDSUserPasswordExpired = "msDS-UserPasswordExpired";
        public const string msDSUserPasswordNotRequired = "ms-DS-UserPasswordNotRequired";
        public const string namingContexts = "namingContexts";
        /// <summary>
        /// The creation strategy never stores a value under this name; it writes the string value
        /// as UTF-8 bytes to userPassword instead.
        /// </summary>
        public const string newPassword = "password_C582DC29-4195-47a1-9753-074AA70F7B6F";
        public const string objectCategory = "objectCategory";
        public const string objectClass = "objectClass";
        public const string objectGUID = "objectGUID";
        public const string oldPassword = "oldPassword_C582DC29-4195-47a1-9753-074AA70F7B6F";
        /// <summary>
        /// The creation strategy writes this attribute directly when it is supplied, and writes 0
        /// to it when changePasswordAtNextLogon is true and this attribute is absent.
        /// </summary>
        public const string pwdLastSet = "pwdLastSet";
        public const string schemaNamingContext = "schemaNamingContext";
        public const string userAccountControl = "userAccountControl";
        public const string userPassword = "userPassword";
    }

    /// <summary>
    /// The user, group, organizationalUnit and container values are keys in
    /// WellKnownNamingAttributes.
    /// </summary>
    internal static class ClassNames
    {
        public const string builtinDomain = "builtinDomain";
        public const string container = "container";
        public const string domainDNS = "domainDNS";
        public const string group = "group";
        public const string infrastructureUpdate = "infrastructureUpdate";
        public const string msExchSystemObjectsContainer = "msExchSystemObjectsContainer";
        public const string organization = "organization";
        public const string organizationalUnit = "organizationalUnit";
        public const string user = "user";
    }
}
