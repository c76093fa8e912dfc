using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using NLog;
using Torritix.QuickConnect.Common.Collections;
using Torritix.QuickConnect.RemoteConnectorsServer.ConnectorProxy;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.RemoteConnectorsServer {
    /// <summary>
    /// The connector proxy service of the remote connectors server: one instance per client
    /// session drives one connector from RemoteProviders.ConnectorProvider. Sequences go back page
    /// by page through cookie channels; reference values to update are pulled from the client's
    /// callback. Reentrant, so the service can call the client back while a call is running.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant)]
    public class RemoteConnectorProxy : IRemoteConnectorProxy {
        private const int CallbackPageSize = 10;
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly IRemoteConnectorsProvider connectorProvider;
        private readonly ChannelManager channelManager = new ChannelManager();
        private readonly HashSet<Guid> openChannels = new HashSet<Guid>();
        private IRemoteConnector connector;
        private IEnumerator<ContainerEntry> browseEnumerator;
        private ICommunicationObject commObj;

        public RemoteConnectorProxy() : this(RemoteProviders.ConnectorProvider) {
        }

        public RemoteConnectorProxy(IRemoteConnectorsProvider connectorProvider) {
            this.connectorProvider = connectorProvider;
        }

        /// <summary>
        /// Chooses the connector of this session; the previous one, if any, is disconnected.
        /// When the client channel closes, the connector and the session's channels are released.
        /// </summary>
        public void SetConnector(string connectorId) {
            log.Debug("SetConnector {0}", connectorId);
            CloseConnector();
            connector = connectorProvider.GetConnectorById(connectorId);
            if(OperationContext.Current != null && commObj == null) {
                commObj = OperationContext.Current.Channel;
                commObj.Closing += CommObjClosing;
            }
        }

        public void Connect(IConnectionParameterCollection connectionParameters) {
            Connector.Connect(connectionParameters);
        }

        public void Disconnect() {
            CloseConnector();
        }

        public bool IsConnected() {
            return connector != null && connector.IsConnected();
        }

        public bool BrowseInit(ContainerEntry rootContainer) {
            DisposeBrowseEnumerator();
            browseEnumerator = Connector.GetChildren(rootContainer).GetEnumerator();
            return true;
        }

        /// <summary>
        /// The last page is flagged when the children run out inside this call.
        /// </summary>
        public List<ContainerEntry> BrowseNext(int count, out bool isLastPage) {
            isLastPage = true;
            var result = new List<ContainerEntry>();
            if(browseEnumerator != null) {
                isLastPage = false;
                for(int i = 0; i < count; i++) {
                    if(!browseEnumerator.MoveNext()) {
                        isLastPage = true;
                        DisposeBrowseEnumerator();
                        break;
                    }

                    result.Add(browseEnumerator.Current);
                }
            }

            return result;
        }

        public bool IsSupportedIInitialization() {
            return Connector.IsSupportedIInitialization;
        }

        public void SetIdAttributes(QcAttributeNameCollection IdAttributes) {
            Connector.IdAttributes = IdAttributes;
        }

        public ContainerEntry LookupContainerById(string containerId) {
            return Connector.LookupContainerById(containerId);
        }

        public ContainerEntry LookupContainerByPath(string path) {
            return Connector.LookupContainerByPath(path);
        }

        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild) {
            return Connector.IsParent(parentContainer, possibleChild);
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer) {
            return Connector.IsParent(parentContainer, possibleChildContainer);
        }

        public ClassSchemaCollection GetClasses() {
            var result = new ClassSchemaCollection();
            foreach(var definition in Connector.GetClasses()) {
                result.Add(definition);
            }

            return result;
        }

        public AttributeSchemaCollection GetAttributes(string className) {
            var result = new AttributeSchemaCollection();
            foreach(var definition in Connector.GetAttributes(className)) {
                result.Add(definition);
            }

            return result;
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad) {
            return Connector.ReimportObject(objectToReimport, ToNames(attributesToLoad));
        }

        public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope) {
            var context = new ImportContext { ObjectType = objectType };
            context.AttributesToLoad.AddRange(attributesToLoad);
            foreach(var entry in scope) {
                context.ScopeConfiguration.Add(entry);
            }

            return CreateChannel(Connector.Import(context));
        }

        public IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize) {
            return channelManager.GetEntries<SystemEntry>(cookie, pageSize);
        }

        public Guid CreateChildrenChannel(ContainerEntry rootContainer) {
            return CreateChannel(Connector.GetChildren(rootContainer));
        }

        public IList<ContainerEntry> GetChildren(Guid cookie, int pageSize) {
            return channelManager.GetEntries<ContainerEntry>(cookie, pageSize);
        }

        public SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad) {
            return Connector.Create(createRequest.AsProvisionRequest(), ToNames(attributesToLoad));
        }

        /// <summary>
        /// Only Update and Deprovision requests modify an object.
        /// </summary>
        public SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad) {
            IModifyAttributesRequest request;
            switch(modifyRequest.Type) {
                case RequestType.Update:
                    request = modifyRequest.AsUpdateRequest();
                    break;
                case RequestType.Deprovision:
                    request = modifyRequest.AsDeprovisionRequest();
                    break;
                default:
                    throw new InvalidOperationException("not supported request type.");
            }

            return Connector.Modify(targetObject, request, ToNames(attributesToLoad));
        }

        public SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad) {
            return Connector.Move(targetObject, moveRequest.AsUpdateRequest(), ToNames(attributesToLoad));
        }

        public SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad) {
            return Connector.Rename(targetObject, renameRequest.AsUpdateRequest(), ToNames(attributesToLoad));
        }

        public void DeleteObject(SystemEntry targetObject) {
            Connector.Delete(targetObject);
        }

        public bool DisposeChannel(Guid cookie) {
            openChannels.Remove(cookie);
            return channelManager.DisposeChannel(cookie);
        }

        public Guid CreateServersChannel() {
            return CreateChannel(Connector.GetServers());
        }

        public IList<string> GetServers(Guid cookie, int pageSize) {
            return channelManager.GetEntries<string>(cookie, pageSize);
        }

        public Guid CreateDatabasesChannel(IConnectionParameterCollection connectionParameters) {
            return CreateChannel(Connector.GetDatabases(connectionParameters));
        }

        public IList<string> GetDatabases(Guid cookie, int pageSize) {
            return channelManager.GetEntries<string>(cookie, pageSize);
        }

        public Guid CreateTablesChannel(IConnectionParameterCollection connectionParameters) {
            return CreateChannel(Connector.GetTables(connectionParameters));
        }

        public IList<string> GetTables(Guid cookie, int pageSize) {
            return channelManager.GetEntries<string>(cookie, pageSize);
        }

        public Guid CreatePreviewQueryChannel(string queryContainer, int limitCount) {
            return CreateChannel(Connector.PreviewQuery(queryContainer, limitCount));
        }

        public IList<object[]> PreviewQuery(Guid cookie, int pageSize) {
            return channelManager.GetEntries<object[]>(cookie, pageSize);
        }

        public Guid CreateConnectionPointsChannel(Guid protocolGuid) {
            return CreateChannel(Connector.EnumerateConnectionPoints(protocolGuid));
        }

        public IList<IConnectionPointDescription> EnumerateConnectionPoints(Guid cookie, int pageSize) {
            return channelManager.GetEntries<IConnectionPointDescription>(cookie, pageSize);
        }

        public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            Connector.SaveConnectionPoint(connectionPointDescription);
        }

        public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription) {
            Connector.DeleteConnectionPoint(connectionPointDescription);
        }

        public void HandleObjectSyncStatus(ObjectSyncStatus status) {
            Connector.HandleObjectSyncStatus(status);
        }

        public Guid CreateObjectReferenceAttributValuesChannel(SystemEntry targetObject, string attributeName, List<string> attributesToLoad) {
            return CreateChannel(Connector.GetObjectReferenceAttributeValues(targetObject, attributeName, ToNames(attributesToLoad)));
        }

        public IList<SystemEntry> GetObjectReferenceAttributeValues(Guid cookie, int pageSize) {
            return channelManager.GetEntries<SystemEntry>(cookie, pageSize);
        }

        /// <summary>
        /// The values stay on the client under the cookie; the connector pulls them through the
        /// client's callback while it updates.
        /// </summary>
        public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, Guid cookie) {
            var callback = OperationContext.Current.GetCallbackChannel<IConnectorProxyReferenceAttributesCallback>();
            Connector.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, ReadValues(callback, cookie));
        }

        /// <summary>
        /// Pages of CallbackPageSize values; a shorter page is the last one.
        /// </summary>
        internal static IEnumerable<SystemEntry> ReadValues(IConnectorProxyReferenceAttributesCallback callback, Guid cookie) {
            while(true) {
                var page = callback.GetReferenceAttributeValuesToUpdate(cookie, CallbackPageSize);
                foreach(var entry in page) {
                    yield return entry;
                }

                if(page.Count < CallbackPageSize) {
                    yield break;
                }
            }
        }

        private IRemoteConnector Connector {
            get {
                if(connector == null) {
                    throw new InvalidOperationException("No connector is set: call SetConnector first.");
                }

                return connector;
            }
        }

        private static QcAttributeNameCollection ToNames(IEnumerable<string> names) {
            var result = new QcAttributeNameCollection();
            if(names != null) {
                result.AddRange(names);
            }

            return result;
        }

        private Guid CreateChannel<T>(IEnumerable<T> enumerable) where T : class {
            var cookie = channelManager.CreateChannel(enumerable);
            openChannels.Add(cookie);
            return cookie;
        }

        private void DisposeBrowseEnumerator() {
            if(browseEnumerator != null) {
                browseEnumerator.Dispose();
            }

            browseEnumerator = null;
        }

        private void CloseConnector() {
            DisposeBrowseEnumerator();
            if(connector != null) {
                connector.Disconnect();
            }

            connector = null;
        }

        private void CommObjClosing(object sender, EventArgs e) {
            try {
                commObj.Closing -= CommObjClosing;
                CloseConnector();
                foreach(var cookie in openChannels.ToArray()) {
                    DisposeChannel(cookie);
                }
            } catch(Exception exc) {
                log.DebugException("can't release the session's connector", exc);
            }
        }
    }
}
