// ReSharper disable once CheckNamespace

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Torritix.QuickConnect.UnifiedConnectorModel;
using Torritix.QuickConnect.UnifiedConnectorModel.Internal;

namespace Torritix.QuickConnect.ServiceModel.Internal
{
    /// <summary>
    /// Holds attribute definitions keyed by Name with case-insensitive ordinal matching, so "Email"
    /// and "EMAIL" count as one key and adding both throws as a duplicate. Its XML form is an attrs
    /// element with one a element per definition.
    /// </summary>
    public class AttributeSchemaCollection : KeyedCollection<string, AttributeSchemaDefinition>,
                                             IXmlSerializable
    {
        /// <summary>
        /// Set only by MakeReadOnly and never cleared; each mutating override checks it.
        /// </summary>
        private bool _isReadOnly;

        public AttributeSchemaCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }


        /// <summary>
        /// KeyedCollection reads the key when an item is inserted, so renaming a definition already
        /// in the collection does not move it to a new key.
        /// </summary>
        protected override string GetKeyForItem(AttributeSchemaDefinition item)
        {
            return item.Name;
        }

        /// <summary>
        /// Add, Insert, Remove, Clear and the indexer setter all route through these four
        /// overrides, so guarding each one covers every public way to change the collection.
        /// </summary>
        protected override void SetItem(int index, AttributeSchemaDefinition item)
        {
            CheckReadOnly();
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            CheckReadOnly();
            base.ClearItems();
        }

        protected override void InsertItem(int index, AttributeSchemaDefinition item)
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
            {
                throw new InvalidOperationException();
            }
        }


        /// <summary>
        /// There is no way back, and ReadXml on a read-only collection throws on its first Add.
        /// </summary>
        public void MakeReadOnly()
        {
            _isReadOnly = true;
        }


        /// <summary>
        /// KeyedCollection builds its lookup dictionary only when the first item is added, so
        /// Dictionary is null for a collection that was never filled; that case reports not found
        /// instead of throwing.
        /// </summary>
        public bool TryGetValue(string name, out AttributeSchemaDefinition attributeSchema)
        {
            var dictionary = Dictionary;
            if (dictionary == null)
            {
                attributeSchema = null;
                return false;
            }

            return dictionary.TryGetValue(name, out attributeSchema);
        }


        /// <summary>
        /// Adds each definition in turn, so a duplicate name throws as Add does.
        /// </summary>
        public void AddRange(IEnumerable<AttributeSchemaDefinition> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }


        /// <summary>
        /// XmlTools builds this from the collection on each get; nothing is cached.
        /// </summary>
        public string XmlRepresentation
        {
            get { return XmlTools.GetXmlRepresentation(this); }
        }

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }


        /// <summary>
        /// Reads every node until the reader is exhausted rather than stopping at its own end tag,
        /// and acts only on attrs elements. Items are appended to what the collection already
        /// holds, so a name already present throws.
        /// </summary>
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
                                // ReadToDescendant moves onto the first a child; if there is none,
                                // the attrs element is passed over.
                                if (reader.ReadToDescendant("a"))
                                {
                                    // IsStartElement skips whitespace to the next content node, so
                                    // the loop runs while siblings are a elements; it relies on
                                    // ReadInOuterScope leaving the reader past the element it just
                                    // read.
                                    while (reader.IsStartElement("a"))
                                    {
                                        var attr = XmlTools.ReadInOuterScope(reader, new AttributeSchemaDefinition(), ReadAttributeSchemaXml);
                                        Add(attr);
                                    }
                                }

                                break;
                        }

                        break;
                }
            }
        }


        /// <summary>
        /// Fills one definition from the nodes it is given: attributes of the a element set the
        /// scalar fields, and each data element adds one metadata entry, while the metaData wrapper
        /// itself is not matched and is simply walked through.
        /// </summary>
        private void ReadAttributeSchemaXml(XmlReader reader, AttributeSchemaDefinition attr)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "a":
                                if (reader.MoveToAttribute("name"))
                                {
                                    attr.Name = reader.ReadContentAsString();
                                }

                                if (reader.MoveToAttribute("displayName"))
                                {
                                    attr.DisplayName = reader.ReadContentAsString();
                                }

                                if (reader.MoveToAttribute("type"))
                                {
                                    string type = reader.ReadContentAsString();
                                    // Enum.Parse is case-sensitive here and throws
                                    // ArgumentException for a name that is not a QcAttributeType
                                    // member.
                                    attr.Type = (QcAttributeType)Enum.Parse(typeof(QcAttributeType), type);
                                }

                                if (reader.MoveToAttribute("isSingleValued"))
                                {
                                    string text = reader.ReadContentAsString();
                                    // bool.Parse accepts True or False in any letter case and
                                    // throws FormatException for anything else.
                                    attr.IsSingleValued = bool.Parse(text);
                                }

                                if (reader.MoveToAttribute("isObjectReference"))
                                {
                                    string text = reader.ReadContentAsString();
                                    attr.IsObjectReference = bool.Parse(text);
                                }

                                break;

                            case "data":
                                {
                                    // A data element without a key attribute is stored under the
                                    // empty string, and a repeated key keeps the last value.
                                    string key = string.Empty;
                                    if (reader.MoveToAttribute("key"))
                                    {
                                        key = reader.ReadContentAsString();
                                    }

                                    string value = reader.ReadString();

                                    attr.MetaData[key] = value;
                                }
                                break;
                        }

                        break;
                }
            }
        }


        public virtual void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("attrs");
            foreach (var attr in this)
            {
                WriteAttributeSchemaXml(attr, writer);
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Writes a value only when it differs from an assumed default: type when not String,
        /// isSingleValued only when false, isObjectReference only when true. The reader leaves an
        /// absent attribute at the value a new AttributeSchemaDefinition starts with, so a round
        /// trip depends on those starting values matching.
        /// </summary>
        private void WriteAttributeSchemaXml(AttributeSchemaDefinition attr, XmlWriter writer)
        {
            writer.WriteStartElement("a");
            writer.WriteAttributeString("name", attr.Name);

            if (attr.DisplayName != null)
            {
                writer.WriteAttributeString("displayName", attr.DisplayName);
            }

            if (attr.Type != QcAttributeType.String)
            {
                writer.WriteAttributeString("type", attr.Type.ToString());
            }

            if (!attr.IsSingleValued)
            {
                writer.WriteAttributeString("isSingleValued", attr.IsSingleValued.ToString());
            }

            if (attr.IsObjectReference)
            {
                writer.WriteAttributeString("isObjectReference", attr.IsObjectReference.ToString());
            }

            if (attr.MetaData.Count > 0)
            {
                writer.WriteStartElement("metaData");

                // The data elements sit inside a metaData wrapper, and the reader finds them by
                // walking every node.
                foreach (var metaData in attr.MetaData)
                {
                    writer.WriteStartElement("data");
                    writer.WriteAttributeString("key", metaData.Key);
                    writer.WriteString(metaData.Value);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        #endregion
    }
}
