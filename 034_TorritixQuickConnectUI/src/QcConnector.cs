using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.UI;
using System.ServiceModel;

namespace Torritix.QuickConnect.UI
{
    /// <summary>
    /// Represents UI connector.
    /// </summary>
    public class QcConnector : IQcConnector
    {
        private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();

        private string connectorId;
        private IConnectionsSchemaCache schemaCache;
        private IConnectionParameterCollection currentConnectionParameters;
        /// <summary>
        /// Each connector creates its own proxy client when it is constructed. Swap and Dispose are
        /// the only members that replace or close it.
        /// </summary>
        private ConnectorProxyClient channel = UIClientFactory.CreateConnectorProxyClient();
        private ConnectionState state = ConnectionState.Disconnected;
        private Connection currentConnection;

        /// <summary>
        /// The constructor is internal, so instances are created inside this assembly, as
        /// ConnectorsManager does, with a cache shared between them.
        /// </summary>
        internal QcConnector(IConnectionsSchemaCache schemaCache)
        {
            this.schemaCache = schemaCache;
        }

        /// <summary>
        /// Gets or sets ConnectorId of current connection.
        /// </summary>
        public string ConnectorId
        {
            get
            {
                return this.connectorId;
            }

            set
            {
                // Changing the id while connected disconnects first, since the open channel
                // belongs to the old connector. No reconnect follows.
                if (State == ConnectionState.Connected)
                {
                    Disconnect();
                }

                this.connectorId = value;
            }
        }


        /// <summary>
        /// Gets or sets the current connection.
        /// </summary>
        public Connection Connection
        {
            get
            {
                return this.currentConnection;
            }

            set
            {
                // value must not be null: value.ConnectorId would throw, after any disconnect has
                // already happened.
                if (State == ConnectionState.Connected)
                {
                    Disconnect();
                }

                // Setting Connection overwrites ConnectorId too, so the two stay consistent.
                this.connectorId = value.ConnectorId;
                currentConnection = value;
            }
        }




        /// <summary>
        /// Exchanges every field, including the live channel and its state. Each object takes over
        /// the other's session without any disconnect or reconnect.
        /// </summary>
        public virtual void Swap(QcConnector connector)
        {
            var id = this.connectorId;
            this.connectorId = connector.connectorId;
            connector.connectorId = id;
            var channel = this.channel;
            this.channel = connector.channel;
            connector.channel = channel;
            var connectionState = this.state;
            this.state = connector.state;
            connector.state = connectionState;
            var cache = this.schemaCache;
            this.schemaCache = connector.schemaCache;
            connector.schemaCache = cache;
            var pars = this.currentConnectionParameters; 
            this.currentConnectionParameters = connector.currentConnectionParameters;
            connector.currentConnectionParameters = pars;
            var connection = this.currentConnection;
            this.currentConnection = connector.currentConnection;
            connector.currentConnection = connection;
        }



