using System.ServiceModel;
using System.Collections.Generic;


using JalneBex.ConnectorModel;


// ReSharper disable once CheckNamespace
namespace JalneBex.ServiceModel
{
    /// <summary>
    /// WCF proxy forwarding each connector call to the service channel; every call is a remote
    /// round trip and may throw communication exceptions.
    /// </summary>
    public class ConnectorProxyClient : ClientBase< IConnectorProxy >, IConnectorProxy
    {
        #region Constructors

        public ConnectorProxyClient()
        {
        }

        public ConnectorProxyClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public ConnectorProxyClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ConnectorProxyClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ConnectorProxyClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }
        
        #endregion Constructors

        /// <summary>
        /// The pair's bool reports success and its string carries the accompanying message.
        /// </summary>
        public KeyValuePair< bool, string > Connect(string connectorId, IConnectionParameterCollection connectionParameters)
        {
            return Channel.Connect(connectorId, connectionParameters);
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

        /// <summary>
        /// Starts a container browse from rootPath; BrowseNext then returns pages until isLastPage
        /// is true.
        /// </summary>
        public bool BrowseInit(string rootPath)
        {
            return Channel.BrowseInit(rootPath);
        }

        /// <summary>
        /// Returns up to count containers per call; the browse state lives on the service side.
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
        /// maxCount limits how many objects the preview returns.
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
    }
}
