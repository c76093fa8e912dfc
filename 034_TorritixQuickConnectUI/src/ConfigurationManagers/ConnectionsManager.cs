using System;
using System.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;

namespace Torritix.QuickConnect.UI.ConfigurationManagers
{
    /// <summary>
    /// Local store of the service's connections.
    /// </summary>
    public class ConnectionsManager : ConfigurationManagerBase<Connection, Guid>
    {
        public ConnectionsManager(IQcService client)
            : base(client)
        {
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public Connection GetConnectionById(Guid id)
        {
            return GetItemData(id);
        }

        public override void DeleteItem(Connection connection, bool toNotifyChange = true)
        {
            DeleteItem(connection.Id, toNotifyChange);
        }

        public override void DeleteItem(Guid connectionId, bool toNotifyChange = true)
        {
            if (IsInitialized)
            {
                Client.DeleteConnection(connectionId);
                Remove(connectionId);

                if (toNotifyChange)
                {
                    RefreshUI();
                }
            }
        }

        public override void LoadItems()
        {
            if (IsInitialized)
            {
                Clear();
                foreach (Connection connection in Client.EnumerateConnections())
                {
                    Add(connection);
                }

                RefreshUI();
            }
        }

        protected override void SaveItem(Connection connection)
        {
            try
            {
                Client.SaveConnection(connection);
            }
            catch (CommunicationException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.ErrorException("Error saving connection", ex);
                throw;
            }
        }

        protected override Guid GetKeyForItem(Connection item)
        {
            return item.Id;
        }
    }
}
