using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  /// <summary>
  /// Reports the sync outcome of a single entry, with an optional error message.
  /// </summary>
  public class ObjectSyncStatus : IXmlSerializable
  {
    public ObjectSyncStatus( SystemEntry sourceObject, SyncStatusType statusType )
      : this( sourceObject, statusType, null )
    {
    }

    /// <summary>
    /// The error message may be null. The short constructor always passes null.
    /// </summary>
    public ObjectSyncStatus( SystemEntry sourceObject, SyncStatusType statusType, string errorMessage )
    {
      Object = sourceObject ;
      StatusType = statusType ;
      ErrorMessage = errorMessage ;
    }

    /// <summary>
    /// The object in which the status is reported for.
    /// </summary>
    public SystemEntry Object
    {
      get ;
      private set ;
    }

    /// <summary>
    /// The type of status.
    /// </summary>
    public SyncStatusType StatusType
    {
      get ;
      private set ;
    }

    /// <summary>
    /// The error message in which case the StatusType is SyncStatusType.Error.
    /// </summary>
    public string ErrorMessage
    {
      get ;
      private set ;
    }

    /// <summary>
    /// Returns null, as IXmlSerializable expects when no schema is provided.
    /// </summary>
    public XmlSchema GetSchema()
    {
      return ( null ) ;
    }

    /// <summary>
    /// Fields are copied from the deserialized instance. If the result is not an ObjectSyncStatus,
    /// the current values stay unchanged.
    /// </summary>
    public void ReadXml( XmlReader reader )
    {
      var serializer = new XmlSerializer( typeof( ObjectSyncStatus ) ) ;
      var status = serializer.Deserialize( reader ) as ObjectSyncStatus ;

      if( status != null )
      {
        Object = status.Object ;
        StatusType = status.StatusType ;
        ErrorMessage = status.ErrorMessage ;
      }
    }

    public void WriteXml( XmlWriter writer )
    {
      var serializer = new XmlSerializer( typeof( ObjectSyncStatus ) ) ;
      serializer.Serialize( writer, this ) ;
    }
  }
}
