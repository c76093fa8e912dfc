/*
 * Holds the settings of one import run and converts them to and from XML through IXmlSerializable;
 * ConnectorSpaceManager stores that XML per connection and object type. WriteXml emits an
 * importContext element with one child for each property that is set, and ReadXml walks every node
 * it is given, filling properties by element name. Properties absent from the XML keep their
 * current values, and unknown elements are only logged.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Torritix.QuickConnect.ServiceModel;
using Torritix.QuickConnect.ServiceModel.Internal;
using NLog;

namespace Torritix.QuickConnect.ConnectorSpace
{
  public class ImportedDataContext : IXmlSerializable
  {
    private const string importContextTag = "importContext";
    private const string importCookieTag = "importCookie";
    private const string importedAttributesTag = "importedAttributes";
    private const string scopeTag = "scope";
    private const string filterTag = "filters";
    private const string duplicateStrategyTag = "duplicateStrategy";
    private const string duplicateStrategyTypeAttributeTag = "type";

    private static readonly Logger log = LogManager.GetCurrentClassLogger();

    public string ImportCookie { get; set; }

    public Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection ImportedAttributes { get; set; }

    public ScopeNodeCollection Scope { get; set; }

    public Filter ObjectTypeFilter { get; set; }

    public AnchorStrategy DupAnchorStrategy { get; set; }

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // Reads to the end of the input rather than stopping at the end of importContext, so
      // anything after it in the same reader is read too.
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element)
        {
          switch (reader.Name)
          {
            // The wrapper element carries no data; its children are handled as the loop reaches
            // them.
            case importContextTag:
              break;
            case importCookieTag:
              ImportCookie = reader.ReadString();
              break;
            case importedAttributesTag:
              // An empty element, or one with no child element, leaves ImportedAttributes
              // unchanged; otherwise the reader moves onto the first child and the collection is
              // read from there.
              if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                ImportedAttributes = Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.ReadInOuterScope<Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection>(reader, new Torritix.QuickConnect.UnifiedConnectorModel.QcAttributeNameCollection(), (r, col) => Torritix.QuickConnect.UnifiedConnectorModel.Internal.SerializationHelper.ReadXml(col, r));
              break;
            case scopeTag:
              // Created before the checks, so an empty scope element reads back as an empty
              // collection, not null, keeping a written empty Scope distinct from a missing one.
              Scope = new ScopeNodeCollection();
              if (!reader.IsEmptyElement && reader.Read())
              {
                // A ScopeNode is read each time the reader sits on a start element; the loop ends
                // at the scope end tag.
                while (reader.IsStartElement())
                {
                  Scope.Add(Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.CreateFromReader<ScopeNode>(reader));
                }
              }
              break;
            case filterTag:
              if (!reader.IsEmptyElement && reader.Read() && reader.IsStartElement())
                ObjectTypeFilter = Torritix.QuickConnect.UnifiedConnectorModel.Internal.XmlTools.CreateFromReader<Filter>(reader);
              break;
            case duplicateStrategyTag:
              {
                var value = reader.GetAttribute(duplicateStrategyTypeAttributeTag);
                AnchorStrategy dupAnchorStrategy;
                // Parsing is case-sensitive; a missing or unrecognized type attribute leaves
                // DupAnchorStrategy as it was.
                if (Enum.TryParse(value, out dupAnchorStrategy))
                  DupAnchorStrategy = dupAnchorStrategy;
              }
              break;
            default:
              // Unknown elements are logged and skipped, and reading continues with the next node.
              log.Warn("XmlNode '{0}' is unknown!", reader.Name);
              break;
          }
        }
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      writer.WriteStartElement(importContextTag);

      // Only null is skipped: an empty cookie is still written and reads back as an empty string.
      if (ImportCookie != null)
        writer.WriteElementString(importCookieTag, ImportCookie);

      if (ImportedAttributes != null)
      {
        writer.WriteStartElement(importedAttributesTag);
        Torritix.QuickConnect.UnifiedConnectorModel.Internal.SerializationHelper.WriteXml(ImportedAttributes, writer);
        writer.WriteEndElement();
      }

      if (Scope != null)
      {
        writer.WriteStartElement(scopeTag);
        foreach (ScopeNode node in Scope)
        {
          node.WriteXml(writer);
        }
        writer.WriteEndElement();
      }

      if (ObjectTypeFilter != null)
      {
        writer.WriteStartElement(filterTag);
        ObjectTypeFilter.WriteXml(writer);
        writer.WriteEndElement();
      }

      // Error (the default) is left out when writing. After reading, it is therefore whatever default the
      // property already holds.
      if (DupAnchorStrategy != AnchorStrategy.Error)
      {
        writer.WriteStartElement(duplicateStrategyTag);
        writer.WriteAttributeString(duplicateStrategyTypeAttributeTag, DupAnchorStrategy.ToString());
        writer.WriteEndElement();
      }

      // Closes importContext; GetContext later parses this XML back into a new instance.
      writer.WriteEndElement();
    }
  }
}
