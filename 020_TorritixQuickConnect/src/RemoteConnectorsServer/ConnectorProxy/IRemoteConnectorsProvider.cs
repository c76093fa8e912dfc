namespace Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy {
    /// <summary>
    /// Creates the connectors that the remote connectors server serves.
    /// </summary>
    public interface IRemoteConnectorsProvider {
        IRemoteConnector GetConnectorById(string connectorId);
    }
}
