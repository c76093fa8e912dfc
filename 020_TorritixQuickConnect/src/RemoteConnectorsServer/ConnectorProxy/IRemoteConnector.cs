using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy {
    /// <summary>
    /// One connector served to remote clients, with every capability interface available whether
    /// or not the wrapped connector implements it.
    /// </summary>
    public interface IRemoteConnector : IConnect, IInitialization, IBrowse, IImport, IExport, IObjectReferenceAttributesSupport, IConnectionPointSupport, ISyncStatusHandler, IDBConnector, ISchema {
        bool IsSupportedIInitialization { get; }
    }
}
