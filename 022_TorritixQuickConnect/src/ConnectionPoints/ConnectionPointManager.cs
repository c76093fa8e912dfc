/*
 * Keeps published connection points in line with the configured connections. Runs are queued on
 * the worker from three triggers: the public UpdateConnectionPoints, each timer tick, and password
 * configuration changes. A run builds one description per connection whose connector supports
 * connection points. It deletes the points of connections whose actions lack PasswordSync, then
 * updates the rest, and both steps use the shared presence cache. Each timer tick first swaps in
 * an empty cache, so presence is queried afresh once per period. Start must be called for the
 * periodic ticks, and Close stops the timer and then the worker.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.Common.LongOperation;
using Torritix.QuickConnect.Common.Tools;
using static Torritix.QuickConnect.ConfigurationManagers.ConfigManagers;
using Torritix.QuickConnect.QcPasswordService;
using static Torritix.QuickConnect.Server.Managers;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Threading;
using NLog;

namespace Torritix.QuickConnect.ConnectionPoints
{
  internal class ConnectionPointManager
  {
    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    private SimpleTimer timer;
    private QueuedActionWorkerForDifferentOperation worker;
    private ConnectionPointCache connectionPointCache;

    /// <summary>
    /// Read once at construction; it is both the timer interval and, truncated to whole minutes,
    /// the update period written into each description (90 seconds becomes 1).
    /// </summary>
    private TimeSpan updatePeriod = Server.Managers.PasswordSettingsManager.ConnectionPointUpdateSpreadTimeSpan;

    public ConnectionPointManager()
    {
      log.Debug("Use ConnectionPointUpdateSpreadTimeSpan={0}(minutes)", updatePeriod.TotalMinutes);
      worker = new QueuedActionWorkerForDifferentOperation();
      timer = new SimpleTimer(TimerAction, updatePeriod);
      connectionPointCache = new ConnectionPointCache();
      // Any password configuration change queues a run, since the supported actions are derived
      // from the password configuration.
      Server.Managers.PasswordConfigurationManager.ConfigurationChanged += new EventHandler(PasswordConfigurationManager_ConfigurationChanged);
    }

    public void UpdateConnectionPoints()
    {
      // Only queues the work; the LongOperation overload below runs later on the worker, which
      // supplies the stop flag.
      worker.AppendWorkQueue(new NoArgLongOperation(UpdateConnectionPoints));
    }

    public void Start()
    {
      timer.Start();
    }

    public void Close()
    {
      timer.Close();
      worker.Close();
    }

    private void TimerAction()
    {
      log.Debug("In Timer proc for update Connection Points");
      // A fresh cache drops the presence remembered during the previous period, so the queued run
      // enumerates each connector again.
      connectionPointCache = new ConnectionPointCache();
      UpdateConnectionPoints();
    }

    private void UpdateConnectionPoints(LongOperation lo)
    {
      log.Debug("{");
      try
      {
        PasswordConfiguration passwordConfiguration = Server.Managers.PasswordConfigurationManager.PasswordConfiguration;
        SupportedActionProvider supportedActionProvider = new SupportedActionProvider(passwordConfiguration);

        List<ConnectionPointInfo> connectionPointInfoListForUpdateCP = new List<ConnectionPointInfo>();
        List<ConnectionPointInfo> connectionPointInfoListForDeleteCP = new List<ConnectionPointInfo>();

        foreach (ConnectionPointInfo connectionPointInfo in GetConnectionPointInfoList(supportedActionProvider))
        {
          if (connectionPointInfo.ConnectionPointDescription.SupportedActions.Contains("PasswordSync"))
          {
            connectionPointInfoListForUpdateCP.Add(connectionPointInfo);
          }
          else
          {
            connectionPointInfoListForDeleteCP.Add(connectionPointInfo);
          }
        }

        // Deletes for connections without PasswordSync run before the updates; both lists share
        // the current cache, and a stop request ends either loop early.
        DeleteConnectionPoints(lo, connectionPointInfoListForDeleteCP);
        UpdateConnectionPoints(lo, connectionPointInfoListForUpdateCP);
      }
      finally
      {
        log.Debug("}");
      }
    }

    private void DeleteConnectionPoints(LongOperation lo, IList<ConnectionPointInfo> connectionPointInfoList)
    {
      log.Debug("{");
      try
      {
        // The catch surrounds the whole loop, so the first failing operation skips the remaining
        // deletes of this run; the update step still runs because the exception is only logged.
        try
        {
          ConnectionPointOperationExecutor executor = new ConnectionPointOperationExecutor();
          foreach (ConnectionPointInfo cpInfo in connectionPointInfoList)
          {
            if (lo.ShouldStop)
            {
              break;
            }
            executor.Execute(new ConnectionPointDeleteOperation(cpInfo, connectionPointCache));
          }
        }
        catch (Exception ex)
        {
          log.DebugException("DeleteConnectionPoints exception", ex);
        }
      }
      finally
      {
        log.Debug("}");
      }
    }

    private void UpdateConnectionPoints(LongOperation lo, IList<ConnectionPointInfo> connectionPointInfoList)
    {
      log.Debug("{");
      try
      {
        // As with deletes, one failure abandons the rest of the list until the next run.
        try
        {
          ConnectionPointOperationExecutor executor = new ConnectionPointOperationExecutor();
          foreach (ConnectionPointInfo cpInfo in connectionPointInfoList)
          {
            if (lo.ShouldStop)
            {
              break;
            }
            executor.Execute(new ConnectionPointUpdateOperation(cpInfo, connectionPointCache));
          }
        }
        catch (Exception ex)
        {
          log.DebugException("UpdateConnectionPoints exception", ex);
        }
      }
      finally
      {
        log.Debug("}");
      }
    }

    private List<ConnectionPointInfo> GetConnectionPointInfoList(SupportedActionProvider supportedActionProvider)
    {
      return GetConnectionPointInfoListForConnections(ConnectionConfigManager.EnumerateConnections(), supportedActionProvider);
    }

    private List<ConnectionPointInfo> GetConnectionPointInfoListForConnections(IList<Connection> connections, SupportedActionProvider supportedActionProvider)
    {
      List<ConnectionPointInfo> connectionPointInfoList = new List<ConnectionPointInfo>();
      EndpointAddress epa = ServiceHostManager.GetQcPasswordSerivceEndpointAddress();

      // Without a usable password service endpoint the list is empty, so the run neither deletes
      // nor updates anything.
      if (epa == null || epa.IsNone)
      {
        log.Debug("PasswordSerivceEndpointAddress is null or IsNone. Can't update Connection Points");
      }
      else
      {
        Uri serviceUri = epa.Uri;

        foreach (Connection connection in connections)
        {
          // A failure building one connection's info is logged and that connection is skipped; the
          // others are still processed.
          try
          {
            // Connections whose connector is unknown or lacks connection point support are left
            // out entirely, so they get neither an update nor a delete.
            QcConnectorInfo connectorInfo = Server.Providers.LocalConnectorProvider.GetConnectorInfoById(connection.ConnectorId);

            if (connectorInfo == null)
            {
              log.Debug("Can't get ConnectorInfo for '{0}'", connection.ConnectorId);
              continue;
            }

            if (!connectorInfo.SupportsConnectionPoints)
            {
              continue;
            }

            ConnectionPointInfo cpInfo = new ConnectionPointInfo();
            cpInfo.Connection = connection;
            cpInfo.ConnectorInfo = connectorInfo;
            cpInfo.ConnectionPointDescription = ConnectionPointDescriptionFactory.CreateConnectionPointDescription(connection.Id, serviceUri, (int)updatePeriod.TotalMinutes,
              supportedActionProvider.GetSupportedActions(connection.Id));
            connectionPointInfoList.Add(cpInfo);
          }
          catch (Exception ex)
          {
            log.ErrorException(string.Format("Can't create Connection Point Info for '{0}'", connection.Name), ex);
          }
        }
      }
      return connectionPointInfoList;
    }

    private void PasswordConfigurationManager_ConfigurationChanged(object sender, EventArgs args)
    {
      UpdateConnectionPoints();
    }
  }
}
