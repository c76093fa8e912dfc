namespace Torritix.QuickConnect.Connectors.GenericLDAPConnector
{
    /// <summary>
    /// Describes how this connector should bind to a LDAP source.
    /// </summary>
    public enum BindTypes
    {
        /// <summary>
        /// Bind using the service account.
        /// </summary>
        BindUsingServiceAccount = 0,

        /// <summary>
        /// Bind with credentials.
        /// </summary>
        BindWithCredentials,

        /// <summary>
        /// Simple bind
        /// </summary>
        SimpleBind,

        /// <summary>
        /// Advanced bind
        /// </summary>
        AdvancedBind
    }
}
