/*
 * Forwards IQcConnector calls through a WCF duplex proxy to a connector hosted by a remote
 * service. Connect must run first: it builds the client from the factory with a callback bound to
 * the shared SyncHistoryChannelManager, binds the remote side to the connector id and connects,
 * and Disconnect tears this down again. Enumerating members open a channel on the remote side,
 * pull pages of 10 items until a short page arrives, and dispose the channel when enumeration
 * ends. Reference values to update travel the other way: they are queued locally and the remote
 * side pulls them through ConnectorProxyReferenceAttributesCallback. Entries and requests pass
 * through ConnectorDecryptionHelper on the way in or out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.ServerCommon.Properties;
using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServerCommon;
using Torritix.QuickConnect.Server.ServiceEnvironments;

namespace Torritix.QuickConnect.Server
{
    /// <summary>
    /// This is connector proxy for remote accessing via QcRemoteConnectors.
    /// Methods of this class call another connector via the standard "unified" interface,
    /// but invocation passes through the network to another service.
    /// </summary>
    public class QcRemoteConnector : IQcConnector
    {
        protected static readonly Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Id of the remote connector; set once in the constructor and sent through SetConnector on
        /// every Connect.
        /// </summary>
        private string _connectorId;
        // Connector for IConnector proxy creating
        private QcRemoteConnectorsClientFactory clientFactory;
        // Used as connection to connector via QcRemoteConnectors service
        private IRemoteConnectorProxy _remoteConnectorProxy;
        /// <summary>
        /// Owns the client channel behind _remoteConnectorProxy; Disconnect disposes it after the
        /// remote Disconnect call.
        /// </summary>
        private ClientWrapper<IRemoteConnectorProxy> _remoteConnectorProxyWrapper;

        /// <summary>
        /// Holds value sequences for UpdateObjectReferenceAttributeValues under generated ids; the
        /// callback built in Connect reads from this same instance, which is how the remote side
        /// reaches those values.
        /// </summary>
        private readonly SyncHistoryChannelManager _channelManager = new SyncHistoryChannelManager();
        
        /// <summary>
        /// A null or empty id is rejected here, but clientFactory is not checked, so a null factory
        /// fails only when Connect uses it.
        /// </summary>
        public QcRemoteConnector(string connectorId, QcRemoteConnectorsClientFactory clientFactory)
        {
            if (string.IsNullOrEmpty(connectorId))
            {
                throw new ArgumentNullException("connectorId");
            }
            this._connectorId = connectorId;
            this.clientFactory = clientFactory;            
        }
        /// <summary>
        /// Forwards the schema request as is; neither the class name nor the returned schema is
        /// converted.
        /// </summary>
        public AttributeSchemaCollection GetAttributes(string className)
        {
            AttributeSchemaCollection attrs = this._remoteConnectorProxy.GetAttributes(className);
            return attrs;
        }
        public ClassSchemaCollection GetClasses()
        {
            ClassSchemaCollection classes = this._remoteConnectorProxy.GetClasses();
            return classes;
        }

        /// <summary>
        /// Reflects only this object's own calls: it becomes Connected after a successful Connect
        /// and Disconnected after any Disconnect. Only IsConnected asks the remote side.
        /// </summary>
        private ConnectionState state = ConnectionState.Disconnected;
        public ConnectionState State
        {
            get
            {
                return this.state;
            }
        }

        public bool IsSupportedIInitialization
        {
            get
            {
                // Throws QcServiceException before Connect or after Disconnect; otherwise the
                // answer comes from the remote connector.
                CheckConnectorProxy(this._remoteConnectorProxy);
                return _remoteConnectorProxy != null && this._remoteConnectorProxy.IsSupportedIInitialization();
            }
        }

        public void Connect(IConnectionParameterCollection connectionParameters)
        {            
            // Decrypts a clone, so the caller's collection keeps its encrypted values; only the
            // decrypted copy is sent to the remote service.
            var copyOfConnectionParameters = connectionParameters.Clone();
            ConnectorDecryptionHelper.DecryptConnectionParameters(copyOfConnectionParameters);

            // The callback shares _channelManager, so the remote side can pull the reference
            // values that UpdateObjectReferenceAttributeValues queued.
            var callback = new ConnectorProxyReferenceAttributesCallback(_channelManager);
            _remoteConnectorProxyWrapper = this.clientFactory.CreateRemoteConnectorProxyClient(new InstanceContext(callback));
            _remoteConnectorProxy = _remoteConnectorProxyWrapper.Client;

            // The remote side is bound to the connector id before the connection parameters are
            // sent.
            this._remoteConnectorProxy.SetConnector(this._connectorId);
            this._remoteConnectorProxy.Connect(copyOfConnectionParameters);

            // Set only after both remote calls return; if either throws, the state stays as it
            // was.
            this.state = ConnectionState.Connected;
        }

        /// <summary>
        /// Errors from the remote call or from disposal are logged as warnings and not rethrown,
        /// and the state becomes Disconnected in every case. If the remote Disconnect throws, the
        /// proxy field and the wrapper both stay set and the wrapper is not disposed.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                try
                {
                    if (this._remoteConnectorProxy != null)
                    {
                        this._remoteConnectorProxy.Disconnect();
                        this._remoteConnectorProxy = null;
                    }
                    if (this._remoteConnectorProxyWrapper != null)
                    {
                        this._remoteConnectorProxyWrapper.Dispose();
                        this._remoteConnectorProxyWrapper = null;
                    }
                }
                catch (Exception ex)
                {
                    log.WarnException("Disconnect failed!", ex);
                }
            }
            finally
            {
                this.state = ConnectionState.Disconnected;
            }
        }

        public bool IsConnected()
        {
            // Returns false without a remote call when there is no proxy, rather than throwing the
            // way the other members do.
            bool isConnected = this._remoteConnectorProxy != null && this._remoteConnectorProxy.IsConnected();
            return isConnected;
        }

        public QcAttributeNameCollection IdAttributes
        {
            set
            {
                CheckConnectorProxy(this._remoteConnectorProxy);
                this._remoteConnectorProxy.SetIdAttributes(value);
            }
        }

        public ContainerEntry LookupContainerById(string containerId)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            return this._remoteConnectorProxy.LookupContainerById(containerId);
        }

        public ContainerEntry LookupContainerByPath(string path)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            return this._remoteConnectorProxy.LookupContainerByPath(path);
        }

        /// <summary>
        /// An iterator, so nothing runs until the first MoveNext, including the proxy check and
        /// channel creation. Pages of 10 are fetched until one comes back short: 23 children give
        /// pages of 10, 10 and 3, and the loop stops after the 3. An exact multiple such as 20
        /// needs a third call that returns 0. The finally disposes the remote channel when
        /// enumeration completes or when the caller disposes the enumerator early.
        /// </summary>
        public IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            Guid channelId = this._remoteConnectorProxy.CreateChildrenChannel(rootContainer);
            try
            { 
                while (true)
                {
                    IList<ContainerEntry> objs = this._remoteConnectorProxy.GetChildren(channelId, 10);
                    foreach (ContainerEntry obj in objs)
                    {
                        yield return obj;
                    }
                    if (objs.Count < 10)
                    {
                        break;
                    }
                }                
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);                
            } 
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            return this._remoteConnectorProxy.IsParent(parentContainer, possibleChildContainer);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            return this._remoteConnectorProxy.IsParent(parentContainer, possibleChild);
        }

        public IEnumerable<SystemEntry> Import(ImportContext context)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            // The attribute list and scope are copied into lists once, when the channel opens.
            Guid channelId = this._remoteConnectorProxy.CreateImportChannel(context.ObjectType, context.AttributesToLoad.ToList(), context.ScopeConfiguration.ToList());
            try
            {
                while (true)
                {
                    IList<SystemEntry> objs = this._remoteConnectorProxy.GetImportedObjects(channelId, 10);
                    foreach (SystemEntry obj in objs)
                    {
                        // Unlike GetChildren, each imported entry is converted from connector to
                        // engine form as it is yielded.
                        yield return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(obj);
                    }
                    if (objs.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }

        /// <summary>
        /// The entry to reimport is sent unconverted; only the returned entry is converted to
        /// engine form.
        /// </summary>
        public SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this._remoteConnectorProxy.ReimportObject(objectToReimport, attributesToLoad.ToList()));
        }

        public SystemEntry Create(Request request, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            // The provision request is converted to connector form before sending, and the created
            // entry is converted back.
            Request _request = ConnectorDecryptionHelper.ConvertProvisionRequestFromEngineToConnector(request);
            return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this._remoteConnectorProxy.CreateObject(_request, attributesToLoad.ToList()));
        }

        public SystemEntry Modify(SystemEntry targetObject, Request request, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);

            Request remoteRequest;
            // Only Update and Deprovision are accepted; any other type throws before any remote
            // call is made.
            switch (request.Type)
            {
                case RequestType.Update:
                    remoteRequest = ConnectorDecryptionHelper.ConvertUpdateRequestFromEngineToConnector(request);
                    break;
                case RequestType.Deprovision:
                    remoteRequest = ConnectorDecryptionHelper.ConvertDeprovisionRequestFromEngineToConnector(request);
                    break;
                default:
                    throw new InvalidOperationException("not supported request type.");
            }
            // As with the other provisioning calls, the result is converted back before it
            // reaches the engine.
            return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this._remoteConnectorProxy.ModifyObject(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), remoteRequest, attributesToLoad.ToList()));
        }

        /// <summary>
        /// Only ParentPath is read from the move request; it is sent wrapped in an UpdateRequest
        /// inside a Request.
        /// </summary>
        public SystemEntry Move(SystemEntry targetObject, IMoveRequest request, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);

            UpdateRequest updateRequest = new UpdateRequest() { ParentPath = request.ParentPath };
            var requestToSend = new Request(updateRequest);
            return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this._remoteConnectorProxy.MoveObject(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), requestToSend, attributesToLoad.ToList()));
        }

        /// <summary>
        /// Copies the new name and each alternative name into an UpdateRequest; the target entry
        /// goes out in connector form and the result comes back in engine form.
        /// </summary>
        public SystemEntry Rename(SystemEntry targetObject, IRenameRequest request, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);

            UpdateRequest updateRequest = new UpdateRequest() { Name = request.Name };
            foreach (string altName in request.AlternativeNames)
            {
                updateRequest.AlternativeNames.Add(altName);
            }
            var requestToSend = new Request(updateRequest);
            return ConnectorDecryptionHelper.ConvertFromConnectorToEngine(this._remoteConnectorProxy.RenameObject(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject), requestToSend, attributesToLoad.ToList()));
        }

        public void Delete(SystemEntry targetObject)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            this._remoteConnectorProxy.DeleteObject(ConnectorDecryptionHelper.ConvertFromEngineToConnector(targetObject));
        }
        /// <summary>
        /// Uses the same deferred paging and channel disposal as GetChildren; the entries are
        /// yielded without conversion.
        /// </summary>
        public IEnumerable<SystemEntry> GetObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeNameCollection attributesToLoad)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            Guid channelId = this._remoteConnectorProxy.CreateObjectReferenceAttributValuesChannel(targetObject, attributeName, attributesToLoad.ToList());
            try
            {
                while (true)
                {
                    IList<SystemEntry> objs = this._remoteConnectorProxy.GetObjectReferenceAttributeValues(channelId, 10);
                    foreach (SystemEntry obj in objs)
                    {
                        yield return obj;
                    }
                    if (objs.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }

        /// <summary>
        /// The values are not sent with this call. They are parked in the local channel manager
        /// under a new id, and only that id goes to the remote side, which then pulls the values in
        /// pages through the callback.
        /// </summary>
        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, IEnumerable<SystemEntry> values)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            Guid channelId = this._channelManager.CreateChannel(values);
            this._remoteConnectorProxy.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, channelId);
        }

        /// <summary>
        /// Uses the same deferred paging in pages of 10 and the same channel disposal as
        /// GetChildren.
        /// </summary>
        public IEnumerable<IConnectionPointDescription> EnumerateConnectionPoints(Guid protocolGuid)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            Guid channelId = this._remoteConnectorProxy.CreateConnectionPointsChannel(protocolGuid);
            try
            {
                while (true)
                {
                    IList<IConnectionPointDescription> objs = this._remoteConnectorProxy.EnumerateConnectionPoints(channelId, 10);
                    foreach (IConnectionPointDescription obj in objs)
                    {
                        yield return obj;
                    }
                    if (objs.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }
        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            // Sends a new ConnectionPointDescription built from the given description, not the
            // caller's object; DeleteConnectionPoint does the same.
            this._remoteConnectorProxy.SaveConnectionPoint(new ConnectionPointDescription(connectionPointDescription));
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            this._remoteConnectorProxy.DeleteConnectionPoint(new ConnectionPointDescription(connectionPointDescription));
        }

        #region ISyncStatusHandler Members

        public void HandleObjectSyncStatus(ObjectSyncStatus status)
        {
            this._remoteConnectorProxy.HandleObjectSyncStatus(status);
        }

        #endregion

        #region IDBConnector Members

        /// <summary>
        /// Decrypts a clone of the parameters as Connect does, but still needs an existing
        /// connection; the check, the clone and the channel all wait for the first MoveNext.
        /// </summary>
        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            IConnectionParameterCollection copyOfConnectionParameters = connectionParameters.Clone();
            ConnectorDecryptionHelper.DecryptConnectionParameters(copyOfConnectionParameters);
            var channelId = this._remoteConnectorProxy.CreateDatabasesChannel(copyOfConnectionParameters);
            try
            {
                while (true)
                {
                    var ret = this._remoteConnectorProxy.GetDatabases(channelId, 10);
                    foreach (var r in ret)
                    {
                        yield return r;
                    }
                    if (ret.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId); 
            }
        }

        /// <summary>
        /// Same paging and disposal pattern; the server list needs no parameters, only an open
        /// connection.
        /// </summary>
        public IEnumerable<string> GetServers()
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            var channelId = this._remoteConnectorProxy.CreateServersChannel();
            try
            {
                while (true)
                {
                    var ret = this._remoteConnectorProxy.GetServers(channelId, 10);
                    foreach (var r in ret)
                    {
                        yield return r;
                    }
                    if (ret.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }

        /// <summary>
        /// Works like GetDatabases: a decrypted clone of the parameters opens the channel, and
        /// names arrive in pages of 10.
        /// </summary>
        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            IConnectionParameterCollection copyOfConnectionParameters = connectionParameters.Clone();
            ConnectorDecryptionHelper.DecryptConnectionParameters(copyOfConnectionParameters);
            var channelId = this._remoteConnectorProxy.CreateTablesChannel(copyOfConnectionParameters);
            try
            {
                while (true)
                {
                    var ret = this._remoteConnectorProxy.GetTables(channelId, 10);
                    foreach (var r in ret)
                    {
                        yield return r;
                    }
                    if (ret.Count < 10)
                    {
                        break;
                    }
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            CheckConnectorProxy(this._remoteConnectorProxy);
            // limitCount goes to the remote channel; rows still arrive in pages of 10 until a
            // short page.
            var channelId = this._remoteConnectorProxy.CreatePreviewQueryChannel(queryContainer, limitCount);
            try
            {
                while (true)
                {
                    var ret = this._remoteConnectorProxy.PreviewQuery(channelId, 10);
                    foreach (var r in ret)
                    {
                        yield return r;
                    }
                    if (ret.Count < 10)
                    {
                        break;
                    }                    
                }
            }
            finally
            {
                this._remoteConnectorProxy.DisposeChannel(channelId);
            }
        }

        #endregion

        /// <summary>
        /// Guard used before most remote calls; the proxy is null before Connect and after
        /// Disconnect.
        /// </summary>
        private void CheckConnectorProxy(IRemoteConnectorProxy connectorProxy)
        {
            if (connectorProxy == null)
            {
                throw new ServerCommon.Exceptions.QcServiceException("Connector proxy is not presented!");
            }
        }
    }

    /// <summary>
    /// UseSynchronizationContext = false keeps WCF from dispatching callbacks to a captured
    /// synchronization context; that context could be blocked by the outgoing call that is waiting
    /// for the callback's answer.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ConnectorProxyReferenceAttributesCallback : IConnectorProxyReferenceAttributesCallback
    {
        /// <summary>
        /// The same manager instance that QcRemoteConnector fills in
        /// UpdateObjectReferenceAttributeValues.
        /// </summary>
        private SyncHistoryChannelManager _channelManager;

        public ConnectorProxyReferenceAttributesCallback(SyncHistoryChannelManager channelManager)
        {
            _channelManager = channelManager;
        }

        /// <summary>
        /// Answers the remote side's page requests: cookie is the channel id passed in
        /// UpdateObjectReferenceAttributeValues, and each call returns the next items from that
        /// channel, up to pageSize.
        /// </summary>
        public IList<SystemEntry> GetReferenceAttributeValuesToUpdate(Guid cookie, int pageSize)
        {
            return _channelManager.GetNextItems<SystemEntry>(cookie, pageSize);
        }
    }
}
