/*
 * Describes classes and attributes in a form XmlSerializer can read, with the simple values held
 * as XML attributes. Each description converts into the unified model's definition. Boolean syntax
 * maps to Boolean, Policy and User to object references, and any other syntax to String.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Torritix.QuickConnect.UnifiedConnectorModel;

namespace Torritix.QuickConnect.Connectors.LyncConnector
{
    public class LyncClassSchema
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string DisplayName { get; set; }
        [XmlAttribute]
        public string Version { get; set; }
        /// <summary>
        /// Not marked XmlAttribute, so the attribute list is serialized as child elements.
        /// </summary>
        public List<LyncAttributeSchema> Attributes { get; set; }

        public ClassSchemaDefinition GetSchemaDefinition()
        {
            var def = new ClassSchemaDefinition();
            def.Name = Name;
            // With no display name, the class name is shown instead.
            def.DisplayName = DisplayName ?? Name;
            return def;
        }
    }

    public class LyncAttributeSchema
    {
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string DisplayName { get; set; }
        [XmlAttribute]
        public LyncAttributeType Syntax { get; set; }
        [XmlAttribute]
        public bool IsReadOnly { get; set; }
        [XmlAttribute]
        public bool IsMultiValued { get; set; }
        [XmlAttribute]
        public string Version { get; set; }

        public AttributeSchemaDefinition GetSchemaDefinition()
        {
            var def = new AttributeSchemaDefinition();
            def.Name = Name;
            // Falls back to Name in the same way as the class schema.
            def.DisplayName = DisplayName ?? Name;
            switch (Syntax)
            {
                case LyncAttributeType.Boolean:
                    def.Type = QcAttributeType.Boolean;
                    break;

                case LyncAttributeType.Policy:
                // Marking both as references lets the connector serve them through its
                // object-reference methods.
                case LyncAttributeType.User:
                    def.IsObjectReference = true;
                    def.Type = QcAttributeType.ObjectReference;
                    break;
                    
                default:
                    def.Type = QcAttributeType.String;
                    break;
            }
            // The model stores the opposite flag, so a false IsMultiValued means single-valued.
            def.IsSingleValued = !IsMultiValued;
            return def;
        }
    }
}
