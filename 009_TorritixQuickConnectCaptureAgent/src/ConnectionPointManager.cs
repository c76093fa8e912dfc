/*
 * Selects connection points and organises them into replication groups. FindConnectionPoints takes
 * the configured list and falls back to a directory search through the injected helper.
 * GetReplicationGroups then buckets that list by replication group id and service URL. The other
 * methods read connection ids out of a group or pick the group that matches a file link.
 */
namespace Torritix.QuickConnect.CaptureAgentService
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Torritix.QuickConnect.AdsiHelpers;
  using Torritix.QuickConnect.ServiceModel.Internal;
  using Torritix.QuickConnect.UnifiedConnectorModel;

  internal class ConnectionPointManager
  {
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

    #region Private Members

    private IConfigurationManager configurationManager;
    private IConnectionPointHelper connectionPointHelper;

    #endregion

    #region C'tors

    public ConnectionPointManager(IConfigurationManager configurationManager,
                                  IConnectionPointHelper connectionPointHelper)
    {
      this.configurationManager = configurationManager;
      this.connectionPointHelper = connectionPointHelper;
    }
    #endregion

    #region Implementation

    public IList<IConnectionPointDescription> FindConnectionPoints(BindingInfo bindingInfo, string domainDn)
    {
      log.Debug("{");
      try
      {
        // A configured list, even an empty one, takes precedence, so the domain is searched only
        // when configuration yields null.
        var connectionPoints = this.configurationManager.ConnectionPoints;

        if (connectionPoints == null)
        {
          // seek out new connection points
          connectionPoints = this.connectionPointHelper.FindConnectionPointsInDomain(bindingInfo, domainDn);
        }

        // Callers always get a non-null list, even if the helper returns null.
        if (connectionPoints == null)
        {
          connectionPoints = new List<IConnectionPointDescription>();
        }

        if (log.IsDebugEnabled)
        {
          log.Debug("found ConnectionPoints: {0}", connectionPoints.Count);
          foreach (var connectionPoint in connectionPoints)
          {
            log.Debug("CP: URL='{0}', ConnectionId='{1}', ReplicationGroupId='{2}'",
                      connectionPoint.ServiceURL,
                      connectionPoint.ConnectionId,
                      connectionPoint.ReplicationGroupId.ToString());
          }
        }

        return connectionPoints;
      }
      finally
      {
        log.Debug("}");
      }
    }

    public bool CheckConnectionPoint(IConnectionPointDescription cp)
    {
      // True while the point is younger than the update span, with a strict comparison. For
      // example, a span of 1 hour and LastUpdated 30 minutes ago gives 30 min < 60 min, so true;
      // exactly 60 minutes gives false.
      if (Managers.ConfigurationManager.ConnectionPointUpdateTimeSpan > DateTime.UtcNow - cp.LastUpdated) return true;

      return false;
    }

    public IList<ReplicationGroup> GetReplicationGroups(IList<IConnectionPointDescription> cps)
    {
      var retVal = new List<ReplicationGroup>();

      // Points whose (ReplicationGroupId, ServiceURL) wrappers compare equal share one group. An
      // empty input yields an empty list.
      foreach (var grouping in cps.GroupBy(cp => ReplicationGroupIdWrapper.CreateReplicationGroupIdWrapper(cp.ReplicationGroupId, cp.ServiceURL)))
      {
        retVal.Add(new ReplicationGroup(grouping.Key, grouping.ToArray()));
      }

      return retVal;
    }

    public IList<Guid> GetConnectionIdListForReplicationGroup(ReplicationGroup group)
    {
      // The HashSet drops duplicate connection ids, so the array has no guaranteed order.
      var agentsList = new HashSet<Guid>(group.ConnectionPoints.Select(cp => cp.ConnectionId));

      return agentsList.ToArray();
    }

    public IList<Guid> GetConnectionIdListForReplicationGroup(ReplicationGroup group, Guid serviceId)
    {
      // Same as above, but only points whose ServiceId matches are counted.
      var agentsList = new HashSet<Guid>(group.ConnectionPoints.Where(cp => cp.ServiceId == serviceId).Select(cp => cp.ConnectionId));

      return agentsList.ToArray();
    }

    public ReplicationGroup FindReplicationGroupForLink(IList<ReplicationGroup> groups, FileLink link)
    {
      log.Debug("{");
      try
      {
        // Returns null when no group id equals the link's wrapper.
        return groups.Where(g => g.Id.Equals(link.ReplicationGroupIdWrapper)).FirstOrDefault();
      }
      finally
      {
        log.Debug("}");
      }
    }

    #endregion
  }
}
