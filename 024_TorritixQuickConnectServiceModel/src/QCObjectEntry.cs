/*
 * Identifies one object by connection name, connection id and its SystemEntry. It is passed to
 * mapping, mapped-object and password operations, and returned in object pages.
 */
using System;
using System.Runtime.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [DataContract]
    public class QCObjectEntry
    {
        public QCObjectEntry(string connectionName, Guid connectionId, SystemEntry objectEntry)
        {
            ConnectionName = connectionName;
            ConnectionId = connectionId;
            ObjectEntry = objectEntry;
        }

        /// <summary>
        /// Unlike the filter classes, these setters are public, so the values can be changed after
        /// construction.
        /// </summary>
        [DataMember]
        public string ConnectionName { get; set; }

        [DataMember]
        public Guid ConnectionId { get; set; }

        [DataMember]
        public SystemEntry ObjectEntry { get; set; }
    }
}
