using System;
using System.Xml;

using Torritix.QuickConnect.ServiceModel.Internal;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
  #region class LinkedConnectionsPair

  /// <summary>
  /// Represents pair of interconnected connections objects.
  /// </summary>
  public class LinkedConnectionsPair
    : IdentifiedConfigurationObject<LinkedConnectionsPair>
  {
    /// <summary>
    /// Value of 'linkedConnectionsPair' tag used in configuration XML file.
    /// </summary>
    private const string linkedConnectionsPairTag = "linkedConnectionsPair";

    /// <summary>
    /// Value of 'linkedObjectTypes' tag used in configuration XML file.
    /// </summary>
    private const string linkedObjectTypesTag = "linkedObjectTypes";

    /// <summary>
    /// Value of 'id' attribute used in configuration XML file.
    /// </summary>
    private const string idAttributeName = "id";

    /// <summary>
    /// Value of 'connection1' attribute used in configuration XML file.
    /// </summary>
    private const string connection1AttributeName = "connection1";

    /// <summary>
    /// Value of 'connection2' attribute used in configuration XML file.
    /// </summary>
    private const string connection2AttributeName = "connection2";

    /// <summary>
    /// Guid.Empty until set by a constructor or by ReadXml.
    /// </summary>
    Guid connection1Id = Guid.Empty;

    Guid connection2Id = Guid.Empty;

    /// <summary>
    /// Field to store the linked object types pairs.
    /// </summary>
    private readonly LinkedObjectTypesPairCollection linkedObjectTypes;

    #region constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public LinkedConnectionsPair()
      : this( Guid.Empty, Guid.Empty )
    {
    }
    
    /// <summary>
    /// Constructor.
    /// </summary>
    public LinkedConnectionsPair( Guid connection1Id, Guid connection2Id )
      : this( Guid.NewGuid(), connection1Id, connection2Id )
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public LinkedConnectionsPair( Guid id, Guid connection1Id, Guid connection2Id )
      : base( id )
    {
      this.connection1Id = connection1Id;
      this.connection2Id = connection2Id;
      // The collection is created after both connection ids are set, because it validates added
      // pairs against them and stamps them with this pair's Id.
      linkedObjectTypes = new LinkedObjectTypesPairCollection( this );
    }
    
    #endregion

    #region public properties

    /// <summary>
    /// Gets the ID of the first connection.
    /// </summary>
    public Guid Connection1Id
    {
      get
      {
        return connection1Id;
      }
    }

    /// <summary>
    /// Gets the ID of the second connection.
    /// </summary>
    public Guid Connection2Id
    {
      get
      {
        return connection2Id;
      }
    }

    /// <summary>
    /// Gets the linked types of connections objects.
    /// </summary>
    public LinkedObjectTypesPairCollection LinkedObjectTypePairs
    {
      get
      {
        return linkedObjectTypes;
      }
    }
    
    #endregion

    #region public methods

    /// <summary>
    /// Reads the XML representation of connections pair
    /// </summary>
    /// <param name="reader">Source XML reader.</param>
    public override void ReadXml( XmlReader reader )
    {
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.Element )
        {
          switch( reader.Name )
          {
            case linkedConnectionsPairTag :
              if( reader.MoveToAttribute( idAttributeName ) )
              {
                // The Guid constructor throws FormatException for a malformed value, so a bad id
                // stops the read.
                Id = new Guid( reader.ReadContentAsString() );
              }
              if( reader.MoveToAttribute( connection1AttributeName ) )
              {
                connection1Id = new Guid( reader.ReadContentAsString() );
              }
              if( reader.MoveToAttribute( connection2AttributeName ) )
              {
                connection2Id = new Guid( reader.ReadContentAsString() );
              }
              break;
            case linkedObjectTypesTag :
              if( !reader.IsEmptyElement )
              {
                // Moves onto the first child; each CreateFromReader call is expected to leave the
                // reader on the next sibling or the closing tag, otherwise this loop would not
                // advance.
                reader.Read();
                while( reader.IsStartElement() )
                {
                  // Adding goes through validation, so a types pair whose connection ids do not
                  // match this pair's throws InvalidOperationException.
                  linkedObjectTypes.Add( XmlTools.CreateFromReader<LinkedObjectTypesPair>( reader ) );
                }
              }
              break;
            default:
              log.Warn( "XmlNode '{0}' is unknown!", reader.Name );
              break;
          }
        }
      }
    }
    
    /// <summary>
    /// Writes the XML representation of connections pair
    /// </summary>
    /// <param name="writer">Target XML writer.</param>
    public override void WriteXml( XmlWriter writer )
    {
      writer.WriteStartElement( linkedConnectionsPairTag );
      
      // The "B" format writes braces, for example {00000000-0000-0000-0000-000000000000}, which
      // the Guid constructor accepts on read.
      writer.WriteAttributeString( idAttributeName, Id.ToString( "B" ) );
      writer.WriteAttributeString( connection1AttributeName, connection1Id.ToString( "B" ) );
      writer.WriteAttributeString( connection2AttributeName, connection2Id.ToString( "B" ) );
      
      // The element is always written, even with no types pairs, which reads back as an empty
      // collection.
      writer.WriteStartElement( linkedObjectTypesTag );
      foreach( var pair in linkedObjectTypes )
      {
        pair.WriteXml( writer );
      }
      writer.WriteEndElement();
      
      writer.WriteEndElement();
    }

    #endregion

    /// <summary>
    /// Instance of logger class.
    /// </summary>
