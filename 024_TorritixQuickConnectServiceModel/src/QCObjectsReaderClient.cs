using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.ServiceModelPublic
{
    public class QCObjectsReaderClient : ClientBase<IQCObjectsReaderContract>, IQCObjectsReaderContract
    {
        public QCObjectsReaderClient() { }

        public QCObjectsReaderClient(string endpointConfigurationName)
            : base(endpointConfigurationName) { }

        public QCObjectsReaderClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCObjectsReaderClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) { }

        public QCObjectsReaderClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) { }

        public Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter)
        {
            return Channel.CreateObjectsChannel(connectionName, objectType, filter);
        }

        public Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry)
        {
            return Channel.CreateMappedObjectsChannel(qcObjectEntry);
        }

        public IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize)
        {
            return Channel.GetObjectsPage(channelId, pageSize);
        }

        public IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize)
        {
            return Channel.GetMappedObjectsPage(channelId, pageSize);
        }

        public bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            return Channel.MapObjects(obj1, obj2, out errorMessage);
        }

        public bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
        {
            return Channel.UnmapObjects(obj1, obj2, out errorMessage);
        }

        public bool CloseSyncHistoryChannel(Guid channelId)
        {
            return Channel.CloseSyncHistoryChannel(channelId);
        }
    }
}
