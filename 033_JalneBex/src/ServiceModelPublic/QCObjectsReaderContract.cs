/*
 * Defines the wire types and the session-bound contract for browsing a connection's objects and
 * for mapping or unmapping two objects, plus a client that forwards every call over ClientBase's
 * Channel. Reading follows a channel pattern: a Create… call returns a Guid, Get…Page calls take
 * it with a page size, and CloseSyncHistoryChannel takes it last. QCObjectEntry identifies an
 * object by connection name, connection id and its SystemEntry. MapObjects and UnmapObjects each
 * take two entries and return a bool with an out message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using JalneBex.ConnectorModel;

namespace JalneBex.ServiceModelPublic
{
  [DataContract(Name = "QCObjectEntry")]
  public class QCObjectEntry
  {
    /// <summary>
    /// DataContractSerializer does not call this constructor when reading a message; it creates the
    /// object uninitialized and fills the three members through their setters, so on the receiving
    /// side these values come only from the message.
    /// </summary>
    public QCObjectEntry(string connectionName, Guid connectionId, SystemEntry objectEntry)
    {
      ConnectionName = connectionName;
      ConnectionId = connectionId;
      ObjectEntry = objectEntry;
    }

    [DataMember(Name = "ConnectionName")]
    public string ConnectionName { get; set; }

    [DataMember(Name = "ConnectionId")]
    public Guid ConnectionId { get; set; }

    [DataMember(Name = "ObjectEntry")]
    public SystemEntry ObjectEntry { get; set; }
  }

  [DataContract(Name = "FilterForObjects")]
  public class FilterForObjects
  {
    public FilterForObjects(Hashtable entryFilter)
    {
      EntryFilter = entryFilter;
    }

    /// <summary>
    /// Hashtable holds untyped keys and values, so the runtime type of every entry must be one the
    /// serializer knows. Strings and primitives are known; other types need known-type
    /// declarations, or serialization fails.
    /// </summary>
    [DataMember(Name = "EntryFilter")]
    public Hashtable EntryFilter { get; private set; }
  }

  [ServiceContract(Namespace = "JalneBex.ServiceModelPublic.IQCObjectsReaderContract", SessionMode = SessionMode.Required)]
  public interface IQCObjectsReaderContract
  {
    [OperationContract]
    Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter);

    [OperationContract]
    Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry);

    [OperationContract]
    IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize);

    [OperationContract]
    IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize);

    /// <summary>
    /// The bool and the out errorMessage both come back in the same reply message.
    /// </summary>
    [OperationContract]
    bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

    [OperationContract]
    bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage);

    [OperationContract]
    bool CloseSyncHistoryChannel(Guid channelId);
  }

  public class QCObjectsReaderClient : ClientBase<IQCObjectsReaderContract>, IQCObjectsReaderContract
  {
    /// <summary>
    /// The parameterless constructor reads the single endpoint configured for this contract and
    /// throws if there is none or more than one.
    /// </summary>
    public QCObjectsReaderClient() { }

    public QCObjectsReaderClient(string endpointConfigurationName) :
      base(endpointConfigurationName) { }

    public QCObjectsReaderClient(string endpointConfigurationName, string remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCObjectsReaderClient(string endpointConfigurationName, EndpointAddress remoteAddress) :
      base(endpointConfigurationName, remoteAddress) { }

    public QCObjectsReaderClient(Binding binding, EndpointAddress remoteAddress) :
      base(binding, remoteAddress) { }


    public Guid CreateObjectsChannel(string connectionName, string objectType, FilterForObjects filter)
    {
      return Channel.CreateObjectsChannel(connectionName, objectType, filter);
    }

    public Guid CreateMappedObjectsChannel(QCObjectEntry qcObjectEntry)
    {
      return Channel.CreateMappedObjectsChannel(qcObjectEntry);
    }

    public IList<QCObjectEntry> GetObjectsPage(Guid channelId, int pageSize)
    {
      return Channel.GetObjectsPage(channelId, pageSize);
    }

    public IList<QCObjectEntry> GetMappedObjectsPage(Guid channelId, int pageSize)
    {
      return Channel.GetMappedObjectsPage(channelId, pageSize);
    }

    public bool CloseSyncHistoryChannel(Guid channelId)
    {
      return Channel.CloseSyncHistoryChannel(channelId);
    }

    public bool MapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
    {
      return Channel.MapObjects(obj1, obj2, out errorMessage);
    }

    public bool UnmapObjects(QCObjectEntry obj1, QCObjectEntry obj2, out string errorMessage)
    {
      return Channel.UnmapObjects(obj1, obj2, out errorMessage);
    }
  }
}
