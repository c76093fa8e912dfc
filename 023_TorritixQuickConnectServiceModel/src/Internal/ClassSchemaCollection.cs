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
    /// Holds class definitions keyed by Name with case-insensitive ordinal matching, so names that
    /// differ only in case collide and the second Add throws. Its XML form is a classes element
    /// with one class element per definition, each with optional metadata.
    /// </summary>
    public class ClassSchemaCollection : KeyedCollection<string, ClassSchemaDefinition>,
                                         IXmlSerializable
    {
        private bool _isReadOnly;

        public ClassSchemaCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }


        /// <summary>
        /// KeyedCollection reads the key when an item is inserted, so renaming a definition already
        /// in the collection does not move it to a new key.
        /// </summary>
        protected override string GetKeyForItem(ClassSchemaDefinition item)
        {
            return item.Name;
        }

        /// <summary>
        /// Add, Insert, Remove, Clear and the indexer setter all pass through these four overrides.
        /// </summary>
        protected override void SetItem(int index, ClassSchemaDefinition item)
        {
            CheckReadOnly();
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            CheckReadOnly();
            base.ClearItems();
        }

        protected override void InsertItem(int index, ClassSchemaDefinition item)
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
        /// KeyedCollection creates its lookup dictionary only on the first add, so Dictionary is
        /// null for a collection that was never filled; that case reports not found instead of
        /// throwing.
        /// </summary>
        public bool TryGetValue(string name, out ClassSchemaDefinition classSchema)
        {
            var dictionary = Dictionary;
            if (dictionary == null)
            {
                classSchema = null;
                return false;
            }

            return dictionary.TryGetValue(name, out classSchema);
        }


        /// <summary>
        /// Adds each definition in turn, so a duplicate name throws as Add does.
        /// </summary>
        public void AddRange(IEnumerable<ClassSchemaDefinition> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }


        /// <summary>
        /// XmlTools builds this from the collection on each get.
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
        /// Reads every node until the reader is exhausted, acting only on classes elements.
        /// Definitions are appended to the current contents, so a name already present throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "classes":
                                // If the classes element has no class child, nothing is added.
                                if (reader.ReadToDescendant("class"))
                                {
                                    // The loop continues while the next content sibling is a class
                                    // element; it relies on ReadInOuterScope leaving the reader
                                    // past the element it just read.
                                    while (reader.IsStartElement("class"))
                                    {
                                        var attr = XmlTools.ReadInOuterScope(reader, new ClassSchemaDefinition(), ReadAttributeSchemaXml);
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
        /// Fills one class definition from the nodes it is given. The name and displayName
        /// attributes come from the class element, and each data element found anywhere below it
        /// adds one metadata entry.
        /// </summary>
        private void ReadAttributeSchemaXml(XmlReader reader, ClassSchemaDefinition classSchema)
        {
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        switch (reader.Name)
                        {
                            case "class":
                                if (reader.MoveToAttribute("name"))
                                {
                                    classSchema.Name = reader.ReadContentAsString();
                                }

                                if (reader.MoveToAttribute("displayName"))
                                {
                                    classSchema.DisplayName = reader.ReadContentAsString();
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

                                    classSchema.MetaData[key] = value;
                                }
                                break;
                        }

                        break;
                }
            }
        }


        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("classes");
            foreach (var attr in this)
            {
                WriteAttributeSchemaXml(attr, writer);
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Name is always written, and displayName only when it is not null. A null display name is
        /// therefore absent from the XML, and the reader then leaves DisplayName as a new
        /// ClassSchemaDefinition sets it.
        /// </summary>
        private void WriteAttributeSchemaXml(ClassSchemaDefinition attr, XmlWriter writer)
        {
            writer.WriteStartElement("class");
            writer.WriteAttributeString("name", attr.Name);

            if (attr.DisplayName != null)
            {
                writer.WriteAttributeString("displayName", attr.DisplayName);
            }

            if (attr.MetaData.Count > 0)
            {
                // The data elements go inside a metaData wrapper, which the reader walks through
                // without matching.
                writer.WriteStartElement("metaData");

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
