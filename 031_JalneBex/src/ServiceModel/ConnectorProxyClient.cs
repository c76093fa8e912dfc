/*
 * A WCF client for IConnectorProxy. Every method forwards its arguments unchanged to the channel
 * supplied by ClientBase and returns the service's reply. No caching, checking or error handling
 * is done here, so any exception from the channel reaches the caller. Several calls work in two
 * steps: BrowseInit before BrowseNext, and CreateImportChannel and CreateChildrenChannel, which
 * each return a Guid. GetImportedObjects and GetChildren then take a Guid cookie and a page size.
 * Connect comes in two forms: one takes a connector id and connection parameters, the other a
 * connection configuration object.
 */
using System.ServiceModel;
using System.Collections.Generic;


using JalneBex.ConnectorModel;


// ReSharper disable once CheckNamespace
namespace JalneBex.ServiceModel
{
    public class ConnectorProxyClient : ClientBase< IConnectorProxy >, IConnectorProxy
    {
        #region Constructors

        /// <summary>
        /// Uses the default client endpoint for IConnectorProxy from configuration. ClientBase
        /// throws if none or more than one endpoint matches.
        /// </summary>
        public ConnectorProxyClient()
        {
        }

        public ConnectorProxyClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// remoteAddress replaces the address of the named endpoint, while its binding and
        /// behaviors still come from configuration.
        /// </summary>
        public ConnectorProxyClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ConnectorProxyClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Builds the client entirely from code, with no endpoint lookup in configuration.
        /// </summary>
        public ConnectorProxyClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        
        #endregion Constructors

        public void Connect(string connectorId, IConnectionParameterCollection connectionParameters)
        {
            Channel.Connect(connectorId, connectionParameters);
        }

        public void Connect(Common.Configuration.Connection connConfig)
        {
            Channel.Connect(connConfig);
        }

        public void Disconnect()
        {
            Channel.Disconnect();
        }

        public ContainerEntry LookupContainerById(string containerId)
        {
            return Channel.LookupContainerById(containerId);
        }

        public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
        {
            return Channel.IsParent(parentContainer, possibleChildContainer);
        }

        public bool BrowseInit(ContainerEntry rootContainer)
        {
            return Channel.BrowseInit(rootContainer);
        }

        /// <summary>
        /// isLastPage is filled from the service reply. This proxy keeps no paging state of its
        /// own.
        /// </summary>
        public List< ContainerEntry > BrowseNext(int count, out bool isLastPage)
        {
            return Channel.BrowseNext(count, out isLastPage);
        }
        
        public Common.Schema.Schema GetSchema()
        {
            return Channel.GetSchema();
        }

        /// <summary>
        /// maxCount and the attribute list go to the service unchecked.
        /// </summary>
        public List< SystemEntry > Preview(string objectType, List< string > attributesToLoad, int maxCount)
        {
            return Channel.Preview(objectType, attributesToLoad, maxCount);
        }

        public IEnumerable< string > GetServers()
        {
            return Channel.GetServers();
        }

        public IEnumerable<string> GetDatabases(IConnectionParameterCollection connectionParameters)
        {
            return Channel.GetDatabases(connectionParameters);
        }

        public IEnumerable<string> GetTables(IConnectionParameterCollection connectionParameters)
        {
            return Channel.GetTables(connectionParameters);
        }

        public IEnumerable<object[]> PreviewQuery(string queryContainer, int limitCount)
        {
            return Channel.PreviewQuery(queryContainer, limitCount);
        }
    
        public ContainerEntry LookupContainerByPath(string path)
        {
            return Channel.LookupContainerByPath(path);
        }

        /// <summary>
        /// Overload of IsParent for a SystemEntry child rather than a ContainerEntry. The compiler
        /// picks the overload from the static type of the second argument.
        /// </summary>
        public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
        {
            return Channel.IsParent(parentContainer, possibleChild);
        }

        public Common.Schema.ClassSchemaCollection GetClasses()
        {
            return Channel.GetClasses();
        }

        public Common.Schema.AttributeSchemaCollection GetAttributes(string className)
        {
            return Channel.GetAttributes(className);
        }

        public SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad)
        {
            return Channel.ReimportObject(objectToReimport, attributesToLoad);
        }

        public System.Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope, Common.Configuration.Filter filter)
        {
            return Channel.CreateImportChannel(objectType, attributesToLoad, scope, filter);
        }

        /// <summary>
        /// Same as the four-argument overload, with uniqueIdAttributes passed through as well.
        /// </summary>
        public System.Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope,
                                               Common.Configuration.Filter filter, QcAttributeNameCollection uniqueIdAttributes)
        {
            return Channel.CreateImportChannel(objectType, attributesToLoad, scope, filter, uniqueIdAttributes);
        }

        /// <summary>
        /// cookie is a Guid of the kind CreateImportChannel returns. pageSize is forwarded
        /// unchanged.
        /// </summary>
        public IList<SystemEntry> GetImportedObjects(System.Guid cookie, int pageSize)
        {
            return Channel.GetImportedObjects(cookie, pageSize);
        }

        public System.Guid CreateChildrenChannel(ContainerEntry rootContainer)
        {
            return Channel.CreateChildrenChannel(rootContainer);
        }

        /// <summary>
        /// This pairs with CreateChildrenChannel the same way GetImportedObjects pairs with
        /// CreateImportChannel.
        /// </summary>
        public IList<ContainerEntry> GetChildren(System.Guid cookie, int pageSize)
        {
            return Channel.GetChildren(cookie, pageSize);
        }

        /// <summary>
        /// Create, modify, move and rename each take a Request plus the attributes to load, and
        /// return the SystemEntry from the service. DeleteObject returns nothing.
        /// </summary>
        public SystemEntry CreateObject(Common.Requests.Request createRequest, List<string> attributesToLoad)
        {
            return Channel.CreateObject(createRequest, attributesToLoad);
        }

        public void DeleteObject(SystemEntry targetObject)
        {
            Channel.DeleteObject(targetObject);
        }

        public SystemEntry ModifyObject(SystemEntry targetObject, Common.Requests.Request modifyRequest, List<string> attributesToLoad)
        {
            return Channel.ModifyObject(targetObject, modifyRequest, attributesToLoad);
        }

        public SystemEntry MoveObject(SystemEntry targetObject, Common.Requests.Request moveRequest, List<string> attributesToLoad)
        {
            return Channel.MoveObject(targetObject, moveRequest, attributesToLoad);
        }

        public SystemEntry RenameObject(SystemEntry targetObject, Common.Requests.Request renameRequest, List<string> attributesToLoad)
        {
            return Channel.RenameObject(targetObject, renameRequest, attributesToLoad);
        }
    }
}
