using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// One connection to a connector as the execution, password and connection point jobs use it:
    /// opened and closed by the caller, with the connector's capabilities forwarded.
    /// </summary>
    public interface IQcConnectorConnection : IInitialization, IBrowse, IImport, IObjectReferenceAttributesSupport,
                                                IConnectionPointSupport, ISyncStatusHandler, IDBConnector
    {
        void Open();

        void Close();

        bool IsConnected();

        AttributeSchemaCollection GetAttributes(string className);

        ClassSchemaCollection GetClasses();

        ConnectionState State { get; }

        bool IsSupportedIInitialization { get; }

        SystemEntry Create(Request request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Modify(SystemEntry targetObject, Request request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad);

        void Delete(SystemEntry targetObject);
    }

    /// <summary>
    /// Hands out unopened connections for connection configurations.
    /// </summary>
    internal interface IConnectorConnectionProvider
    {
        QcConnectorConnection GetConnection(Connection connConfig);
    }
}
