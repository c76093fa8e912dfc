/*
 * Mirrors PowerShell remoting AuthenticationMechanism values one to one, so any choice casts
 * directly to AuthenticationMechanism without a lookup table.
 */
using System.Management.Automation.Runspaces;

namespace Torritix.QuickConnect.Connectors.ExchangeConnectorUI
{
    public enum Authentication
    {
        Default = AuthenticationMechanism.Default,
        Basic = AuthenticationMechanism.Basic,
        Negotiate = AuthenticationMechanism.Negotiate,
        Credssp = AuthenticationMechanism.Credssp,
        Digest = AuthenticationMechanism.Digest,
        Kerberos = AuthenticationMechanism.Kerberos
    }
}
