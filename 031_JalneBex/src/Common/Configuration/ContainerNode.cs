using System.Xml;

namespace JalneBex.Common.Configuration
{
  #region class ContainerNode

  /// <summary>
  /// Represents a CS container.
  /// </summary>
  public class ContainerNode
    : ConfigurationObject<ContainerNode>
  {
    /// <summary>
    /// Value of 'container' tag used in configuration XML file.
    /// </summary>
    private const string containerTag = "container";

    /// <summary>
    /// Value of 'id' attribute used in configuration XML file.
    /// </summary>
    private const string idAttributeName = "id";

    /// <summary>
    /// Field to store CS container id.
    /// </summary>
    private string containerId = string.Empty;
    
    #region constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerNode()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerNode( string containerId )
    {
      // The id becomes the collection key, so it should be set before the node is added to a
      // ContainerNodeCollection.
      this.containerId = containerId;
    }

    #endregion
    
    #region public properties

    /// <summary>
    /// Gets the ID of the CS container.
    /// </summary>
    public string ContainerId
    {
      get
      {
        return containerId;
      }
    }
    
    #endregion

    #region public methods

    /// <summary>
    /// Reads the XML representation of container
    /// </summary>
    /// <param name="reader">Source XML reader.</param>
    public override void ReadXml( XmlReader reader )
    {
      // The loop reads to the end of the reader, so the reader should be scoped to this
      // container's subtree; any element other than 'container' is only logged.
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.Element )
        {
          switch( reader.Name )
          {
            case containerTag :
              // A missing 'id' attribute leaves the id as it was, which is an empty string for a
              // node made with the parameterless constructor.
              if( reader.MoveToAttribute( idAttributeName ) )
              {
                containerId = reader.ReadContentAsString();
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
    /// Writes the XML representation of container
    /// </summary>
    /// <param name="writer">Target XML writer.</param>
    public override void WriteXml( XmlWriter writer )
    {
      writer.WriteStartElement( containerTag );
      // An empty id is written as an empty attribute, which reads back as an empty id.
      writer.WriteAttributeString( idAttributeName, containerId );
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

  #region class ContainerNodeCollection

  /// <summary>
  /// Represents collection of CS containers.
  /// </summary>
  public class ContainerNodeCollection
    : Common.Collections.DenyNullsKeyedCollection<string, ContainerNode>
  {
    /// <summary>
    /// Constructor.
    /// </summary>
    internal ContainerNodeCollection()
      : base( node => node.ContainerId )
    {
    }
  }

  #endregion
}
