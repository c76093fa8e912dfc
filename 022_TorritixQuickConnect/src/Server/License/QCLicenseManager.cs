/*
 * Lists licence usage for every local connector. Connectors are sorted, and each configured
 * connection using a connector yields an entry with that connection's imported-object statistics.
 * A connector with no connection yields one entry with a null connection and empty statistics. The
 * method is an iterator, so connections and connectors are read only when enumeration begins, and
 * connections whose connector is not in the list yield nothing.
 */
using System.Collections.Generic;
using System.Linq;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.ConnectorSpace;
using static Torritix.QuickConnect.QcProjects.DbManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.ServiceModel;
using NLog;

namespace Torritix.QuickConnect.Server.License
{
  class QCLicenseManager : ILicenseManager
  {
    private static Logger _log = LogManager.GetCurrentClassLogger();

    public System.Collections.Generic.IEnumerable<Torritix.QuickConnect.ServiceModel.Internal.ConnectionLicenseInformation> GetLicenseInformation()
    {
      List<Torritix.QuickConnect.ServiceModel.Internal.Connection> connections = ConnectionConfigManager.EnumerateConnections().ToList();
      List<QcConnectorInfo> connectors = Providers.LocalConnectorProvider.GetConnectorInfos();
      connectors.Sort(ConnectorInfoComparer.Instance);

      foreach (QcConnectorInfo connectorInfo in connectors)
      {
        bool foundConnection = false;
        foreach (Torritix.QuickConnect.ServiceModel.Internal.Connection conn in connections)
        {
          if (conn.ConnectorId == connectorInfo.Id)
          {
            Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats stats = GetImportedObjectsStatsForConnection(conn, connectorInfo);
            foundConnection = true;
            yield return new Torritix.QuickConnect.ServiceModel.Internal.ConnectionLicenseInformation(connectorInfo, conn, stats);
          }
        }
        if (!foundConnection)
        {
          yield return new Torritix.QuickConnect.ServiceModel.Internal.ConnectionLicenseInformation(connectorInfo, null, new Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats());
        }
      }
    }

    private Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats GetImportedObjectsStatsForConnection(Torritix.QuickConnect.ServiceModel.Internal.Connection connection, QcConnectorInfo connectorInfo)
    {
      Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats objStats = new Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats();

      // Any failure is logged at info level and the statistics gathered so far are returned, so
      // one broken connector space does not stop the listing; a missing space gives empty
      // statistics.
      try
      {
        IConnectorSpace connSpace = DbManagers.ConnectorSpaceManager.GetConnectorSpace(connection.Id, false);

        if (connSpace != null)
        {
          // No licence entries, or an entry with an empty key, means one overall query with a null
          // key; otherwise statistics are queried per key and combined.
          if (connectorInfo.LicenseConfigurationEntries.Count == 0 || connectorInfo.LicenseConfigurationEntries.ContainsKey(string.Empty))
          {
            objStats = connSpace.GetImportedObjectsStats(null);
          }
          else
          {
            objStats = new Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats();
            foreach (string key in connectorInfo.LicenseConfigurationEntries.Keys)
            {
              Torritix.QuickConnect.ServiceModel.Internal.ImportedObjectsStats stats = connSpace.GetImportedObjectsStats(key);
              // Mean, maximum and execution counts are summed across keys, while the last value
              // follows the latest run date; for example, if key A last ran before key B, B's last
              // value and date are kept.
              objStats.MeanValue += stats.MeanValue;
              objStats.MaximumValue += stats.MaximumValue;
              objStats.ExecutionsCount += stats.ExecutionsCount;

              if (stats.LastRunDate.HasValue && (!objStats.LastRunDate.HasValue || stats.LastRunDate.Value.CompareTo(objStats.LastRunDate.Value) > 0))
              {
                objStats.LastRunDate = stats.LastRunDate;
                objStats.LastValue = stats.LastValue;
              }
            }
          }
        }
      }
      catch (System.Exception e)
      {
        _log.InfoException(
          string.Format("Error while get license for connector {0} with id={1}", connection.ConnectorId, connection.Id),
          e);
      }
      return objStats;
    }
  }
}
