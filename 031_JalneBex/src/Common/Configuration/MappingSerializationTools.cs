using System;
using System.Xml;

namespace JalneBex.Common.Configuration
{
  /// <summary>
  /// Internal class implementing XML serialization methods.
  /// </summary>
  internal static class MappingSerializationTools
  {
    /// <summary>
    /// Value of 'mappingRule' tag used in configuration XML file.
    /// </summary>
    private const string mappingRuleTag = "mappingRule";
    /// <summary>
    /// Value of 'mappingCondition' tag used in configuration XML file.
    /// </summary>
    private const string mappingConditionTag = "mappingCondition";
    /// <summary>
    /// Value of 'system1Rule' tag used in configuration XML file.
    /// </summary>
    private const string system1RuleTag = "system1Rule";
    /// <summary>
    /// Value of 'system2Rule' tag used in configuration XML file.
    /// </summary>
    private const string system2RuleTag = "system2Rule";
    /// <summary>
    /// Value of 'id' attribute used in configuration XML file.
    /// </summary>
    private const string idAttributeName = "id";

    /// <summary>
    /// Reads the XML representation of mapping rule.
    /// </summary>
    /// <param name="rule">Mapping rule to fill.</param>
    /// <param name="reader">Source XML reader.</param>
    internal static void ReadXml( this MappingRule rule, XmlReader reader )
    {
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.Element )
        {
          switch( reader.Name )
          {
            case mappingRuleTag :
              if( reader.MoveToAttribute( idAttributeName ) )
              {
                rule.Id = new Guid( reader.ReadContentAsString() );
              }
              // Returns from the id attribute to the element so IsEmptyElement and Read work on
              // the element.
              reader.MoveToElement();
              if( !reader.IsEmptyElement )
              {
                if( reader.Read() )
                {
                  while( reader.IsStartElement() )
                  {
                    // A later version's rule scopes and filters (scope1, filter1, ...) have no
                    // place here and are passed over.
                    if( reader.Name != mappingConditionTag ) { reader.Skip(); continue; }
                    // Each condition is read in its own scope, which keeps the nested read loop
                    // from consuming sibling conditions.
                    var condition = XmlTools.ReadInOuterScope(
                      reader,
                      new MappingCondition( rule.Parent ),
                      ( r, cond ) => ReadXml( cond, r )
                      );
                    rule.Add( condition );
                  }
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
    /// Reads the XML representation of mapping condition.
    /// </summary>
    /// <param name="condition">Mapping condition to fill.</param>
    /// <param name="reader">Source XML reader.</param>
    internal static void ReadXml( this MappingCondition condition, XmlReader reader )
    {
      while( reader.Read() )
      {
        if( reader.NodeType == XmlNodeType.Element )
        {
          switch( reader.Name )
          {
            case mappingConditionTag :
              if( reader.MoveToAttribute( idAttributeName ) )
              {
                condition.Id = new Guid( reader.ReadContentAsString() );
              }
              break;
            case system1RuleTag :
              if( !reader.IsEmptyElement )
              {
                if( reader.Read() && reader.IsStartElement() )
                {
                  // 'system1Rule' always maps to the parent's Connection1Id, so swapping the
                  // parent's connection order swaps which system each rule applies to.
                  condition.ValueRule[condition.Parent.Connection1Id] = XmlTools.CreateFromReader<ValueGenerationRule>( reader );
                }
              }
              break;
            case system2RuleTag :
              if( !reader.IsEmptyElement )
              {
                if( reader.Read() && reader.IsStartElement() )
                {
                  condition.ValueRule[condition.Parent.Connection2Id] = XmlTools.CreateFromReader<ValueGenerationRule>( reader );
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

    internal static void WriteXml( this MappingRule rule, XmlWriter writer )
    {
      writer.WriteStartElement( mappingRuleTag );
      writer.WriteAttributeString( idAttributeName, rule.Id.ToString( "B" ) );
      foreach( var condition in rule )
      {
        WriteXml( condition, writer );
      }
      writer.WriteEndElement();
    }

    internal static void WriteXml( this MappingCondition condition, XmlWriter writer )
    {
      writer.WriteStartElement( mappingConditionTag );
      writer.WriteAttributeString( idAttributeName, condition.Id.ToString( "B" ) );

      // Both system elements are always written; a missing rule gives an empty element, which the
      // reader skips and leaves unset.
      writer.WriteStartElement( system1RuleTag );
      var rule1 = condition.ValueRule[condition.Parent.Connection1Id];
      if( rule1 != null )
      {
        rule1.WriteXml( writer );
      }
      writer.WriteEndElement();

      writer.WriteStartElement( system2RuleTag );
      var rule2 = condition.ValueRule[condition.Parent.Connection2Id];
      if( rule2 != null )
      {
        rule2.WriteXml( writer );
      }
      writer.WriteEndElement();

      writer.WriteEndElement();
    }

    /// <summary>
    /// Instance of logger class.
    /// </summary>
#pragma warning disable 414
    // ReSharper disable NotAccessedField.Local
    private static readonly NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
#pragma warning restore 414
    // ReSharper restore NotAccessedField.Local
  }
}
