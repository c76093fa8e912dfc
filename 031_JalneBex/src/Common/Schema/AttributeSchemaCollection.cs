/*
 * Holds attribute schemas keyed by name without regard to letter case, and reads or writes them as
 * an "attrs" element whose children are "a" elements. Every change to the list passes through the
 * four overridden mutators, which throw InvalidOperationException once MakeReadOnly has been
 * called. After that, Add, Insert, Remove, Clear and the indexer setter all fail.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Xml.Schema;

using NLog;

namespace JalneBex.Common.Schema
{
    public class AttributeSchemaCollection : KeyedCollection<string, AttributeSchema>, 
        IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private bool _isReadOnly;

        public AttributeSchemaCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// A duplicate name throws ArgumentException on Add, so "Mail" and "mail" cannot both be
        /// present. An item with a null name is kept in the list but cannot be found by key.
        /// </summary>
        protected override string GetKeyForItem(AttributeSchema item)
        {
            return item.Name;
        }

        protected override void SetItem(int index, AttributeSchema item)
        {
            CheckReadOnly();
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            CheckReadOnly();
            base.ClearItems();
        }

        protected override void InsertItem(int index, AttributeSchema item)
        {
            CheckReadOnly();
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckReadOnly();
            base.RemoveItem(index);
        }

        private void CheckReadOnly()
        {
            if (_isReadOnly)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// One-way: no member clears the flag again.
        /// </summary>
        public void MakeReadOnly()
        {
            _isReadOnly = true;
        }

        public bool TryGetValue(string name, out AttributeSchema attributeSchema)
        {
            // The base dictionary is null until the first item is added, so an empty collection
            // returns false here instead of throwing.
            var dictionary = base.Dictionary;
            if (dictionary == null)
            {
                attributeSchema = null;
                return false;
            }
            return dictionary.TryGetValue(name, out attributeSchema);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public virtual void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "attrs":
                                // If "attrs" has no "a" descendant, the case ends. Otherwise the
                                // loop continues while the reader sits on another "a" start
                                // element, and it relies on each CreateFromReader call moving the
                                // reader past the element it just read.
                                if (!reader.ReadToDescendant("a"))
                                    break;
                                while (reader.IsStartElement("a"))
                                {
                                    AttributeSchema attributeSchema = XmlTools.CreateFromReader<AttributeSchema>(reader);
                                    Add(attributeSchema);
                                }
                                break;
                        }
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.EndElement:
                    case XmlNodeType.XmlDeclaration:
                        break;
                    default:
                        log.Warn("XmlNode '{0}' is unknown!", reader.Name);
                        break;
                }
            }
        }

        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("attrs");
            // Writes "attrs" even when the collection is empty; ClassSchema.WriteXml avoids
            // calling this for an empty collection.
            foreach (AttributeSchema attributeSchema in this)
            {
                attributeSchema.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
