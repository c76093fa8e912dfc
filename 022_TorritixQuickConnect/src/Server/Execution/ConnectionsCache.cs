/*
 * Maps each Connection from a fixed array to its Id, giving lookup by id and enumeration over the
 * same set. Nothing is added or removed later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.Server.Execution
{
    internal class ConnectionsCache : IEnumerable<Connection>
    {
        private readonly IDictionary<Guid, Connection> allConnections;

        public ConnectionsCache(Connection[] connections)
        {
            allConnections = new Dictionary<Guid, Connection>(connections.Length);
            foreach (Connection connection in connections)
            {
                // Dictionary.Add rejects a repeated Id with ArgumentException, so a single
                // duplicate makes the whole cache fail to build.
                allConnections.Add(connection.Id, connection);
            }
        }

        public Connection GetConnection(Guid connectionId)
        {
            Connection connection = null;
            // An unknown id throws InvalidOperationException instead of returning null.
            if (!allConnections.TryGetValue(connectionId, out connection))
                throw new InvalidOperationException(string.Format("Connection with id '{0}' is not found.", connectionId));
            return connection;
        }
                
        #region Implementation of IEnumerable

        public IEnumerator<Connection> GetEnumerator()
        {
            // Enumeration order follows the dictionary, not the order of the input array.
            return allConnections.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
