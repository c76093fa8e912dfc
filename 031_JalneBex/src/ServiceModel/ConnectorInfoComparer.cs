/*
 * Sorts connector infos into three groups. Sync-engine connectors come first, then connectors with
 * an explicitly specified connector pack ordered by pack and then name, then all the rest. Within
 * the first and last groups the order is by name alone. Every string comparison ignores case, and
 * one shared instance is exposed.
 */
using System;
using System.Collections.Generic;

namespace JalneBex.ServiceModel
{
    public class ConnectorInfoComparer : IComparer<ConnectorInfo>
    {
        public static readonly ConnectorInfoComparer Instance = new ConnectorInfoComparer();

        private ConnectorInfoComparer()
        {
            // suppress public default constructor
        }

        public int Compare(ConnectorInfo x, ConnectorInfo y)
        {

            // Both arguments must be non-null, since their properties are read directly.
            if (x.IsSyncEngineConnector && y.IsSyncEngineConnector)
            {
                return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }

            if (x.IsSyncEngineConnector)
            {
                return -1;
            }

            if (y.IsSyncEngineConnector)
            {
                return 1;
            }

            if (!x.IsConnectorPackExplicitlySpecified && !y.IsConnectorPackExplicitlySpecified)
            {
                return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
            }

            if (!x.IsConnectorPackExplicitlySpecified)
            {
                // unspecified (if among a pair of ConnectorInfos to compare) always comes last
                return 1;
            }

            if (!y.IsConnectorPackExplicitlySpecified)
            {
                // unspecified (if among a pair of ConnectorInfos to compare) always comes last
                return -1;
            }
            int result = String.Compare(x.ConnectorPack, y.ConnectorPack, StringComparison.OrdinalIgnoreCase);
            // For example, packs "Ldap" and "LDAP" compare equal, so the names decide the order.
            return result == 0 ? String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase) : result;
        }
    }
}
