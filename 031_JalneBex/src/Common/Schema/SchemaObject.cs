/*
 * Holds a name and an optional display name for schema items, which subclasses load from and save
 * to XML attributes; DisplayName falls back to the name when no separate display name is stored.
 */
using System.Xml;

namespace JalneBex.Common.Schema
{
    public abstract class SchemaObject
    {
        private string name;
        private string displayName;

        public SchemaObject()
        {
        }

        internal SchemaObject(string name, string displayName)
        {
            this.name = name;
            // Only a non-empty display name that differs from the name is kept, so these objects
            // skip the displayName attribute on write.
            if (!string.IsNullOrEmpty(displayName) && displayName != name)
            {
                this.displayName = displayName;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public string DisplayName
        {
            get { return displayName != null ? displayName : name; }
        }

        protected void ReadXmlAttributes(XmlReader reader)
        {
            if (reader.MoveToAttribute("name"))
            {
                this.name = reader.ReadContentAsString();
            }
            if (reader.MoveToAttribute("displayName"))
            {
                // Unlike the constructor, a value read here is stored even if it is empty or equal
                // to the name.
                this.displayName = reader.ReadContentAsString();
            }
        }

        protected void WriteXmlAttributes(XmlWriter writer)
        {
            writer.WriteAttributeString("name", this.name);
            if (this.displayName != null)
            {
                writer.WriteAttributeString("displayName", this.displayName);
            }
        }
    }
}
