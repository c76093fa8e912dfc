using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.ConfigurationManagers;
using Torritix.QuickConnect.QcProjects;
using Torritix.QuickConnect.Server.Extensions;
using Torritix.QuickConnect.ServerCommon.Exceptions;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// The "QcConnectionCache" service that the public API's connections read their cache through
    /// (ApiQcConnection.Cache): one session serves the objects the service last imported from one
    /// connection, that is its connector space, opened by Open and read page by page through channels.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class QcConnectionCacheService : ChannelBasedService, IConnectionCache
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private ConnectionCache cache;

        private ConnectionCache Cache
        {
            get
            {
                if (cache == null)
                {
                    throw new QcServiceException("The connection cache is not open.");
                }
                return cache;
            }
        }

        public void Open(Guid connectionId)
        {
            log.Debug("open cache of connection {0}", connectionId);
            if (ConfigManagers.ConnectionConfigManager.GetConnectionById(connectionId) == null)
            {
                throw new QcServiceException(string.Format("Connection with id '{0}' is not found.", connectionId));
            }
            cache = new ConnectionCache(DbManagers.ConnectorSpaceManager.GetConnectorSpace(connectionId, true));
        }

        public void Close()
        {
            ChannelManager.DisposeAllChannels();
            cache = null;
        }

        public Guid CreateGetObjectsChannel(string objectType, QcEntryFilter filter)
        {
            return ChannelManager.CreateChannel(Cache.GetObjects(objectType, filter));
        }

        public IList<SystemEntry> GetObjects(Guid cookie, int pageSize)
        {
            return ChannelManager.GetNextItems<SystemEntry>(cookie, pageSize);
        }

        public IList<SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int maxLimit)
        {
            return Cache.GetObjects(objectType, filter, maxLimit).ToList();
        }

        public int GetObjectsCount(string objectType)
        {
            return Cache.GetObjectsCount(objectType);
        }

        public string[] AvailableObjectTypes()
        {
            return Cache.AvailableObjectTypes().ToArray();
        }

        public bool DisposeChannel(Guid cookie)
        {
            return ChannelManager.DisposeChannel(cookie);
        }
    }
}
