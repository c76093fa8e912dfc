/*
 * Reads and links objects through paged channels. A Create...Channel call returns a Guid, the
 * matching Get...Page call is repeated with that Guid, and CloseSyncHistoryChannel takes it at the
 * end. MapObjects and UnmapObjects act on a pair of entries.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Guid = System.Guid;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    [ServiceContract(Namespace = "Torritix.QuickConnect.ServiceModelPublic.IQCObjectsReaderContract", SessionMode = SessionMode.Required)]
    public interface IQCObjectsReaderContract
    {
        [OperationContract]
        Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter);

        /// <summary>
        /// This channel starts from one entry, and its pages are read with GetMappedObjectsPage
        /// rather than GetObjectsPage.
        /// </summary>
        [OperationContract]
        Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry);

        [OperationContract]
        IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize);

        [OperationContract]
        IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize);

        /// <summary>
        /// The result comes back as a bool, with the text returned through errorMessage, and
        /// UnmapObjects uses the same shape.
        /// </summary>
        [OperationContract]
        bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

        [OperationContract]
        bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
    }
}
