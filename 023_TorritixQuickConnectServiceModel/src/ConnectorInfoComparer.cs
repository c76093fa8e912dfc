// ReSharper disable once CheckNamespace

using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// Orders connectors in three groups: sync engine connectors first, then those with an
    /// explicitly specified connector pack, then the rest. Ties inside a group are broken by name;
    /// in the pack group, pack and then version come before name.
    /// </summary>
    public class ConnectorInfoComparer : IComparer<QcConnectorInfo>
    {
        /// <summary>
        /// The private constructor leaves Instance as the only way to get a comparer.
        /// </summary>
        private ConnectorInfoComparer()
        {
        }


        public int Compare(QcConnectorInfo x, QcConnectorInfo y)
        {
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
                return +1;
            }

            if (!y.IsConnectorPackExplicitlySpecified)
            {
                return -1;
            }

            // Pack and version are compared as plain text with ordinal, case-insensitive rules, so
            // version "10.0" comes before "9.0" because '1' precedes '9'.
            int nResult = String.Compare(x.ConnectorPack, y.ConnectorPack, StringComparison.OrdinalIgnoreCase);

            if (nResult == 0)
            {
                nResult = String.Compare(x.ConnectorPackVersion, y.ConnectorPackVersion, StringComparison.OrdinalIgnoreCase);
            }

            if (nResult != 0)
            {
                return nResult;
            }

            return String.Compare(x.Name, y.Name, StringComparison.OrdinalIgnoreCase);
        }

        #region Class Data

        /// <summary>
        /// The comparer holds no state, so one shared instance serves every sort.
        /// </summary>
        public static readonly ConnectorInfoComparer Instance = new ConnectorInfoComparer();

        #endregion
    }
}
