using Torritix.QuickConnect.Connectors.GenericLDAPConnector;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.NovellConnector
{
    /// <summary>
    /// The LDAP connector with this server kind's defaults (ConnectionInfoHelper).
    /// </summary>
    public class ConnectorImpl : GenericLDAPConnector.ConnectorImpl
    {
        protected override LdapConnectionInfoHelper CreateConnectionInfoHelper(IConnectionParameterCollection connectionParameters)
        {
            return new ConnectionInfoHelper().Bind(connectionParameters).LdapConnectionInfoHelper;
        }
    }
}
