namespace Torritix.QuickConnect.Connectors.ArsConnector
{
    internal static class AttributeNames
    {
        public const string changePasswordAtNextLogon = "chahvjUuiarlmwHaFezwDfira_V462WV20-5413-70g4-2534-433ME78C8Q4O";
        public const string cn = "cn";
        public const string deprovision = "deprovision_C582DC29-4195-47a1-9753-074AA70F7B6F";
        public const string distinguishedName = "distinguishedName";
        public const string edsaActiveDirectoryDN = "edsaActiveDirectoryDN";
        public const string edsaADAMDN = "edsaADAMDN";
        public const string edsaMember = "edsaMember";
        public const string edsaAccountIsDisabled = "edsaAccountIsDisabled";
        public const string edsaLDAPServer = "edsaLDAPServer";
        public const string edsaPassword = "edsaPassword";
        public const string edsaPasswordNeverExpires = "edsaPasswordNeverExpires";
        public const string edsaUserCannotChangePassword = "edsaUserCannotChangePassword";
        public const string edsaUsnChanged = "edsaUsnChanged";
        public const string edsvaClientHost = "edsvaClientHost";
        public const string edsvaClientLocale = "edsvaClientLocale";
        public const string edsvaClientVersion = "edsvaClientVersion";
        public const string edsvaDeprovisionStatus = "edsvaDeprovisionStatus";
        public const string edsvaDeprovisionType = "edsvaDeprovisionType";
        public const string edsvaHighestCommittedUsn = "edsvaHighestCommittedUsn";
        public const string edsvaPrintableName = "edsvaPrintableName";
        public const string isDefunct = "isDefunct";
        public const string keywords = "keywords";
        public const string ldapDisplayName = "ldapDisplayName";
        public const string linkID = "linkID";
        public const string msExchMailboxSecurityDescriptor = "msExchMailboxSecurityDescriptor";
        public const string nTSecurityDescriptor = "nTSecurityDescriptor";
        public const string objectCategory = "objectCategory";
        public const string objectClass = "objectClass";
        public const string pwdLastSet = "pwdLastSet";
        public const string uSNChanged = "uSNChanged";
    }
}
