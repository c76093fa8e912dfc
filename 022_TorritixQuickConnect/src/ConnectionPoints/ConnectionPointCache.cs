/*
 * Remembers, per connection id, whether a connection point is known to exist, so repeated checks
 * during one update pass do not query the connector again. IsConnectionPointPresent fills a
 * missing entry by enumerating the connector once, and MarkIsPresent and MarkIsDeleted keep the
 * entry in step with the operations carried out.
 */
using Torritix.QuickConnect.Server;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.QuickConnect.ConnectionPoints
{
  class ConnectionPointCache
  {
    private Dictionary<Guid, bool?> cpCache = new Dictionary<Guid, bool?>();

    public bool IsConnectionPointPresent(ConnectionPointInfo connectionPointInfo, IQcConnectorConnection connector)
    {
      return UpdateCache(connectionPointInfo, connector);
    }

    /// <summary>
    /// Only flips an entry that is already cached; an id that was never checked stays absent and is
    /// queried on its next presence check.
    /// </summary>
    public void MarkIsDeleted(ConnectionPointInfo connectionPointInfo)
    {
      bool? val = false;
      if (cpCache.TryGetValue(connectionPointInfo.Connection.Id, out val))
        cpCache[connectionPointInfo.Connection.Id] = false;
    }

    public void MarkIsPresent(ConnectionPointInfo connectionPointInfo)
    {
      cpCache[connectionPointInfo.Connection.Id] = true;
    }

    private bool UpdateCache(ConnectionPointInfo connectionPointInfo, IQcConnectorConnection connector)
    {
      bool? val = false;
      // A cached answer, true or false, is returned as is; only an absent id triggers the
      // enumeration, matched on both service id and connection id.
      if (!cpCache.TryGetValue(connectionPointInfo.Connection.Id, out val))
        val = cpCache[connectionPointInfo.Connection.Id] = (from cp in connector.EnumerateConnectionPoints(connectionPointInfo.ConnectionPointDescription.ProtocolVersion)
                                                            where cp.ServiceId == connectionPointInfo.ConnectionPointDescription.ServiceId && cp.ConnectionId == connectionPointInfo.Connection.Id
                                                            select cp).Any();
      return val.Value;
    }
  }
}
