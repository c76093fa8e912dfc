using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// State of a server-side connector wrapper; Connect sets Connected, Disconnect sets Disconnected.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    /// <summary>
    /// A connector as the server uses it (QcConnector over a local connector, QcRemoteConnector over
    /// a remote one, and the caching and thread-safe wrappers around either): the connector
    /// contracts, plus export through the service model's requests and schemas as collections.
    /// </summary>
    public interface IQcConnector : IConnect, IInitialization, IBrowse, IImport, IObjectReferenceAttributesSupport,
        IConnectionPointSupport, ISyncStatusHandler, IDBConnector
    {
        ConnectionState State { get; }

        bool IsSupportedIInitialization { get; }

        AttributeSchemaCollection GetAttributes(string className);

        ClassSchemaCollection GetClasses();

        SystemEntry Create(Request request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Modify(SystemEntry targetObject, Request request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad);

        SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad);

        void Delete(SystemEntry targetObject);
    }

    /// <summary>
    /// Hands out connectors and their descriptions, from this machine or from a remote connectors server.
    /// </summary>
    public interface IConnectorProvider : IConnectorInfoProvider
    {
        IQcConnector GetConnector(QcConnectorInfo info);

        IQcConnector GetConnectorById(string id);
    }

    /// <summary>
    /// Chooses the connector provider that a connection's configuration asks for.
    /// </summary>
    public interface IConnectorProvidersFactory
    {
        IConnectorProvider CreateConnectorProvider(Connection connConfig);
    }

    /// <summary>
    /// A place connectors are found in (the server's own folder, a remote server).
    /// </summary>
    public interface IConnectorsSource
    {
        Guid id { get; }

        string Name { get; }

        string Description { get; }

        string Location { get; set; }

        IEnumerable<QcConnectorInfo> GetConnectorInfos();

        IQcConnector GetConnector(QcConnectorInfo info);
    }

    /// <summary>
    /// Holds the pool that shared connections take their connectors from.
    /// </summary>
    internal interface IConnectionPoolProvider
    {
        IQcConnectorPool CachedConnectorsPool { get; }
    }
}
