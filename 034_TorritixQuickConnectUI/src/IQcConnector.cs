/*
 * Declares the connection state values, an internal cache contract for schema data, and the
 * connector interface the UI calls to connect, browse containers, read schema classes and
 * attributes, and preview entries.
 */
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.ServiceModel;
using Torritix.QuickConnect.Common;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;

namespace Torritix.QuickConnect.UI
{
    public enum ConnectionState
    {
        Connected,
        Disconnected
    }

    /// <summary>
    /// Entries are keyed by a connection together with its parameter collection, and attribute
    /// entries also by class name, so each Set call has a matching TryGet call for reading the
    /// entry back.
    /// </summary>
    internal interface IConnectionsSchemaCache
    {
        bool TryGetCachedConnectionSchemaClasses(Connection connection, IConnectionParameterCollection connectionParameters, out ClassSchemaCollection cachedSchemaClasses);
        bool TryGetCachedConnectionSchemaAttributes(Connection connection, IConnectionParameterCollection connectionParameters, string className, out AttributeSchemaCollection cachedSchemaAttributes);
        void SetCachedConnectionSchemaClasses(Connection connection, IConnectionParameterCollection connectionParameters, ClassSchemaCollection schemaClasses);
        void SetCachedConnectionSchemaAttributes(Connection connection, IConnectionParameterCollection connectionParameters, string className, AttributeSchemaCollection schemaAttributes);
    }

    public interface IQcConnector : UnifiedConnectorModel.UI.IConnectorProxy, IConnect, ISchema, IImport, IBrowse, System.IDisposable
    {
        ConnectionState State { get; }

        string ConnectorId { get; }

        Connection Connection { get; }

        void Connect(Connection connection);
        /// <summary>
        /// BrowseInit takes the root container. BrowseNext then takes a page size and reports
        /// through isLastPage whether this was the final page.
        /// </summary>
        bool BrowseInit(ContainerEntry rootContainer);
        List<ContainerEntry> BrowseNext(int count, out bool isLastPage);
        AttributeSchemaCollection GetAttributesCollection(string className);
        ClassSchemaCollection GetClassesCollection();
        /// <summary>
        /// The maxCount argument sets the maximum number of entries requested, and attributesToLoad
        /// names the attributes to read for each entry.
        /// </summary>
        List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount);
    }
}
