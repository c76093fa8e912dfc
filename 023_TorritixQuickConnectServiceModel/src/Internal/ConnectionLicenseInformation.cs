/*
 * Groups a connector's info, a connection and its imported-object statistics into one read-only
 * data contract. The serialized fields are private and readonly, so they are set only by the
 * constructor or by the data contract serializer.
 */
using System.Runtime.Serialization;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    [DataContract]
    public class ConnectionLicenseInformation
    {
        [DataMember]
        private readonly QcConnectorInfo _connectorInfo;

        [DataMember]
        private readonly Connection _connectionInfo;

        [DataMember]
        private readonly ImportedObjectsStats _importedObjects = new ImportedObjectsStats();

        public ConnectionLicenseInformation(QcConnectorInfo connectorInfo, Connection connectionInfo,
            ImportedObjectsStats importedObjects)
        {
            _connectorInfo = connectorInfo;
            _connectionInfo = connectionInfo;
            _importedObjects = importedObjects;
        }

        public QcConnectorInfo ConnectorInfo
        {
            get { return _connectorInfo; }
        }

        public Connection ConnectionInfo
        {
            get { return _connectionInfo; }
        }

        public ImportedObjectsStats ImportedObjects
        {
            get { return _importedObjects; }
        }
    }
}
