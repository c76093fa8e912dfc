using System;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UI.UICommon.MVVMCommon;

namespace Torritix.QuickConnect.UI.DataContexts
{
    /// <summary>
    /// Data context of the add connection wizard: the connection being made and the connector
    /// its pages test and browse with. It owns the connector until DetachConnector hands it on.
    /// </summary>
    public class CreateConnectionDataContext : Notifier, IDisposable
    {
        private Connection _connection = new Connection();
        private QcConnector _connector;

        public Connection Connection
        {
            get { return _connection; }
            set { _connection = value; Notify("Connection"); }
        }

        public QcConnector Connector
        {
            get { return _connector; }
        }

        /// <summary>
        /// Makes the connection one of the given connector and gives it a fresh connector.
        /// </summary>
        public void InitializeFrom(QcConnectorInfo connectorInfo)
        {
            _connection.ConnectorId = connectorInfo.Id;
            DisposeConnector();
            _connector = LocalConfiguration.ConnectorsManager.GetConnector(_connection);
            Notify("Connector");
        }

        /// <summary>
        /// Hands the connector to the caller, who then owns it; one is made when none was.
        /// </summary>
        public QcConnector DetachConnector()
        {
            var connector = _connector ?? LocalConfiguration.ConnectorsManager.GetConnector(_connection);
            _connector = null;
            return connector;
        }

        public void Dispose()
        {
            DisposeConnector();
        }

        private void DisposeConnector()
        {
            if (_connector != null)
            {
                _connector.Dispose();
                _connector = null;
            }
        }
    }
}
