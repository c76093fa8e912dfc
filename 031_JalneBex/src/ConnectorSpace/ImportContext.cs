/*
 * Holds the state saved for one import: an import cookie, the imported attribute names, a list of
 * scope nodes and an object type filter. It converts this state to and from XML by hand through
 * IXmlSerializable. WriteXml emits an importContext element with one child for each property that
 * is not null. ReadXml walks every node of the input and fills properties by element name, so a
 * property whose element is absent stays null. The manager stores the XML string in the sub spaces
 * table through XmlTools and rebuilds the object from it on request.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using NLog;
using JalneBex.Common;
using JalneBex.Common.Configuration;
using JalneBex.ConnectorModel;

namespace JalneBex.ConnectorSpace
{    
    public class ImportContext : IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        #region Tags

        /// <summary>
        /// These names must match between ReadXml and WriteXml, and renaming one stops contexts
        /// that are already stored from reading back.
        /// </summary>
        private const string importContextTag = "importContext";
        private const string importCookieTag = "importCookie";
        private const string importedAttributesTag = "importedAttributes";
        private const string scopeTag = "scope";
        private const string filterTag = "filters";
        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets import cookie
        /// </summary>
        public string ImportCookie
        {
            get { return importCookie; }
            set { importCookie = value; }
        }

        /// <summary>
        /// Gets or sets added attributes
        /// </summary>
        public QcAttributeNameCollection ImportedAttributes
        {
            get { return importedAttributes; }
            set { importedAttributes = value; }
        }

        /// <summary>
        /// Gets or sets scope
        /// </summary>
        public ScopeNodeCollection Scope
        {
            get { return scope; }
            set { scope = value; }
        }

        /// <summary>
        /// Gets or sets object type filter.
        /// </summary>
        public Filter ObjectTypeFilter
        {
            get { return objectTypeFilter; }
            set { objectTypeFilter = value; }
        }

        #endregion

        #region IXmlSerializable methods

        public XmlSchema GetSchema()
        {
            return null;
        }

        #region Import

        public void ReadXml(XmlReader reader)
        {
            // The loop reads to the end of the input instead of stopping at the closing
            // importContext tag. Elements are recognized by name at any nesting depth.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        // The wrapper written by WriteXml carries no data. Breaking here lets the
                        // next Read step into its children.
                        case importContextTag:
                            break;

                        case importCookieTag:
                            {
                                // ReadString returns the element's text, which is an empty string
                                // for an empty element, so a cookie written as empty reads back as
                                // empty rather than null.
                                ImportCookie = reader.ReadString();
                                break;
                            }

                        case importedAttributesTag:
                            {
                                // An empty element leaves ImportedAttributes null. Otherwise Read
                                // moves inside, and IsStartElement skips whitespace to confirm
                                // that a child element follows before the collection is read.
                                if (!reader.IsEmptyElement && reader.Read())
                                {
                                    if (reader.IsStartElement())
                                    {
                                        ImportedAttributes =
                                            XmlTools.ReadInOuterScope(reader,
                                                new QcAttributeNameCollection(),
                                                (XmlReader r, QcAttributeNameCollection col) => QcAttributeNameCollectionSerializer.ReadXml(col, r));
                                    }
                                }

                                break;
                            }

                        case scopeTag:
                            {
                                // The collection is created before the emptiness check, so an
                                // empty scope element yields an empty collection rather than null.
                                Scope = new ScopeNodeCollection();

                                if (!reader.IsEmptyElement && reader.Read())
                                {
                                    // Each CreateFromReader call must leave the reader past the
                                    // node it read. The loop ends at the first non-element,
                                    // normally the closing scope tag.
                                    while (reader.IsStartElement())
                                    {
                                        Scope.Add(XmlTools.CreateFromReader<ScopeNode>(reader));
                                    }
                                }

                                break;
                            }

                        case filterTag:
                            {
                                if (!reader.IsEmptyElement && reader.Read())
                                {
                                    if (reader.IsStartElement())
                                    {
                                        // Only the first child element becomes the filter.
                                        ObjectTypeFilter = XmlTools.CreateFromReader<Filter>(reader);
                                    }
                                }

                                break;
                            }
                        default:
                            {
                                // An unknown element only produces a warning. Reading goes on with
                                // the next node, including any children of that element.
                                log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                                break;
                            }
                    }
                }
            }
        }
        #endregion

        #region Export

        public void WriteXml(XmlWriter writer)
        {
            // WriteXml writes its own importContext wrapper, which ReadXml passes over.
            writer.WriteStartElement(importContextTag);

            // Null properties are left out entirely and read back as null. An empty Scope still
            // writes a scope element and reads back as an empty collection.
            if (ImportCookie != null)
            {
                writer.WriteElementString(importCookieTag, ImportCookie);
            }
            if (ImportedAttributes != null)
            {
                writer.WriteStartElement(importedAttributesTag);
                QcAttributeNameCollectionSerializer.WriteXml(ImportedAttributes, writer);
                writer.WriteEndElement();
            }
            if (Scope != null)
            {
                writer.WriteStartElement(scopeTag);
                // Each node writes itself, and ReadXml reads them back one per child element in
                // the same order.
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

            writer.WriteEndElement(); // importContextTag
        }


        #endregion
        #endregion

        #region private fields
        /// <summary>
        /// These are the backing fields for the properties. All start null, which WriteXml treats
        /// as absent.
        /// </summary>
        string importCookie;
        QcAttributeNameCollection importedAttributes;
        ScopeNodeCollection scope;
        Filter objectTypeFilter;
        #endregion
    }
}
