namespace Torritix.QuickConnect.AdsiHelpers.Schema {
    public static class AdConstants {
        /// <summary>LDAP names of attributes that every object or the RootDSE of a directory service holds.</summary>
        public static class LDAP_UNIVERSAL_PROPERTIES {
            public const string objectCategory = "objectCategory";
            public const string schemaNamingContext = "schemaNamingContext";
        }

        /// <summary>LDAP names of object classes that the connectors treat apart.</summary>
        public static class ObjectClasses {
            public const string User = "user";
            public const string InetOrgPerson = "inetOrgPerson";
        }
    }
}
