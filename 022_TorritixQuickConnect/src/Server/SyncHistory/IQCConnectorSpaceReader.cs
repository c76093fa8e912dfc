/*
 * Lists the object entries held for a connection, chosen by connection name and object type and
 * narrowed by a filter.
 */
using Torritix.QuickConnect.ServiceModelPublic;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    public interface IQCConnectorSpaceReader
    {
        IEnumerable<QCObjectEntry> GetObjects(
            string connectionName,
            string objectType,
            FilterForObjects filter);
    }
}
