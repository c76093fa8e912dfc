// File : IConnectionCache.cs
// Desc : QC Service Connection Cache Management Class

using System;
using System.Collections.Generic;
using System.ServiceModel;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// A collection of connections available in cache.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required, Namespace = "QuickConnect")]
    public interface IConnectionCache
    {
        /// <summary>
        /// Opens a connection in cache.
        /// </summary>
        /// <param name="connectionId">The ID of the connection to open.</param>
        [OperationContract(IsInitiating = true)]
        void Open(Guid connectionId);

        /// <summary>
        /// Closes the connection if it is open.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        void Close();

        /// <summary>
        /// Create a "channel" for GetAllObjects method.
        /// </summary>
        /// <param name="objectType">One of the values returned by <see cref="AvailableObjectTypes"/>.
        /// Used to identify the "container" together with <paramref name="filter"/> in the connected system.</param>
        /// <param name="filter">Identifies the "container" together with <paramref name="objectType"/> in the connected system.</param>
        [OperationContract]
        Guid CreateGetObjectsChannel(string objectType, QcEntryFilter filter);

        /// <summary>
        /// Get a portion of data for GetAllObjects method.
        /// </summary>
        [OperationContract(Name = "GetObjectsPaged")]
        IList<SystemEntry> GetObjects(Guid cookie, int pageSize);

        /// <summary>
        /// Gets a portion of data for GetAllObjects method from the current open connection using specified "container" identification
        /// </summary>
        /// <param name="objectType">One of the values returned by <see cref="AvailableObjectTypes"/>.
        /// Used to identify the "container" together with <paramref name="filter"/> in the connected system.</param>
        /// <param name="filter">Identifies the "container" together with <paramref name="objectType"/> in the connected system.</param>
        /// <param name="maxLimit">maximum count of entries to retrieve</param>
        [OperationContract(Name = "GetObjects")]
        IList<SystemEntry> GetObjects(string objectType, QcEntryFilter filter, int maxLimit);

        /// <summary>
        /// Gets number of objects for the specified object type
        /// </summary>
        [OperationContract]
        int GetObjectsCount(string objectType);

        /// <summary>
        /// retrieves the list of available object types (entities)
        /// </summary>
        [OperationContract]
        string[] AvailableObjectTypes();

        /// <summary>
        /// Disposes the channel.
        /// </summary>
        [OperationContract]
        bool DisposeChannel(Guid cookie);
    }
}
