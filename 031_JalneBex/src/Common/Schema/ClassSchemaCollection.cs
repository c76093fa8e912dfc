/*
 * Holds class schemas keyed by name without regard to letter case, serialized as a "classes"
 * element with one "class" child for each. Its mutators check a read-only flag exactly as the
 * attribute collection does. MakeReadOnly spreads the lock downward, so once it runs neither the
 * set of classes nor any class's attribute list can change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using NLog;

using JalneBex.ConnectorModel;


namespace JalneBex.Common.Schema
{
    public class ClassSchemaCollection : KeyedCollection<string, ClassSchema>,
        IXmlSerializable
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private bool _isReadOnly;

        public ClassSchemaCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        /// <summary>
        /// Two classes whose names differ only in letter case collide, and the second Add throws
        /// ArgumentException.
        /// </summary>
        protected override string GetKeyForItem(ClassSchema item)
        {
            return item.Name;
        }

        protected override void SetItem(int index, ClassSchema item)
        {
            CheckReadOnly();
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            CheckReadOnly();
            base.ClearItems();
        }

        protected override void InsertItem(int index, ClassSchema item)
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

        internal void MakeReadOnly()
        {
            // Each contained class's attribute collection is locked before this list's own flag is
            // set.
            foreach (ClassSchema classSchema in this)
            {
                classSchema.MakeReadOnly();
            }
            _isReadOnly = true;
        }

        public bool TryGetValue(string name, out ClassSchema classSchema)
        {
            // An empty collection has no base dictionary yet, so it answers false; Schema.GetClass
            // relies on this to return null.
            var dictionary = base.Dictionary;
            if (dictionary == null)
            {
                classSchema = null;
                return false;
            }
            return dictionary.TryGetValue(name, out classSchema);
        }


        #region IXmlSerializable Members

        public string XmlRepresentation
        {
            get { return XmlTools.GetXmlRepresentation((IXmlSerializable)this); }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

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
                                // Mirrors the attribute collection's loop: reading stops at the
                                // first sibling that is not a "class" start element, and each
                                // CreateFromReader call must leave the reader past the class it
                                // read.
                                if (!reader.ReadToDescendant("class"))
                                    break;
                                while (reader.IsStartElement("class"))
                                {
                                    ClassSchema classSchema = XmlTools.CreateFromReader<ClassSchema>(reader);
                                    Add(classSchema);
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

        public void WriteXml(XmlWriter writer)
        {
            // Unlike ClassSchema, this always writes the wrapper element, so an empty schema
            // produces an empty "classes" element.
            writer.WriteStartElement("classes");
            foreach (ClassSchema classSchema in this)
            {
                classSchema.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
