/*
 * Wraps one connector obtained from a connector provider and exposes it through the connection
 * interface. Open either reuses a pooled connector or creates and connects a new one. Close
 * returns a pooled connector to the pool or disconnects an unshared one, then drops the reference.
 * Whether pooling is used is fixed at construction by whether a pool was passed in. Members that
 * forward work to the connector first check that Open has succeeded, so Open must come before
 * them, and they throw again after Close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using NLog;
using ConnectionParameter=Torritix.QuickConnect.ServiceModel.Internal.ConnectionParameter;
using ConnectionParameterCollection=Torritix.QuickConnect.ServiceModel.Internal.ConnectionParameterCollection;
using ContainerEntry = Torritix.QuickConnect.UnifiedConnectorModel.ContainerEntry;

namespace Torritix.QuickConnect.Server
{
    internal class QcConnectorConnection: IQcConnectorConnection
    {
        #region Properties & Fields

        /// <summary>
        /// Shared by all instances; only Close writes to it.
        /// </summary>
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the ConnectorId used to resolve the connector and the ConnectionParameters
        /// passed to Connect, and is the key for pool lookups and returns.
        /// </summary>
        private Connection ConnectionConfig { get; set; }

        /// <summary>
        /// Null before Open, after Close, or when Open failed; CheckInternalConnection tests
        /// exactly this.
        /// </summary>
        private IQcConnector InternalConnection { get; set; }

        private IConnectorProvider ConnectorProvider { get; set; }

        private IQcConnectorPool ConnPool { get; set; }

        /// <summary>
        /// Derived from whether a pool was supplied, not read from the configuration's IsShared
        /// flag.
        /// </summary>
        private bool UseSharing { get; set; }

        /// <summary>
        /// Static, so one lock serializes pool access across every instance of this class, whatever
        /// configuration it uses.
        /// </summary>
        private static readonly object syncObject = new object();

        #endregion

        #region ctors

        public QcConnectorConnection(Connection connectionConfig, IConnectorProvider connectorProvider, IQcConnectorPool connPool)
        {
            ConnectionConfig = connectionConfig;
            ConnectorProvider = connectorProvider;
            ConnPool = connPool;
            // For example, the provider passes the cached pool when IsShared is true, which makes
            // this true; the two-argument constructor passes null, which makes it false.
            UseSharing = connPool != null;
        }

        /// <summary>
        /// Builds an unshared connection: each Open creates and connects its own connector, and
        /// Close disconnects it.
        /// </summary>
        public QcConnectorConnection( Connection connectionConfig, IConnectorProvider connector1Provider): this( connectionConfig, connector1Provider, null )
        {

        }

        #endregion

        public void Open()
        {
            var connConfig = ConnectionConfig;
            var parameters = connConfig.ConnectionParameters;
            IQcConnector connector;
            if( UseSharing )
            {
                IQcConnectorPool connectionPool = ConnPool;
                // Holding the lock across lookup, creation and Put keeps two threads opening the
                // same configuration from both missing the pool and each creating a connector.
                lock( syncObject )
                {
                    if( !connectionPool.TryGetConnectorInstance( connConfig, out connector ) )
                    {
                        connector = CreateNewInternalConnection( connConfig );
                        // Connect runs before Put, so only connectors that connected successfully
                        // reach the pool; if Connect throws, nothing is pooled and
                        // InternalConnection keeps its previous value.
                        connector.Connect( parameters );
                        // The new connector is both stored in the pool and used by this instance.
                        connectionPool.PutConnectorInstance( connConfig, connector );
                    }
                }
            }
            else
            {
                connector = CreateNewInternalConnection( connConfig );
                connector.Connect( parameters );   
            }
            // Assigned only after the connector is obtained and connected, so a failed Open leaves
            // this instance unopened.
            InternalConnection = connector;
        }

        public void Close()
        {
            var connector = InternalConnection;
            // If connection was not opened or broken.
            if( connector == null )
            {
                // Makes Close safe to call twice, or after a failed Open.
                log.Info( "Close is calling but the internal connection is absent so do nothing." );
                return;
            }

            if( UseSharing )
            {
                IQcConnectorPool connectionPool = ConnPool;
                Connection connConfig = ConnectionConfig;
                lock( syncObject )
                {
                    // A pooled connector is not disconnected here; it goes back to the pool keyed
                    // by the same configuration used in Open.
                    connectionPool.ReturnBackConnectorInstance( connConfig, connector );
                    log.Debug( "Connection was returned to pool." );
                }
            }
            else
            {
                // Unshared connectors are owned only by this instance, so they are disconnected
                // directly.
                connector.Disconnect();
            }

            // Cleared only after the return or disconnect succeeds; if either throws, the
            // reference stays set and Close can be retried.
            InternalConnection = null;
        }

        public bool IsConnected()
        {
            // Reports false rather than throwing when Open has not run, unlike the forwarding
            // members below.
            return InternalConnection != null && InternalConnection.IsConnected();
        }

        public AttributeSchemaCollection GetAttributes( string className )
        {
            CheckInternalConnection();
            return InternalConnection.GetAttributes( className );
        }

        public ClassSchemaCollection GetClasses()
        {
            CheckInternalConnection();
            return InternalConnection.GetClasses();
        }
        
        public ConnectionState State
        {
            get
            {
                // Falls back to Disconnected instead of throwing when there is no connector.
                return InternalConnection != null ? InternalConnection.State : ConnectionState.Disconnected;
            }
        }

        #region IInitialization

        public Boolean IsSupportedIInitialization
        {
            get
            {
                CheckInternalConnection();
                // Even this capability query throws when the connection is not opened.
                return InternalConnection.IsSupportedIInitialization;
            }
        }

        public SystemEntry Create( Request request, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.Create( request, attributesToLoad );
        }

        public SystemEntry Modify( SystemEntry targetObject, Request request, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.Modify( targetObject, request, attributesToLoad );
        }

        public SystemEntry Move( SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.Move( targetObject, request, attributesToLoad );
        }

        public SystemEntry Rename( SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.Rename( targetObject, request, attributesToLoad );
        }

        public void Delete( SystemEntry targetObject )
        {
            CheckInternalConnection();
            InternalConnection.Delete( targetObject );
        }

        /// <summary>
        /// Write-only: the value is passed straight to the connector, so it must be set after Open
        /// and is lost once the connector is replaced by another Open.
        /// </summary>
        public QcAttributeNameCollection IdAttributes
        {
            set
            {
                CheckInternalConnection();
                InternalConnection.IdAttributes = value;
            }
        }
        
        #endregion

        #region IBrowse

        public ContainerEntry LookupContainerById( String containerId )
        {
            CheckInternalConnection();
            return InternalConnection.LookupContainerById( containerId );
        }

        public ContainerEntry LookupContainerByPath( String path )
        {
            CheckInternalConnection();
            return InternalConnection.LookupContainerByPath( path );
        }

        public IEnumerable<ContainerEntry> GetChildren( ContainerEntry rootContainer )
        {
            CheckInternalConnection();
            // The returned sequence comes from the connector; if it is enumerated lazily, that
            // happens after this check and possibly after Close.
            return InternalConnection.GetChildren( rootContainer );
        }

        public Boolean IsParent( ContainerEntry parentContainer, ContainerEntry possibleChildContainer )
        {
            CheckInternalConnection();
            return InternalConnection.IsParent( parentContainer, possibleChildContainer );
        }

        public Boolean IsParent( ContainerEntry parentContainer, SystemEntry possibleChild )
        {
            CheckInternalConnection();
            return InternalConnection.IsParent( parentContainer, possibleChild );
        }

        #endregion

        #region IImport

        public IEnumerable<SystemEntry> Import( ImportContext context )
        {
            CheckInternalConnection();
            // Same as GetChildren: only the call itself is guarded, not later enumeration of the
            // result.
            return InternalConnection.Import( context );
        }

        public SystemEntry ReimportObject( SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.ReimportObject( objectToReimport, attributesToLoad );
        }
        #endregion

        #region IObjectReferenceAttributesSupport

        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues( SystemEntry targetObject, String attributeName, QcAttributeNameCollection attributesToLoad )
        {
            CheckInternalConnection();
            return InternalConnection.GetObjectReferenceAttributeValues( targetObject, attributeName, attributesToLoad );
        }

        public void UpdateObjectReferenceAttributeValues( SystemEntry targetObject, String attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values )
        {
            CheckInternalConnection();
            InternalConnection.UpdateObjectReferenceAttributeValues( targetObject, attributeName, operation, values );
        }

        #endregion

        #region IConnectionPointSupport

        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints( Guid protocolGuid )
        {
            CheckInternalConnection();
            return InternalConnection.EnumerateConnectionPoints( protocolGuid );
        }

        public void SaveConnectionPoint( IConnectionPointDescription connectionPointDescription )
        {
            CheckInternalConnection();
            InternalConnection.SaveConnectionPoint( connectionPointDescription );
        }

        public void DeleteConnectionPoint( IConnectionPointDescription connectionPointDescription )
        {
            CheckInternalConnection();
            InternalConnection.DeleteConnectionPoint( connectionPointDescription );
        }
        
        #endregion

        #region ISyncStatusHandler

        public void HandleObjectSyncStatus( ObjectSyncStatus status )
        {
            CheckInternalConnection();
            InternalConnection.HandleObjectSyncStatus( status );
        }
        #endregion

        #region IDBConnector

        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            CheckInternalConnection();
            // These database queries take their own parameter collection, separate from the one
            // used to connect.
            return InternalConnection.GetDatabases( connectionParameters );
        }

        public IEnumerable<string> GetServers()
        {
            CheckInternalConnection();
            return InternalConnection.GetServers();
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            CheckInternalConnection();
            return InternalConnection.GetTables( connectionParameters );
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            CheckInternalConnection();
            // The query text and row limit are passed through unchanged.
            return InternalConnection.PreviewQuery( queryContainer, limitCount );
        }

        #endregion


        #region Private and Protected Methods

        /// <summary>
        /// Creates new internal connection.
        /// </summary>
        /// <param name="connectionConfig">Connection configuration.</param>
        private IQcConnector CreateNewInternalConnection( Connection connectionConfig )
        {
            // Resolves the connector through the provider given at construction; this does not
            // connect it, which Open does next.
            string connectorId = ConnectionConfig.ConnectorId;
            IQcConnector connector = ConnectorProvider.GetConnectorById( connectorId );
            return connector;
        }

        /// <summary>
        /// Checks using flag.
        /// </summary>
        private bool CheckSharing( Connection connectionConfig )
        {
            return connectionConfig.IsShared;
        }

        /// <summary>
        /// Checks InternalConnection for NULL.
        /// </summary>
        private void CheckInternalConnection()
        {
            // The single guard shared by every forwarding member, so all of them fail with the
            // same QcException before Open or after Close.
            if( InternalConnection == null )
                throw new ServiceModel.QcException( "Connection is not opened!" );
        }
        #endregion
        
    }
}
