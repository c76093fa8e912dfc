using System;
using System.Xml;

namespace JalneBex.Common.Configuration
{
  #region class ContainerRule

  /// <summary>
  /// Represents rule applied on container fields to generate value uniqueing them.
  /// </summary>
  public class ContainerRule : ConfigurationObject<ContainerRule> 
  {
    /// <summary>
    /// Value of 'containerRule' element used in configuration XML file.
    /// </summary>
    private const string containerRuleTag = "containerRule";
    /// <summary>
    /// Value of 'fixedContainer' element used in configuration XML file.
    /// </summary>
    private const string fixedContainerTag = "fixedContainer";

    /// <summary>
    /// Value of 'rule' element used in configuration XML file.
    /// </summary>
    private const string ruleTag = "rule";

    /// <summary>
    /// Field for storing fixed container.
    /// </summary>
    ContainerNode fixedContainer = null;

    /// <summary>
    /// Field for storing container rule.
    /// </summary>
    ValueGenerationRule rule = null;

    #region constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerRule()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerRule( ContainerNode fixedContainer )
    {
      if( fixedContainer == null )
      {
        // The parameter name reported is the XML tag, not the C# parameter name.
        throw new ArgumentNullException( fixedContainerTag );
      }
      this.fixedContainer = fixedContainer;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public ContainerRule( ValueGenerationRule rule )
    {
      if( rule == null )
      {
        throw new ArgumentNullException( ruleTag );
      }
      // A rule without an inner rule is rejected here, but ReadXml does not apply this check.
      if( rule.InnerRule == null )
      {
        throw new ArgumentException( "invalid rule", "rule.InnerRule" );
      }
      this.rule = rule;
    }

    #endregion

    #region public properties

    /// <summary>
    /// Container object, detected based on configured container path value.
    /// </summary>
    public ContainerNode FixedContainer
    {
      get
      {
        return fixedContainer;
      }
    }

    /// <summary>
    /// Rule to attribute overflow in case container object was not provided.
    /// </summary>
    public ValueGenerationRule Rule
    {
      get
      {
        return rule;
      }
    }

    /// <summary>
    /// Determines whether the current ContainerRule instance has a fixed container. 
    /// </summary>
    public bool IsFixedContainer
    {
      get
      {
        return fixedContainer != null;
      }
    }

    /// <summary>
    /// Determines whether the current ContainerRule instance has a value generation rule. 
    /// </summary>
    public bool IsValueGenerationRule
    {
      get
      {
        return rule != null;
      }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Reads the XML representation of rule
    /// </summary>
    /// <param name="reader">Source XML reader.</param>
    public override void ReadXml( XmlReader reader )
    {
      // Reading may set both the fixed container and the rule if both elements appear, so
      // IsFixedContainer and IsValueGenerationRule are not exclusive after a read.
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.Element )
        {
          switch( reader.Name )
          {
            // The outer element carries no data; only its children are used.
            case containerRuleTag :
              break;
            case fixedContainerTag :
              if( !reader.IsEmptyElement )
              {
                // The reader is moved onto the first child so that CreateFromReader starts at the
                // nested element; an empty element leaves the field null.
                if( reader.Read() && reader.IsStartElement() )
                {
                  fixedContainer = XmlTools.CreateFromReader<ContainerNode>( reader );
                }
              }
              break;
            case ruleTag :
              if( !reader.IsEmptyElement )
              {
                if( reader.Read() && reader.IsStartElement() )
                {
                  rule = XmlTools.CreateFromReader<ValueGenerationRule>( reader );
                }
              }
              break;
            default :
              log.Warn( "XmlNode '{0}' is unknown!", reader.Name );
              break;
          }
        }
      }
    }

    /// <summary>
    /// Writes the XML representation of rule
    /// </summary>
    /// <param name="writer">Target XML writer.</param>
    public override void WriteXml( XmlWriter writer )
    {
      writer.WriteStartElement( containerRuleTag );
      // Only configured parts are written, so an unconfigured rule produces an empty
      // 'containerRule' element.
      if( fixedContainer != null )
      {
        writer.WriteStartElement( fixedContainerTag );
        fixedContainer.WriteXml( writer );
        writer.WriteEndElement();
      }
      if( rule != null )
      {
        writer.WriteStartElement( ruleTag );
        rule.WriteXml( writer );
        writer.WriteEndElement();
      }
      writer.WriteEndElement();
    }

    /// <summary>
    /// True when either part is set; a rule read from XML with neither child element is not
    /// configured.
    /// </summary>
    internal bool IsConfigured
    {
      get
      {
        return fixedContainer != null || rule != null;
      }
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

}