#pragma warning disable 414
    // ReSharper disable NotAccessedField.Local
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
#pragma warning restore 414
    // ReSharper restore NotAccessedField.Local
  }
  #endregion

  #region class LinkedConnectionsPairUtils

  /// <summary>
  /// Static utility class for LinkedConnectionsPair enumerations.
  /// </summary>
  public static class LinkedConnectionsPairUtils
  {
    /// <summary>
    /// Gets the item for given connectoin Ids.
    /// </summary>
    /// <param name="source">Source enumerable object.</param>
    /// <param name="connectionId1">Connectoin Id from interconnected connections pair.</param>
    /// <param name="connectionId2">Connectoin Id from interconnected connections pair.</param>
    /// <param name="connectionsPair">When this method returns, contains the connections pair that matches to connectionId1 and connectionId2; otherwise, the default value for the type of the connectionsPair parameter. This parameter is passed uninitialized; any value originally supplied in connectionsPair will be overwritten.</param>
    /// <returns>true if connectionsPair pair was found; otherwise, false.</returns>
    public static bool TryGetItem(
      this System.Collections.Generic.IEnumerable<LinkedConnectionsPair> source,
      Guid connectionId1,
      Guid connectionId2,
      out LinkedConnectionsPair connectionsPair
      )
    {
      foreach( var item in source )
      {
        // Order does not matter: (A, B) matches a pair stored as (B, A). The first match wins if
        // duplicates exist.
        if( ( item.Connection1Id == connectionId1 && item.Connection2Id == connectionId2 ) ||
          ( item.Connection1Id == connectionId2 && item.Connection2Id == connectionId1 ) )
        {
          connectionsPair = item;
          return true;
        }
      }
      connectionsPair = null;
      return false;
    }

    /// <summary>
    /// Method that tries to retrieve existing object that includes given set of connections id, if not - a new one is created.
    /// </summary>
    /// <param name="source">Source collection.</param>
    /// <param name="connectionId1">Connectoin Id from interconnected connections pair.</param>
    /// <param name="connectionId2">Connectoin Id from interconnected connections pair.</param>
    /// <param name="isNew">Set to true whether instance was created.</param>
    /// <returns>Existing or newly created connections pair.</returns>
    public static LinkedConnectionsPair GetExistingOrCreateNewItem(
      this System.Collections.Generic.IEnumerable<LinkedConnectionsPair> source,
      Guid connectionId1,
      Guid connectionId2,
      out bool isNew
      )
    {
      LinkedConnectionsPair connectionsPair;
      if( source.TryGetItem( connectionId1, connectionId2, out connectionsPair ) )
      {
        isNew = false;
        return connectionsPair;
      }
      else
      {
        // create
        connectionsPair = new LinkedConnectionsPair( connectionId1, connectionId2 );
        isNew = true;
        return connectionsPair;
      }
    }

    /// <summary>
    /// Gets the object types pair from given collections connection Ids and object types.
    /// </summary>
    /// <param name="source">Source collection.</param>
    /// <param name="connectionId1">Connectoin Id from interconnected connections pair.</param>
    /// <param name="connectionId2">Connectoin Id from interconnected connections pair.</param>
    /// <param name="objectType1">Object type for first connection.</param>
    /// <param name="objectType2">Object type for second connection.</param>
    /// <param name="typesPair">When this method returns, contains the types pair that matches to connectionId1, connectionId2 and object types; otherwise, the default value for the type of the typesPair parameter. This parameter is passed uninitialized; any value originally supplied in typesPair will be overwritten.</param>
    /// <returns>True if types pair was found; otherwise false.</returns>
    public static bool TryGetTypesPair(
      this System.Collections.Generic.IEnumerable<LinkedConnectionsPair> source,
      Guid connectionId1,
      Guid connectionId2,
      string objectType1,
      string objectType2,
      out LinkedObjectTypesPair typesPair
      )
    {
      LinkedConnectionsPair connectionsPair;
      return source.TryGetTypesPair( connectionId1, connectionId2, objectType1, objectType2, out typesPair, out connectionsPair );
    }

    /// <summary>
    /// As TryGetTypesPair, also giving the connections pair that holds the types pair.
    /// </summary>
    public static bool TryGetTypesPair(
      this System.Collections.Generic.IEnumerable<LinkedConnectionsPair> source,
      Guid connectionId1,
      Guid connectionId2,
      string objectType1,
      string objectType2,
      out LinkedObjectTypesPair typesPair,
      out LinkedConnectionsPair connectionsPair
      )
    {
      if( source.TryGetItem( connectionId1, connectionId2, out connectionsPair ) )
      {
        // The same ids in the same order are passed on, so the object types are matched to
        // connectionId1 and connectionId2 respectively.
        return connectionsPair.LinkedObjectTypePairs.TryGetItem( connectionId1, connectionId2, objectType1, objectType2, out typesPair );
      }
      typesPair = null;
      return false;
    }
  }
  #endregion
}
