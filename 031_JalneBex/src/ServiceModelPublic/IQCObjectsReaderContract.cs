/*
 * Declares a session-based WCF contract for reading the objects of a connection, and the objects
 * mapped to one object, page by page through Guid channel ids, and for mapping or unmapping two
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace JalneBex.ServiceModelPublic
{
    [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCObjectsReaderContract",
                     SessionMode = SessionMode.Required)]
    public interface IQCObjectsReaderContract
    {
        [OperationContract]
        Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter);
        [OperationContract]
        Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry);
        [OperationContract]
        IList< QCObjectEntry > GetObjectsPage(Guid channelId, int pageSize);
        [OperationContract]
        IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize);

        /// <summary>
        /// The bool is the reply, and the out parameter carries an error text back to the client in
        /// the same reply message.
        /// </summary>
        [OperationContract]
        bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);
        [OperationContract]
        bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

        [OperationContract]
        bool CloseSyncHistoryChannel(Guid channelId);
    }
}
