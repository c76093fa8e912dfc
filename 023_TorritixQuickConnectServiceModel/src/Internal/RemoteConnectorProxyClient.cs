/*
 * Gives client code a duplex WCF proxy to the remote connector service. Each IRemoteConnectorProxy
 * method passes its arguments unchanged to the base class's Channel and returns the service's
 * reply. Nothing is cached, checked or caught here, so communication and fault exceptions reach
 * the caller exactly as WCF throws them. Many operations come in pairs: a Create...Channel call
 * returns a Guid cookie, and the matching getter then takes that cookie together with a page size.
 */
using System;
using System.Collections.Generic;
using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
  /// <summary>
  /// Deriving from DuplexClientBase supplies the channel and the callback plumbing. Implementing
  /// the contract too lets callers hold this object simply as an IRemoteConnectorProxy.
  /// </summary>
  public class RemoteConnectorProxyClient : DuplexClientBase<IRemoteConnectorProxy>,
                                            IRemoteConnectorProxy
  {
    /// <summary>
    /// Every constructor takes the InstanceContext that wraps the client-side object receiving
    /// calls the service makes back over the duplex channel. This one takes the endpoint for the
    /// contract from the application's configuration.
    /// </summary>
    public RemoteConnectorProxyClient(System.ServiceModel.InstanceContext callbackInstance)
      : base(callbackInstance)
    {
    }

    /// <summary>
    /// endpointConfigurationName selects a named client endpoint in configuration, which is useful
    /// when more than one exists for this contract.
    /// </summary>
    public RemoteConnectorProxyClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName)
      : base(callbackInstance, endpointConfigurationName)
    {
    }

    /// <summary>
    /// remoteAddress replaces the address of the named configured endpoint, while its binding and
    /// behaviors still come from configuration.
    /// </summary>
    public RemoteConnectorProxyClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    public RemoteConnectorProxyClient(System.ServiceModel.InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
      : base(callbackInstance, endpointConfigurationName, remoteAddress)
    {
    }

    /// <summary>
    /// Builds the endpoint entirely in code from the given binding and address, so no configuration
    /// entry is read.
    /// </summary>
    public RemoteConnectorProxyClient(System.ServiceModel.InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
      : base(callbackInstance, binding, remoteAddress)
    {
    }

    #region IRemoteConnectorProxy Members

    public void SetConnector(string connectorId)
    {
      // Channel is the base class's typed proxy. The first call on a new client opens the
      // underlying channel automatically if it was not opened explicitly, so connection failures
      // can surface here.
      Channel.SetConnector(connectorId);
    }

    public void Connect(IConnectionParameterCollection connectionParameters)
    {
      Channel.Connect(connectionParameters);
    }

    public void Disconnect()
    {
      Channel.Disconnect();
    }

    public bool IsConnected()
    {
      return Channel.IsConnected();
    }

    public bool BrowseInit(ContainerEntry rootContainer)
    {
      return Channel.BrowseInit(rootContainer);
    }

    public bool IsSupportedIInitialization()
    {
      return Channel.IsSupportedIInitialization();
    }

    public void SetIdAttributes(QcAttributeNameCollection IdAttributes)
    {
      Channel.SetIdAttributes(IdAttributes);
    }

    public ContainerEntry LookupContainerById(string containerId)
    {
      return Channel.LookupContainerById(containerId);
    }

    public ContainerEntry LookupContainerByPath(string path)
    {
      return Channel.LookupContainerByPath(path);
    }

    public bool IsParent(ContainerEntry parentContainer, SystemEntry possibleChild)
    {
      // C# chooses between the two IsParent overloads by the compile-time type of the second
      // argument, not its runtime type.
      return Channel.IsParent(parentContainer, possibleChild);
    }

    public bool IsParent(ContainerEntry parentContainer, ContainerEntry possibleChildContainer)
    {
      return Channel.IsParent(parentContainer, possibleChildContainer);
    }

    public List<ContainerEntry> BrowseNext(int count, out bool isLastPage)
    {
      // isLastPage is filled from the service's reply, so a caller reading pages in a loop stops
      // once it comes back true.
      return Channel.BrowseNext(count, out isLastPage);
    }

    public ClassSchemaCollection GetClasses()
    {
      return Channel.GetClasses();
    }

    public AttributeSchemaCollection GetAttributes(string className)
    {
      return Channel.GetAttributes(className);
    }

    public SystemEntry ReimportObject(SystemEntry objectToReimport, List<string> attributesToLoad)
    {
      return Channel.ReimportObject(objectToReimport, attributesToLoad);
    }

    public Guid CreateImportChannel(string objectType, List<string> attributesToLoad, List<ScopeEntry> scope)
    {
      // The returned Guid has no meaning on the client. It is only passed back to the service,
      // here to GetImportedObjects with a page size and to DisposeChannel.
      return Channel.CreateImportChannel(objectType, attributesToLoad, scope);
    }

    public IList<SystemEntry> GetImportedObjects(Guid cookie, int pageSize)
    {
      // pageSize caps how many entries this one reply carries. Repeated calls with the same cookie
      // continue from where the service left off.
      return Channel.GetImportedObjects(cookie, pageSize);
    }

    public Guid CreateChildrenChannel(ContainerEntry rootContainer)
    {
      return Channel.CreateChildrenChannel(rootContainer);
    }

    public IList<ContainerEntry> GetChildren(Guid cookie, int pageSize)
    {
      return Channel.GetChildren(cookie, pageSize);
    }

    public SystemEntry CreateObject(Request createRequest, List<string> attributesToLoad)
    {
      return Channel.CreateObject(createRequest, attributesToLoad);
    }

    public SystemEntry ModifyObject(SystemEntry targetObject, Request modifyRequest, List<string> attributesToLoad)
    {
      return Channel.ModifyObject(targetObject, modifyRequest, attributesToLoad);
    }

    public SystemEntry MoveObject(SystemEntry targetObject, Request moveRequest, List<string> attributesToLoad)
    {
      return Channel.MoveObject(targetObject, moveRequest, attributesToLoad);
    }

    public SystemEntry RenameObject(SystemEntry targetObject, Request renameRequest, List<string> attributesToLoad)
    {
      return Channel.RenameObject(targetObject, renameRequest, attributesToLoad);
    }

    public void DeleteObject(SystemEntry targetObject)
    {
      Channel.DeleteObject(targetObject);
    }

    public bool DisposeChannel(Guid cookie)
    {
      // Takes a cookie from any of the Create...Channel methods. The boolean is the service's
      // answer and is returned as is.
      return Channel.DisposeChannel(cookie);
    }

    public Guid CreateServersChannel()
    {
      return Channel.CreateServersChannel();
    }

    public IList<string> GetServers(Guid cookie, int pageSize)
    {
      return Channel.GetServers(cookie, pageSize);
    }

    public Guid CreateDatabasesChannel(IConnectionParameterCollection connectionParameters)
    {
      return Channel.CreateDatabasesChannel(connectionParameters);
    }

    public IList<string> GetDatabases(Guid cookie, int pageSize)
    {
      return Channel.GetDatabases(cookie, pageSize);
    }

    public Guid CreateTablesChannel(IConnectionParameterCollection connectionParameters)
    {
      return Channel.CreateTablesChannel(connectionParameters);
    }

    public IList<string> GetTables(Guid cookie, int pageSize)
    {
      return Channel.GetTables(cookie, pageSize);
    }

    public Guid CreatePreviewQueryChannel(string queryContainer, int limitCount)
    {
      // limitCount is fixed once when the channel is created, while pageSize is chosen on each
      // PreviewQuery call. For example, a limit of 100 read with a page size of 25 takes four
      // calls.
      return Channel.CreatePreviewQueryChannel(queryContainer, limitCount);
    }

    /// <summary>
    /// Each object[] holds the values of one preview row.
    /// </summary>
    public IList<object[]> PreviewQuery(Guid cookie, int pageSize)
    {
      return Channel.PreviewQuery(cookie, pageSize);
    }

    public Guid CreateConnectionPointsChannel(Guid protocolGuid)
    {
      return Channel.CreateConnectionPointsChannel(protocolGuid);
    }

    public IList<IConnectionPointDescription> EnumerateConnectionPoints(Guid cookie, int pageSize)
    {
      return Channel.EnumerateConnectionPoints(cookie, pageSize);
    }

    public void SaveConnectionPoint(IConnectionPointDescription connectionPointDescription)
    {
      Channel.SaveConnectionPoint(connectionPointDescription);
    }

    public void DeleteConnectionPoint(IConnectionPointDescription connectionPointDescription)
    {
      Channel.DeleteConnectionPoint(connectionPointDescription);
    }

    public void HandleObjectSyncStatus(ObjectSyncStatus status)
    {
      Channel.HandleObjectSyncStatus(status);
    }

    public Guid CreateObjectReferenceAttributValuesChannel(SystemEntry targetObject, string attributeName, List<string> attributesToLoad)
    {
      // Combines the target object and attribute name into one cookie-based channel, which
      // GetObjectReferenceAttributeValues then reads page by page.
      return Channel.CreateObjectReferenceAttributValuesChannel(targetObject, attributeName, attributesToLoad);
    }

    public IList<SystemEntry> GetObjectReferenceAttributeValues(Guid cookie, int pageSize)
    {
      return Channel.GetObjectReferenceAttributeValues(cookie, pageSize);
    }

    public void UpdateObjectReferenceAttributeValues(SystemEntry targetObject, string attributeName, QcAttributeOperation operation, Guid cookie)
    {
      // Like the other members, this returns nothing itself, so the only sign of failure is an
      // exception from the channel.
      Channel.UpdateObjectReferenceAttributeValues(targetObject, attributeName, operation, cookie);
    }

    #endregion
  }
}
