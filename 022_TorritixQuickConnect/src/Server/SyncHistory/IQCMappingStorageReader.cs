using Torritix.QuickConnect.ServiceModelPublic;
using System;
using System.Collections.Generic;

namespace Torritix.QuickConnect.Server.SyncHistory
{
    public interface IQCMappingStorageReader
    {
        /// <summary>
        /// Gets list of objects for connections from linked with "obj" connections pair 
        /// and having the same object type. "Obj" must be from one of these connections.
        /// </summary>
        IEnumerable<QCObjectEntry> GetMappedObjects(QCObjectEntry obj);

        /// <summary>
        /// Gets list of objects mapped with "obj" from one connection (obj.ConnectionId)
        /// to another connection ("connectionId2" belongs to the same pair as obj.ConnectionId)
        /// </summary>
        IEnumerable<QCObjectEntry> GetMappedObjects(QCObjectEntry obj, Guid connectionId2);

        /// <summary>
        /// The two objects must be from the same connections pair; on false, errorMessage holds the
        /// reason.
        /// </summary>
        bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

        bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);
    }
}
