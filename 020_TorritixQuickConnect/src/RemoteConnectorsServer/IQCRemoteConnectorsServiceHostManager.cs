namespace Torritix.QuickConnect.RemoteConnectorsServer {
    /// <summary>
    /// Opens and closes the WCF hosts of the remote connectors server.
    /// </summary>
    public interface IQCRemoteConnectorsServiceHostManager {
        bool Open();

        void Close();
    }
}
