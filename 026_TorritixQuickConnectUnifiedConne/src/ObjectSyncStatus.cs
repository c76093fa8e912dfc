/*
 * Reports the sync outcome for one entry: the entry, a status type and an optional error message,
 * all fixed by the constructors. It serializes itself by hand so that the nested SystemEntry goes
 * through its own XmlSerializer inside an Object element. WriteXml always emits StatusType and
 * emits the other two only when non-null. ReadXml accepts the child elements in any order and
 * leaves a field unchanged when its element is absent, which matches the omitted ones.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Torritix.QuickConnect.UnifiedConnectorModel
{
  public class ObjectSyncStatus : IXmlSerializable
  {
    private ObjectSyncStatus()
    {
    }

    public ObjectSyncStatus( SystemEntry sourceObject, SyncStatusType statusType )
      : this( sourceObject, statusType, null )
    {
    }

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

    public XmlSchema GetSchema()
    {
      return ( null ) ;
    }

    /// <summary>
    /// Fields are read from their child elements. Fields without an element
    /// keep their current values.
    /// </summary>
    public void ReadXml( XmlReader reader )
    {
      // IsEmptyElement must be read before ReadStartElement moves past the start tag; an empty
      // wrapper has no children and no end tag to consume.
      bool isEmpty = reader.IsEmptyElement ;
      reader.ReadStartElement() ;
      if( isEmpty )
        return ;

      reader.MoveToContent() ;
      // Each case must leave the reader past its element, otherwise MoveToContent would land on it
      // again and the loop would never end.
      while( reader.NodeType == XmlNodeType.Element )
      {
        switch( reader.LocalName )
        {
          case "StatusType":
            // Enum.Parse throws on a name that is not a SyncStatusType member.
            StatusType = ( SyncStatusType )Enum.Parse( typeof( SyncStatusType ), reader.ReadElementContentAsString() ) ;
            break ;
          case "ErrorMessage":
            ErrorMessage = reader.ReadElementContentAsString() ;
            break ;
          case "Object":
            if( reader.IsEmptyElement )
            {
              reader.Skip() ;
              break ;
            }
            reader.ReadStartElement() ;
            reader.MoveToContent() ;
            // The inner serializer consumes the entry element itself, leaving the reader at the
            // Object end tag that ReadEndElement then closes.
            Object = ( SystemEntry )new XmlSerializer( typeof( SystemEntry ) ).Deserialize( reader ) ;
            reader.MoveToContent() ;
            reader.ReadEndElement() ;
            break ;
          default:
            reader.Skip() ;
            break ;
        }
        reader.MoveToContent() ;
      }
      reader.ReadEndElement() ;
    }

    public void WriteXml( XmlWriter writer )
    {
      writer.WriteElementString( "StatusType", StatusType.ToString() ) ;
      if( ErrorMessage != null )
        writer.WriteElementString( "ErrorMessage", ErrorMessage ) ;
      if( Object != null )
      {
        writer.WriteStartElement( "Object" ) ;
        new XmlSerializer( typeof( SystemEntry ) ).Serialize( writer, Object ) ;
        writer.WriteEndElement() ;
      }
    }
  }
}
