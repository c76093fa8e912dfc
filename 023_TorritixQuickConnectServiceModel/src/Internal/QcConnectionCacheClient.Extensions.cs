using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Represents a client for <see cref="IConnectionCache"/>
    /// </summary>
    public class QcConnectionCacheClient : System.ServiceModel.ClientBase<IConnectionCache>, IConnectionCache
    {
        /// <summary>
        /// Typed WCF client for IConnectionCache; each call goes straight to the channel.
        /// </summary>
        public QcConnectionCacheClient()
        {
        }

        public QcConnectionCacheClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public QcConnectionCacheClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QcConnectionCacheClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public QcConnectionCacheClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Open cache for specified connection
        /// </summary>
        /// <param name="connectionId">
        /// Connection id to open cache for
        /// </param>
        public void Open(Guid connectionId)
        {
            // Call this for a connection before the other cache calls, which then act on that
            // connection.
            this.Channel.Open(connectionId);
        }

        /// <summary>
        /// Creates new channel for requested object collection
        /// </summary>
        /// <param name="objectType">
        /// Type of the objects
        /// </param>
        /// <param name="filter">
        /// Filter
        /// </param>
        /// <returns>
        /// Channel guid
        /// </returns>
        public Guid CreateGetObjectsChannel(string objectType, QcEntryFilter filter)
        {
            // Returns a cookie for paged reads with GetObjects(Guid, int); pass it to
            // DisposeChannel when done.
            return this.Channel.CreateGetObjectsChannel(objectType, filter);
        }

        /// <summary>
        /// Reads next portion of object collection
        /// </summary>
        /// <param name="cookie">
        /// Channel guid
        /// </param>
        /// <param name="pageSize">
        /// Requested count of <see cref="SystemEntry"/>'s in the result
        /// </param>
        /// <returns>
        /// List of <see cref="SystemEntry"/>'s
        /// </returns>
        public System.Collections.Generic.IList<UnifiedConnectorModel.SystemEntry> GetObjects(Guid cookie, int pageSize)
        {
            return this.Channel.GetObjects(cookie, pageSize);
        }

        /// <summary>
        /// Obtains the whole collection of objects
        /// </summary>
        /// <param name="objectType">
        /// Type of objects
        /// </param>
        /// <param name="filter">
        /// Filter
        /// </param>
        /// <param name="maxLimit">Limit for returned objects</param>
        /// <returns>
        /// List of <see cref="SystemEntry"/>'s
        /// </returns>
        public System.Collections.Generic.IList<UnifiedConnectorModel.SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int maxLimit)
        {
            // Reads a whole result in one call, capped by maxLimit, instead of paging through a
            // channel.
            return this.Channel.GetObjects(objectType, filter, maxLimit);
        }

        /// <summary>
        /// Gets count of objects in the cache that is specified.
        /// </summary>
        /// <param name="objectType">Type of objects</param>
        public int GetObjectsCount(string objectType)
        {
            return this.Channel.GetObjectsCount(objectType);
        }

        /// <summary>
        /// Gets all object types available in current connection
        /// </summary>
        /// <returns>
        /// All object types available in current connection
        /// </returns>
        public string[] AvailableObjectTypes()
        {
            return this.Channel.AvailableObjectTypes();
        }

        /// <summary>
        /// Disposes channel
        /// </summary>
        /// <param name="cookie">
        /// Channel guid
        /// </param>
        /// <returns>
        /// Whether channel is disposed
        /// </returns>
        public bool DisposeChannel(Guid cookie)
        {
            return this.Channel.DisposeChannel(cookie);
        }
    }
}
