using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.ServiceModel
{
    /// <summary>
    /// A connection as the public API hands it out: its settings are those of the Connection
    /// configuration it wraps, saved back by SaveConfiguration; its data is reached through the
    /// service's connector proxy, connected with that configuration on first use.
    /// </summary>
    internal class ApiQcConnection : QcConnection
    {
        private const int PageSize = 100;

        private readonly QcService qcService;
        private readonly Connection connection;
        private ClientWrapper<IConnectorProxy> proxy;
        private ClientWrapper<IConnectionCache> cacheClient;

        internal ApiQcConnection(QcService qcService, Connection connection)
        {
            this.qcService = qcService;
            this.connection = connection;
        }

        internal Connection Configuration
        {
            get { return connection; }
        }

        private IConnectorProxy Proxy
        {
            get
            {
                if (proxy == null)
                {
                    var created = qcService.QcServiceClientsFactory.CreateConnectorProxyClient();
                    created.Client.Connect(connection);
                    proxy = created;
                }
                return proxy.Client;
            }
        }

        public override string Name
        {
            get { return connection.Name; }
            set { connection.Name = value; }
        }

        public override string Description
        {
            get { return connection.Description; }
            set { connection.Description = value; }
        }

        public override Guid Id
        {
            get { return connection.Id; }
        }

        public override string ConnectorId
        {
            get { return connection.ConnectorId; }
        }

        public override IConnectionParameterCollection ConnectionParameters
        {
            get { return connection.ConnectionParameters; }
        }

        public override QcAttributeNameCollection UniqueIdAttributes
        {
            get { return connection.UniqueIdAttributes; }
        }

        public override ScopeNodeCollection Scope
        {
            get { return connection.Scope; }
        }

        public override IDictionary<string, Filter> Filters
        {
            get { return connection.Filters; }
        }

        /// <summary>
        /// The objects the service last imported from this connection.
        /// </summary>
        public override IQcConnectionCache Cache
        {
            get
            {
                if (cacheClient == null)
                {
                    var created = qcService.QcServiceClientsFactory.CreateQcConnectionCacheClient();
                    created.Client.Open(connection.Id);
                    cacheClient = created;
                }
                return new QcConnectionCache(cacheClient.Client);
            }
        }

        public override ConnectionExtensionHandlers ExtensionHandlers
        {
            get { return connection.ExtensionHandlers; }
        }

        public override RemoteAccessParameters RemoteAccessParameters
        {
            get { return new RemoteAccessParameters(connection.RemoteAccessParameters); }
        }

        public override bool IsShared
        {
            get { return connection.IsShared; }
            set { connection.IsShared = value; }
        }

        /// <summary>
        /// Kept as the connection's duplicate anchor strategy: ReturnError, Merge and
        /// UseMostRecent stand for Error, Merge and Last.
        /// </summary>
        public override DuplicatesAction DuplicatesProcessing
        {
            get
            {
                switch (connection.DupAnchorStrategy)
                {
                    case AnchorStrategy.Merge:
                        return DuplicatesAction.Merge;
                    case AnchorStrategy.Last:
                        return DuplicatesAction.UseMostRecent;
                    default:
                        return DuplicatesAction.ReturnError;
                }
            }
            set
            {
                switch (value)
                {
                    case DuplicatesAction.Merge:
                        connection.DupAnchorStrategy = AnchorStrategy.Merge;
                        break;
                    case DuplicatesAction.UseMostRecent:
                        connection.DupAnchorStrategy = AnchorStrategy.Last;
                        break;
                    default:
                        connection.DupAnchorStrategy = AnchorStrategy.Error;
                        break;
                }
            }
        }

        public override IEnumerable<ClassSchemaDefinition> GetClasses()
        {
            return Proxy.GetClasses();
        }

        public override IEnumerable<AttributeSchemaDefinition> GetAttributes(string className)
        {
            return Proxy.GetAttributes(className);
        }

        public override ContainerEntry LookupContainerById(string containerId)
        {
            return Proxy.LookupContainerById(containerId);
        }

        public override ContainerEntry LookupContainerByPath(string path)
        {
            return Proxy.LookupContainerByPath(path);
        }

        public override bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return Proxy.IsParent(parentContainer, possibleChild);
        }

        public override bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return Proxy.IsParent(parentContainer, possibleChildContainer);
        }

        public override IEnumerable<ContainerEntry> GetChildren(ContainerEntry rootContainer)
        {
            return ReadChannel(p => p.CreateChildrenChannel(rootContainer), (p, cookie) => p.GetChildren(cookie, PageSize));
        }

        /// <summary>
        /// Imports the objects of the type that lie in the connection's scope and pass its filter
        /// for that type.
        /// </summary>
        public override IEnumerable<SystemEntry> Import(string objectType, QcAttributeNameCollection attributesToLoad)
        {
            var scope = connection.Scope
                .Select(node => new ScopeEntry(Proxy.LookupContainerById(node.Container.ContainerId), node.Type))
                .ToList();
            Filter filter;
            connection.Filters.TryGetValue(objectType, out filter);
            return ReadChannel(
                p => p.CreateImportChannel(objectType, ToList(attributesToLoad), scope, filter, connection.UniqueIdAttributes),
                (p, cookie) => p.GetImportedObjects(cookie, PageSize));
        }

        public override SystemEntry ReimportObject(SystemEntry objectToReimport, QcAttributeNameCollection attributesToLoad)
        {
            return Proxy.ReimportObject(objectToReimport, ToList(attributesToLoad));
        }

        public override SystemEntry CreateObject(string objectType, string name, string parentPath, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            var request = new ProvisionRequest { ObjectType = objectType, Name = name, ParentPath = parentPath };
            if (attributes != null)
            {
                foreach (QcAttribute attribute in attributes)
                {
                    request.Attributes.Add(attribute);
                }
            }
            return Proxy.CreateObject(new Request(request), ToList(attributesToLoad));
        }

        public override SystemEntry CreateObject(string objectType, QcAttributeCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            return CreateObject(objectType, null, null, attributes, attributesToLoad);
        }

        public override SystemEntry ModifyObject(SystemEntry targetObject, QcAttributeModificationCollection attributes, QcAttributeNameCollection attributesToLoad)
        {
            var request = new UpdateRequest();
            if (attributes != null)
            {
                request.Attributes.AddRange(attributes);
            }
            return Proxy.ModifyObject(targetObject, new Request(request), ToList(attributesToLoad));
        }

        public override SystemEntry MoveObject(SystemEntry targetObject, string parentPath, QcAttributeNameCollection attributesToLoad)
        {
            var request = new UpdateRequest { ParentPath = parentPath };
            return Proxy.MoveObject(targetObject, new Request(request), ToList(attributesToLoad));
        }

        public override SystemEntry RenameObject(SystemEntry targetObject, string name, QcAttributeNameCollection attributesToLoad)
        {
            var request = new UpdateRequest { Name = name };
            return Proxy.RenameObject(targetObject, new Request(request), ToList(attributesToLoad));
        }

        public override void DeleteObject(SystemEntry targetObject)
        {
            Proxy.DeleteObject(targetObject);
        }

        /// <summary>
        /// Hands the new password of the object to the service's password synchronization, which
        /// passes it on from this connection.
        /// </summary>
        public override void NotifyPasswordChange(SystemEntry targetObject, string newPassword)
        {
            using (var client = qcService.QcServiceClientsFactory.CreateQcPasswordServiceClient())
            {
                string anchor = targetObject.CreateAnchor(connection.UniqueIdAttributes).ToString("B");
                client.Client.SyncPassword(DateTime.UtcNow, anchor, targetObject.ObjectType, newPassword, new[] { connection.Id });
            }
        }

        public override void SaveConfiguration()
        {
            qcService.QcServiceClient.SaveConnection(connection);
        }

        public override void Dispose()
        {
            if (proxy != null)
            {
                try
                {
                    proxy.Client.Disconnect();
                }
                finally
                {
                    proxy.Dispose();
                    proxy = null;
                }
            }
            if (cacheClient != null)
            {
                cacheClient.Dispose();
                cacheClient = null;
            }
        }

        private static List<string> ToList(QcAttributeNameCollection names)
        {
            return names == null ? new List<string>() : names.ToList();
        }

        /// <summary>
        /// Reads a proxy channel page by page until a page comes back short, then disposes it.
        /// </summary>
        private IEnumerable<T> ReadChannel<T>(Func<IConnectorProxy, Guid> openChannel, Func<IConnectorProxy, Guid, IList<T>> readPage)
        {
            IConnectorProxy channelProxy = Proxy;
            Guid cookie = openChannel(channelProxy);
            try
            {
                IList<T> page;
                do
                {
                    page = readPage(channelProxy, cookie);
                    foreach (T item in page)
                    {
                        yield return item;
                    }
                }
                while (page.Count >= PageSize);
            }
            finally
            {
                channelProxy.DisposeChannel(cookie);
            }
        }
    }
}