        /// <summary>
        /// Gets the state of the connection.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                return state;
            }
        }

        /// <summary>
        /// Connects channel to the connector using saved user credentials.
        /// </summary>
        /// <param name="connConfig">encapsulates connection parameters.</param> 
        public void Connect(Connection connConfig)
        {
            // Connecting again always drops the current session first.
            if(this.state == ConnectionState.Connected)
            {
                this.Disconnect();
            }
            // State and parameters change only after channel.Connect returns. If it throws, the
            // connector stays Disconnected with no parameters.
            this.channel.Connect(connConfig);
            // The cast throws InvalidCastException if ConnectionParameters does not implement
            // IConnectionParameterCollection. This overload does not set Connection, so schema
            // caching keys on whatever Connection was set before, together with the stored
            // parameters.
            var connectionParameterCollection = (IConnectionParameterCollection)connConfig.ConnectionParameters;
            this.currentConnectionParameters = connectionParameterCollection.Clone();
            this.state = ConnectionState.Connected;
        }

        /// <summary>
        /// Connects channel to the connector using saved user credentials.
        /// </summary>
        /// <param name="connectionParameters">encapsulates connection parameters.</param>
        public void Connect(IConnectionParameterCollection connectionParameters)
        {
            if (this.state == ConnectionState.Connected)
            {
                this.Disconnect();
            }
            // Without a Connection, the connector id and the parameters are sent directly.
            if (this.Connection == null)
            {
                this.channel.Connect(connectorId, connectionParameters);
            }
            else
            {
                // A clone is sent so the stored Connection keeps its own parameters. Only entries
                // that are ConnectionParameter instances are sent; other entries are left out.
                var connection = this.Connection.Clone();
                connection.ConnectionParameters.Clear();
                foreach (var par in connectionParameters)
                {

                    var qcPar = par as ConnectionParameter;
                    if (qcPar != null)
                    {
                        connection.ConnectionParameters.Add(qcPar);
                    }
                    
                }
                this.channel.Connect(connection);
            }
            // The stored parameters come from the full collection, including entries skipped
            // above, and take part in the schema cache key.
            this.currentConnectionParameters = connectionParameters.Clone();
            this.state = ConnectionState.Connected;
        }

        /// <summary>
        /// Disconnect from the connector, ignores exceptions.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                // The remote disconnect is made only when connected. Any failure is logged as a
                // warning and swallowed.
                if (this.state == ConnectionState.Connected)
                {
                    this.channel.Disconnect();
                }
            }
            catch (Exception exception)
            {
                log.WarnException("Disconnect failed!", exception);
            }
            finally
            {
                // Always runs, so the connector ends Disconnected and without parameters even if
                // the remote call failed. Connection and ConnectorId are kept for a later Connect.
                this.currentConnectionParameters = null;
                this.state = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Inits a browse session and returns true if some content is available for browsing.
        /// </summary>
        /// <param name="rootContainer">The container to start with</param>
        /// <returns>True if the is some content to browse at root container</returns>
        public bool BrowseInit(ContainerEntry rootContainer)
        {
            // Throws InvalidOperationException before the channel is touched when the connector is
            // not connected.
            this.CheckStateIsConnected();
            return this.channel.BrowseInit(rootContainer);
        }

        /// <summary>
        /// Repeatedly calls returning itself. Result is indicating last page to readed.
        /// </summary>
        /// <param name="count">maximum count of values trying to be returned. The count of values returned could be less or equal to value given</param>
        /// <param name="isLastPage">Determines weather reading result is a last page.</param>
        /// <returns>Objects loaded.</returns>
        public List<ContainerEntry> BrowseNext(int count, out bool isLastPage)
        {
            this.CheckStateIsConnected();
            // count is an upper bound per call. The caller keeps calling until isLastPage is true.
            return this.channel.BrowseNext(count, out isLastPage);
        }

        /// <summary>
        /// This method returns system entries as they are imported.
        /// </summary>
        /// <param name="objectType">Object type of objects to be imported.</param>
        /// <param name="attributesToLoad">Attributes to be loaded.</param>
        /// <param name="maxCount">Max count of system entries to be returned.</param>
        /// <returns>Collection of <see cref="SystemEntry"/> with loaded data.</returns>
        public List<SystemEntry> Preview(string objectType, List<string> attributesToLoad, int maxCount)
        {
            this.CheckStateIsConnected();
            return this.channel.Preview(objectType, attributesToLoad, maxCount);
        }

        /// <summary>
        /// Releases unmanaged resources and performs optional release of managed objects. 
        /// </summary>
        public void Dispose()
        {
            // Disconnect swallows its own failures, so the channel is always closed. A close
            // failure is logged and swallowed as well.
            this.Disconnect();
            try
            {
                this.channel.Close();
            }
            catch (Exception exception)
            {
                log.WarnException("Failed to close connection.", exception);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException if ConnectionState is not Connected
        /// </summary>
        private void CheckStateIsConnected()
        {
            if (this.state != ConnectionState.Connected)
                throw new InvalidOperationException("Connector is not in connected state.");
        }

        #region IConnect Members

        /// <summary>
        /// Checks if a connector object is connected to the connector process.
        /// </summary>
        /// <returns>True/False indicating whether connection object is connected to connector process.</returns>
        public bool IsConnected()
        {
            return this.state == ConnectionState.Connected;
        }

        #endregion

        #region ISchema Members

        /// <summary>
        /// Retrieves the classes supported by the connected connection.
        /// </summary>
        /// <returns>Collection of <see cref="ClassSchemaDefinition"/> encapsulating schema for the connection.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            return this.GetClassesCollection();
        }

        /// <summary>
        /// Retrieves the attributes supported by the connected connection for a specific class.
        /// </summary>
        /// <param name="className">The name of the class.</param>
        /// <returns>Collection of <see cref="AttributeSchemaDefinition"/> encapsulating seceme for the connection and class specified.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            return this.GetAttributesCollection(className);
        }

        /// <summary>
        /// Retrieves the attributes supported by the connected connection for a specific class.
        /// </summary>
        /// <param name="className">The name of the class.</param>
        /// <returns>Instance of <see cref="AttributeSchemaCollection"/> containing all attributes.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public AttributeSchemaCollection GetAttributesCollection(string className)
        {
            this.CheckStateIsConnected();

            AttributeSchemaCollection collection = null;
            // The cache key is the Connection, the parameters captured at Connect, and the class
            // name. On a miss the connector is asked and the result is stored, so later calls with
            // the same key skip the remote call.
            if (!this.schemaCache.TryGetCachedConnectionSchemaAttributes(this.Connection, this.currentConnectionParameters, className, out collection))
            {
                collection = this.channel.GetAttributes(className);
                this.schemaCache.SetCachedConnectionSchemaAttributes(this.Connection, this.currentConnectionParameters, className, collection);
            }

            return collection;
        }

        public ClassSchemaCollection GetClassesCollection()
        {
            this.CheckStateIsConnected();

            ClassSchemaCollection collection;
            // Same caching as for attributes, keyed without a class name.
            if (!this.schemaCache.TryGetCachedConnectionSchemaClasses(this.Connection, this.currentConnectionParameters, out collection))
            {
                collection = this.channel.GetClasses();
                this.schemaCache.SetCachedConnectionSchemaClasses(this.Connection, this.currentConnectionParameters, collection);
            }

            return collection;
        }

        #endregion

        #region IImport Members

        /// <summary>
        /// Imports entries from connection.
        /// </summary>
        /// <param name="context">User configured <see cref="ImportContext"/>.</param>
        /// <returns>
        /// Collection of <see cref="SystemEntry"/> containing imported information.
        /// </returns>
        /// <exception cref="InvalidOperationException">Connector is not connected.</exception>
        /// <exception cref="CommunicationException">Communication failed.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            // This is an iterator, so nothing runs until enumeration starts, not even creating the
            // import channel. Each enumeration opens a new channel. A null AttributesToLoad or
            // ScopeConfiguration makes the List constructor throw ArgumentNullException.
            Guid importChannelId = this.channel.CreateImportChannel(context.ObjectType, new List<string>(context.AttributesToLoad), new List<ScopeEntry>(context.ScopeConfiguration), null);

            try
            {
                IList<SystemEntry> importedObjectChunk;
                do
                {
                    // Entries are fetched ten at a time, and the loop stops at the first chunk
                    // with fewer than ten. For 25 entries the calls return 10, 10 and 5; for 20
                    // entries they return 10, 10 and an empty chunk.
                    importedObjectChunk = this.channel.GetImportedObjects(importChannelId, 10);
                    foreach (var entry in importedObjectChunk)
                    {
                        yield return entry;
                    }
                }
                while (importedObjectChunk.Count >= 10);
            }
            finally
            {
                // Runs when enumeration completes, throws, or its enumerator is disposed early, as
                // on a break out of a foreach. The remote channel is released in each of these
                // cases.
                this.channel.DisposeChannel(importChannelId);
            }
        }

        /// <summary>
        /// Retrieves a particular entry directly from data origin.
        /// </summary>
        /// <param name="objectToReimport">The <see cref="SystemEntry"/> to retrieve data for.</param>
        /// <param name="attributesToLoad">The attributes to retrieve.</param>
        /// <returns>A <see cref="SystemEntry"/> containing retireved data.</returns>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            return this.channel.ReimportObject(objectToReimport, new List<string>(attributesToLoad));
        }

        #endregion

        #region IBrowse Members

        /// <summary>
        /// Finds container from connector by id.
        /// </summary>
        /// <param name="containerId">Id of searched entry.</param>
        /// <returns>Found <see cref="ContainerEntry"/> instance.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public ContainerEntry LookupContainerById(string containerId)
        {
            return this.channel.LookupContainerById(containerId);
        }

        /// <summary>
        /// Finds container from connector by path.
        /// </summary>
        /// <param name="path">Path of searched entry.</param>
        /// <returns>Found <see cref="ContainerEntry"/> instance.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public ContainerEntry LookupContainerByPath(string path)
        {
            return this.channel.LookupContainerByPath(path);
        }

        /// <summary>
        /// Obtains children of parent specified.
        /// </summary>
        /// <param name="rootContainer">Container entry to obtain children for.</param>
        /// <returns>Collection of <see cref="ContainerEntry"/> containing the children found.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            // Same deferred pattern as Import: the children channel opens only when enumeration
            // starts, and a new one opens for each enumeration.
            Guid channelId = this.channel.CreateChildrenChannel(rootContainer);
            try
            {
                IList<ContainerEntry> chunk;
                do
                {
                    // Children are fetched ten at a time. Seven children take one call; exactly
                    // ten take two, the second returning an empty chunk.
                    chunk = this.channel.GetChildren(channelId, 10);

                    foreach (ContainerEntry entry in chunk)
                    {
                        yield return entry;
                    }
                }
                while (chunk.Count >= 10);
            }
            finally
            {
                // Releases the children channel on completion, on an exception, or when the
                // enumerator is disposed early.
                this.channel.DisposeChannel(channelId);
            }
        }

        /// <summary>
        /// Determines wheather specified parentContainer is a parent of possibleChild parameter. 
        /// </summary>
        /// <param name="parentContainer">Represents container to be parent.</param>
        /// <param name="possibleChild">Represents potential child for the parentContainer.</param>
        /// <returns>Returns true if possibleChild is a child entry of parentContainer, false otherwise.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return this.channel.IsParent(parentContainer, possibleChild);
        }

        /// <summary>
        /// Determines wheather specified parentContainer is a parent of possibleChild parameter. 
        /// </summary>
        /// <param name="parentContainer">Represents container to be parent.</param>
        /// <param name="possibleChildContainer">Represents potential child for the parentContainer.</param>
        /// <returns>Returns true if possibleChild is a child entry of parentContainer, false otherwise.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return this.channel.IsParent(parentContainer, possibleChildContainer);
        } 
        #endregion

        #region IDBConnector Members

        /// <summary>
        /// Finds all server names given by connection identifier.
        /// </summary>
        /// <returns>Collection of strings containing servers found.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<string> GetServers()
        {
            return this.channel.GetServers();
        }

        /// <summary>
        /// Obtains databases specified by provided connection parameters.
        /// </summary>
        /// <param name="connectionParameters">Connection parameters used to search databases.</param>
        /// <returns>Collection of <see cref="string"/> containing database names found.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            return this.channel.GetDatabases(connectionParameters);
        }

        /// <summary>
        /// Retrieves tables from provided database.
        /// </summary>
        /// <param name="connectionParameters">Connection parameters used to find tables.</param>
        /// <returns>Collection of <see cref="string"/> containing tables found.</returns>
        /// <exception cref="InvalidOperationException">Connection is not connected.</exception>
        /// <exception cref="CommunicationException">Cannot communicate with connector.</exception>
        /// <exception cref="ConnectorException">Connector process failure.</exception>
        /// <exception cref="TimeoutException">Connector process timed out.</exception>
        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            return this.channel.GetTables(connectionParameters);
        }

        /// <summary>
        /// This method allows to preview execution of query using provided connection parameters.
        /// </summary>
        /// <param name="queryContainer">Query container object.</param>
        /// <param name="limitCount">Count limit value for the query.</param>
        /// <returns>Collection of arrays representing result values.</returns>
        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            return this.channel.PreviewQuery(queryContainer, limitCount);
        }

        #endregion
    }
}
