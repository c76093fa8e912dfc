using System;
using System.Runtime.Serialization;
using JalneBex.Common.Configuration;

namespace JalneBex.ServiceModel
{
    /// <summary>
    /// What the licence counts for one connection: its connector, the connection and the
    /// statistics of the objects it imported.
    /// </summary>
    [DataContract]
    public class ConnectionLicenseInformation
    {
        [DataMember]
        private readonly ConnectorInfo _connectorInfo;

        [DataMember]
        private readonly Connection _connectionInfo;

        [DataMember]
        private readonly ImportedObjectsStats _importedObjects = new ImportedObjectsStats();

        public ConnectionLicenseInformation(ConnectorInfo connectorInfo, Connection connectionInfo,
            ImportedObjectsStats importedObjects)
        {
            _connectorInfo = connectorInfo;
            _connectionInfo = connectionInfo;
            _importedObjects = importedObjects;
        }

        public ConnectorInfo ConnectorInfo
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

    [DataContract]
    public class ImportedObjectsStats
    {
        [DataMember]
        public int MeanValue { get; set; }

        [DataMember]
        public int MaximumValue { get; set; }

        [DataMember]
        public int LastValue { get; set; }

        [DataMember]
        public int ExecutionsCount { get; set; }

        [DataMember]
        public DateTime? LastRunDate { get; set; }
    }
}
